/*
 * Models one tab for binding: a title and a selected flag that raise PropertyChanged only when a
 * value actually changes, so a tab strip can restyle itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;

namespace Taxi.Presentation.Main
{
	using PropertyChanged;
    using System.ComponentModel;

    [AddINotifyPropertyChangedInterface]
    public class TabItem : INotifyPropertyChanged
    {
        #region Properties
        public string Title
        {
            get { return _title; }
            set
            {
                // An ordinal comparison means titles that differ only in case still count as a
                // change and notify.
                if ( string.Equals ( _title, value, StringComparison.Ordinal ) )
                    return;
                _title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if ( _isSelected == value )
                    return;
                _isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        string _title;
        bool _isSelected;
		#endregion

		#region Methods
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged ( PropertyChangedEventArgs eventArgs )
		{
			// Copying the handler to a local stops a subscriber removed between the check and the
			// call from causing a null reference.
			var changed = PropertyChanged;
			if ( changed != null )
			{
				changed(this, eventArgs);
			}
		}
		#endregion
	}
}
