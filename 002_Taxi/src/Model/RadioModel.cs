/*
 * Bindable radio-list entry whose display text may begin with a frequency, which the constructor
 * splits off into Frequency and sets IsFrequencyExists. Setters raise PropertyChanged only on real
 * changes. IsSelected also signals LabelColor, which is computed from the selection: #ffc300 when
 * selected and white otherwise.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Taxi.Model
{
    public class RadioModel : INotifyPropertyChanged
    {
        private Color labelColor;
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

		public RadioModel(
            string id,
            string name)
        {
            Id = id;
            // Finds the first character that is neither a digit nor a comma, and a failed match
            // also reports index 0. For example, "103,5 Radio" stops at the space at index 5,
            // giving Frequency "103,5" and Name "Radio". A null name throws here.
            var index = Regex.Match(name, @"[^\d,]").Index;
            if (index > 0)
            {
                Name = name.Substring(index).Trim();
                Frequency = name.Substring(0, index).Trim();
                IsFrequencyExists = true;
            }
            else 
            {
                // Index 0 means the text either starts with something other than a digit or comma
                // or holds only digits and commas. In both cases the text is kept whole as Name
                // and no frequency is set.
                Name = name;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string _id;
        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value)) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        private string _frequency;
        public string Frequency
        {
            get => _frequency;
            set
            {
                if (string.Equals(_frequency, value)) return;
                _frequency = value;
                OnPropertyChanged();
            }
        }

        private bool _isFrequencyExists;
        public bool IsFrequencyExists
        {
            get => _isFrequencyExists;
            set
            {
                if (_isFrequencyExists == value) return;
                _isFrequencyExists = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                OnPropertyChanged();
                // The LabelColor getter has no stored state behind it, so bindings refresh it only
                // through this extra notification.
                OnPropertyChanged(nameof(LabelColor));
            }
        }

        public Color LabelColor
        {
            get => IsSelected ? Color.FromHex("#ffc300") : Color.White;
            set
            {
                if (labelColor == value)
                    return;
                labelColor = value;
                OnPropertyChanged();
            }
        }
    }
}
