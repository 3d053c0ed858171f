using FFImageLoading.Forms;
using FFImageLoading.Transformations;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using SlideOverKit;

using Taxi.Controls;
using Taxi.Controls.Abstract;
using Taxi.Model;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Main.DriverInfoBottomMenu
{
    public partial class DriverInfoBottomMenuView : AbsoluteLayout, ILifecycleAwareView
    {
        static DataTemplate CreateFeedbackOptionTemplate()
        {
            // The factory runs once per row, so each feedback option gets its own label and cell
            // rather than sharing one view.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16
                };
                // Paths resolve against the row's FeedbackOptionModel, giving each option its own
                // colour and name.
                label.SetBinding(Label.TextColorProperty, nameof(FeedbackOptionModel.NameColor));
                label.SetBinding(Label.TextProperty, nameof(FeedbackOptionModel.Name));

                return new NoSelectionCell
                {
                    View = new ContentView
                    {
                        HeightRequest = 40,
                        Content = label
                    }
                };
            });
        }
    }
}
