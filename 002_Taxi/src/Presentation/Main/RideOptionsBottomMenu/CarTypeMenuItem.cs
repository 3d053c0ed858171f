/*
 * Holds one car type option for the ride options menu (id, title, image, subtitle and a selection
 * flag), with Fody PropertyChanged raising change events from every setter.
 */
namespace Taxi.Presentation.Main.RideOptionsBottomMenu
{
    using PropertyChanged;
    using System.ComponentModel;

    [AddINotifyPropertyChangedInterface]
    public class CarTypeMenuItem : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Image { get; set; }

        public string Subtitle { get; set; }

        public bool IsSelected { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
