/*
 * A section layout without a header, whose code-behind only loads its XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls.TripSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionViewWithoutHeader : AbsoluteLayout
    {
        public SectionViewWithoutHeader()
        {
            InitializeComponent();
        }
    }
}
