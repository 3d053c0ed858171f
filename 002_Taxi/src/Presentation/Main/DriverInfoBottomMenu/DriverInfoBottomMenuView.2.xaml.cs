using System.Threading.Tasks;
 using Xamarin.Forms;
 
 namespace Taxi.Presentation.Main.DriverInfoBottomMenu
 {
     public partial class DriverInfoBottomMenuView : AbsoluteLayout, ILifecycleAwareView
     {
         public OrderInfoMenuState OrderInfoViewState { get; set; }
 
         public static readonly int DraggerButtonHeight = 160;
 
         /// <summary>
         /// Starts as SearchingForDriver; one-way binding never pushes state back to the source.
         /// </summary>
         public static readonly BindableProperty OrderInfoViewStateProperty = BindableProperty
             .Create(nameof(OrderInfoViewState), typeof(OrderInfoMenuState), 
                 typeof(DriverInfoBottomMenuView), 
                 OrderInfoMenuState.SearchingForDriver, BindingMode.OneWay);

        private async Task SetupTimeout()
        {
            // Waits 500 ms so the dragger height update runs shortly after setup, not during it.
            await Task.Delay(500);

            RequestDraggerButtonHeightUpdate();
        }
     }
 }
