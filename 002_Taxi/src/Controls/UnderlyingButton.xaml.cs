/*
 * Makes a Label behave as a button. OnClicked, which has an event-handler signature, raises
 * Clicked and then executes Command, but does nothing while the label is disabled. IsUnderline and
 * Command are bindable properties whose setters skip unchanged values before notifying.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnderlyingButton : Label
	{
		public static readonly BindableProperty IsUnderlineProperty = BindableProperty.Create(nameof(IsUnderline), typeof(bool), typeof(UnderlyingButton), false);

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UnderlyingButton));

		public UnderlyingButton()
		{
			InitializeComponent();
		}

		public event EventHandler<EventArgs> Clicked;

		public bool IsUnderline
		{
			get
			{
				return (bool)GetValue(IsUnderlineProperty);
			}

			set
			{
				if(IsUnderline == value)
				{
					return;
				}

				SetValue(IsUnderlineProperty, value);

				OnPropertyChanged();
			}
		}

		private void OnClicked(object sender, EventArgs e)
		{
			// While the label is disabled, neither Clicked nor Command runs.
			if(!IsEnabled)
			{
				return;
			}

			// Clicked always fires before Command. Execute receives null, and CanExecute is not
			// consulted here.
			Clicked?.Invoke(this, new EventArgs());

			Command?.Execute(null);
		}

		public ICommand Command
		{
			get
			{
				return (ICommand)GetValue(CommandProperty);
			}

			set
			{
				if(object.Equals(Command, value))
				{
					return;
				}

				SetValue(CommandProperty, value);

				OnPropertyChanged();
			}
		}
	}
}
