/*
 * Adds an IsSelected flag to a ViewCell as a two-way bindable property, plus a SelectionEnabled
 * flag kept in a plain field that raises PropertyChanged when it changes.
 */
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class NoSelectionCell : ViewCell
    {
        public static readonly BindableProperty IsSelectedProperty =
           BindableProperty.Create(
            propertyName: "IsSelected",
            returnType: typeof(bool),
            declaringType: typeof(NoSelectionCell),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay);

        private bool _selectionEnabled;
        /// <summary>
        /// Not backed by a BindableProperty, so it can be set directly or observed through
        /// PropertyChanged but cannot be the target of a binding.
        /// </summary>
        public bool SelectionEnabled
        {
            get
            {
                return _selectionEnabled;
            }
            set
            {
                if(_selectionEnabled == value)
                    return;
                
                _selectionEnabled = value;
                OnPropertyChanged(nameof(SelectionEnabled));
            }
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                // Equal values return early, so a repeated assignment raises no change event.
                if(IsSelected == value)
                    return;

                SetValue(IsSelectedProperty, value);
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
