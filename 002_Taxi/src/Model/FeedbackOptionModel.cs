/*
 * Bindable feedback choice with an id, a display name and a selection flag, where each setter
 * raises PropertyChanged only when the value really changes. The name color is computed from
 * IsSelected, so selecting or deselecting an option also signals NameColor to the UI.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Taxi.Model
{
    public class FeedbackOptionModel : INotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private bool _isSelected;
        private Color nameColor;

        public event PropertyChangedEventHandler PropertyChanged;

        public FeedbackOptionModel(
            string id,
            string name)
        {
            Id = id;
            Name = name;
        }

        public string Id
        {
            get => _id;
            set
            {
                // string.Equals treats two nulls as equal, so setting null over null raises no
                // event.
                if (string.Equals(_id, value))
                    return;
                _id = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value))
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
                // The NameColor getter has no stored state behind it, so bound views learn its new
                // value only through this extra notification.
                OnPropertyChanged(nameof(NameColor));
            }
        }

        public Color NameColor
        {
            // Needs Application.Current and a "BlueColor" entry in its Resources. A selected
            // option shows that color and an unselected one shows black.
            get => IsSelected
                ? (Color)Application.Current.Resources["BlueColor"]
                : Color.Black;
            set
            {
                if (nameColor == value)
                    return;
                nameColor = value;
                OnPropertyChanged(nameof(NameColor));
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
