/*
 * Binds each menu row's checkmark area to its item's checkmark command, rebuilding the tap
 * recognizer every time the binding context changes.
 */
using Taxi.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Settings.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuItemView : Grid
    {
        public MenuItemView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The base call runs first so that BindingContext already holds the new item when it
            // is tested here.
            if(this.BindingContext is MenuListItem item && item.CheckMarkClickedCommand != null)
            {
                // A reused row drops the recognizer of its previous item first.
                CheckMarkContentView.GestureRecognizers.Clear();

                var tapGesture = new TapGestureRecognizer
                {
                    Command = item.CheckMarkClickedCommand,
                };

                CheckMarkContentView.GestureRecognizers.Add(tapGesture);
            }
            else
            {
                // Rows bound to a null context, another type or an item without a command end up
                // with no tap handler.
                CheckMarkContentView.GestureRecognizers.Clear();
            }

        }
    }
}
