/*
 * Code-behind for a flex layout whose content is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Main.RideOptionsBottomMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CarTypeMenuItemView : FlexLayout
	{
        public CarTypeMenuItemView()
		{
			// Builds the XAML-declared children; without this call the layout stays empty.
			InitializeComponent();
		}
    }
}
