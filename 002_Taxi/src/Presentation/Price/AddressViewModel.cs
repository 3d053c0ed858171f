/*
 * A bindable row in the route address list that holds a fixed index, the text shown for the
 * address and whether the row may be removed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Core;
using PropertyChanged;

namespace Taxi.Presentation.Price
{
    public class AddressViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once at construction. New rows get the list's count at that moment, so an index
        /// matches the row's starting position.
        /// </summary>
        public int Index { get; }
        public string Name { get; set; }
        public bool Removable { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public AddressViewModel(int index)
        {
            Index = index;
        }
    }
}
