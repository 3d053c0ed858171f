using Rg.Plugins.Popup.Pages;
using Taxi.ViewModels;

namespace Taxi.Views
{
    public partial class MessagePage : PopupPage
    {
        public MessagePage(string message)
        {
            InitializeComponent();

            BindingContext = new MessagePageViewModel(message);
        }
    }
}
