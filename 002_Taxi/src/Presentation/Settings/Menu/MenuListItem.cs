/*
 * Holds the state of one settings menu row for data binding. Each property keeps its value in a
 * private field and goes through SetProperty. SetProperty raises PropertyChanged with that
 * property's name, but only when the value really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Taxi.Presentation.Settings.Menu
{
	public class MenuListItem : INotifyPropertyChanged
	{
		private string title;
		private FormattedString formattedTitle;
		private string subtitle;
		/// <summary>
		/// Starts true, so a new item is enabled unless turned off. The other flags start false.
		/// </summary>
		private bool isEnabled = true;
		private bool isSelectable;
		private bool hasSubmenus;
		private bool selected;

		private Command checkMarkClickedCommand;

		public string Title
		{
			get { return title; }
			set { SetProperty(ref title, value); }
		}

		public FormattedString FormattedTitle
		{
			get { return formattedTitle; }
			set { SetProperty(ref formattedTitle, value); }
		}

		public string Subtitle
		{
			get { return subtitle; }
			set { SetProperty(ref subtitle, value); }
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set { SetProperty(ref isEnabled, value); }
		}

		public bool IsSelectable
		{
			get { return isSelectable; }
			set { SetProperty(ref isSelectable, value); }
		}

		public bool HasSubmenus
		{
			get { return hasSubmenus; }
			set { SetProperty(ref hasSubmenus, value); }
		}

		public bool Selected
		{
			get { return selected; }
			set { SetProperty(ref selected, value); }
		}

		public Command CheckMarkClickedCommand
		{
			get { return checkMarkClickedCommand; }
			set { SetProperty(ref checkMarkClickedCommand, value); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills propertyName with the calling property's name. For example,
		/// setting Title raises "Title".
		/// </summary>
		private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Values that the default comparer finds equal return early, so assigning the same
			// value again raises no event.
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			OnPropertyChanged(propertyName);
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Copying to a local keeps the null check and the call on the same delegate, even if a
			// handler unsubscribes in between.
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
