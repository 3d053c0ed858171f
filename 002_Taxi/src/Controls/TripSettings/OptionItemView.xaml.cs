/*
 * Shows one selectable option row whose bindable properties hold its text, selection, accessory
 * image, style and font. The OnPropertyChanged override copies each changed value onto the
 * TextLabel or AccesoryImageView children created by InitializeComponent. Every CLR setter returns
 * early on an equal value, stores the new one through SetValue and then raises OnPropertyChanged
 * so the override can apply it. Selecting the row recolors the label and shows the accessory
 * image.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls.TripSettings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OptionItemView : AbsoluteLayout
	{
		/// <summary>
		/// The default is null, so TextLabel keeps the text declared in XAML until Text is set to a
		/// different string.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(OptionItemView));

		/// <summary>
		/// The default false is not reported as a change, so the row keeps the look declared in
		/// XAML until Selected first becomes true.
		/// </summary>
		public static readonly BindableProperty SelectedProperty = BindableProperty.Create(nameof(Selected), typeof(bool), typeof(OptionItemView), false);

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(OptionItemView));

		public static readonly BindableProperty AccesoryImageProperty = BindableProperty.Create(nameof(AccesoryImage), typeof(string), typeof(OptionItemView));

		public static readonly BindableProperty TextStyleProperty = BindableProperty.Create(nameof(TextStyle), typeof(Style), typeof(OptionItemView));

		/// <summary>
		/// 0.0 stands for unset here; like the other defaults it reaches TextLabel only after a
		/// different size is set.
		/// </summary>
		public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(OptionItemView), 0.0);

		public static readonly BindableProperty TextFontFamilyProperty = BindableProperty.Create(nameof(TextFontFamily), typeof(string), typeof(OptionItemView));

		public OptionItemView()
		{
			// Creates the named TextLabel and AccesoryImageView that OnPropertyChanged writes to,
			// so it has to run before any property is set.
			InitializeComponent();
		}

		public string Text
		{
			set
			{
				// The comparison is ordinal, so a change in case alone, such as "ok" to "OK",
				// still counts as new text and is applied.
				if (string.Equals(Text, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(TextProperty, value);

				// Notifies listeners and lets the override below push the new value onto
				// TextLabel.
				OnPropertyChanged();
			}

			get
			{
				return (string) GetValue(TextProperty);
			}
		}

		public bool Selected
		{
			set
			{
				if (Selected == value)
				{
					return;
				}

				SetValue(SelectedProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (bool) GetValue(SelectedProperty);
			}
		}

		public ICommand Command
		{
			set
			{
				if (object.Equals(Command, value))
				{
					return;
				}

				SetValue(CommandProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (ICommand) GetValue(CommandProperty);
			}
		}

		public string AccesoryImage
		{
			set
			{
				if (string.Equals(AccesoryImage, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(AccesoryImageProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (string) GetValue(AccesoryImageProperty);
			}
		}

		public Style TextStyle
		{
			set
			{
				if (object.Equals(TextStyle, value))
				{
					return;
				}

				SetValue(TextStyleProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (Style) GetValue(TextStyleProperty);
			}
		}

		public double TextFontSize
		{
			set
			{
				if (TextFontSize == value)
				{
					return;
				}

				SetValue(TextFontSizeProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (double) GetValue(TextFontSizeProperty);
			}
		}

		public string TextFontFamily
		{
			set
			{
				if (string.Equals(TextFontFamily, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(TextFontFamilyProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (string)GetValue(TextFontFamilyProperty);
			}
		}

		public event EventHandler<EventArgs> Clicked;

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Dispatches on the changed property's name. Names not listed, such as Command, only
			// get the base handling.
			if(propertyName == TextProperty.PropertyName)
			{
				TextLabel.Text = Text;
			}
			else if (propertyName == SelectedProperty.PropertyName)
			{
				// A selected row gets the highlight color and shows the accessory image.
				// Deselecting returns the text to white and hides the image again.
				TextLabel.TextColor = Selected ? Color.FromHex("ffc300") : Color.White;

				AccesoryImageView.IsVisible = Selected;
			}
			else if (propertyName == AccesoryImageProperty.PropertyName)
			{
				// The string is converted implicitly into an ImageSource for the image view.
				AccesoryImageView.Source = AccesoryImage;
			}
			else if (propertyName == TextStyleProperty.PropertyName)
			{
				TextLabel.Style = TextStyle;
			}
			else if (propertyName == TextFontSizeProperty.PropertyName)
			{
				TextLabel.FontSize = TextFontSize;
			}
			else if (propertyName == TextFontFamilyProperty.PropertyName)
			{
				TextLabel.FontFamily = TextFontFamily;
			}
		}
	}
}
