/*
 * Holds the title and selection state of one list row. Both setters ignore a value equal to the
 * current one, and titles are compared ordinally.
 */
using System;
using System.ComponentModel;
using Taxi.DataAccess;
using Xamarin.Forms;

namespace Taxi.ViewModels
{
    public class ListViewItemViewModel : INotifyPropertyChanged
    {
        private string title;
        private bool isSelected;

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Reassigning the same selection state leaves the field as it is.
                if (isSelected == value) return;
                isSelected = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ListViewItemViewModel()
        {
        }
    }
}
