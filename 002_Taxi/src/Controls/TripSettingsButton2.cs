/*
 * Draws a toggle button from a full-size background Image with a centered Label on top, and flips
 * between a normal look and a selected look on each tap. Selected, Text, the colors and the normal
 * background image live in plain fields or on the label itself. FontSize, SelectedBackgroundImage
 * and HorizontalTextAlignment are bindable properties, and their changes reach the label through
 * the OnPropertyChanged override. A tap first toggles Selected, which swaps the text color and
 * background source, and only then raises Clicked.
 */
using FormsControls.Base;
using Xamarin.Forms;
using ImageSource = Xamarin.Forms.ImageSource;
using StringComparison = System.StringComparison;

namespace Taxi.Controls
{
	public class TripSettingsButton2 : Layout<View>
	{
		/// <summary>
		/// The default 0.0 is not copied to the label; only a later, different value reaches
		/// TextLabel.FontSize.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TripSettingsButton2), 0.0);

		public static readonly BindableProperty SelectedBackgroundImageProperty = BindableProperty.Create(nameof(SelectedBackgroundImage), typeof(string), typeof(TripSettingsButton2), null);
		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(TripSettingsButton2), TextAlignment.Start);

		private readonly Label TextLabel;
		private readonly Image BackgroundImageView;

		bool _selected;

		Color _textColor;
		Color _selectedTextColor;

		string _backgroundImage;

		public TripSettingsButton2()
		{
			// The normal color matches the label's initial white. The selected color only shows
			// once Selected becomes true.
			_textColor = Color.White;
			_selectedTextColor = Color.FromHex("#ffc300");

			BackgroundImageView = new Image { Aspect = Aspect.Fill, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill };
			// The image is added before the label, so the label is drawn on top of the background.
			Children.Add(BackgroundImageView);

			TextLabel = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center};
			Children.Add(TextLabel);

			TapGestureRecognizer gesture = new TapGestureRecognizer();
			gesture.Tapped += OnTapGestureRecognizerTapped;
			GestureRecognizers.Add(gesture);
		}

		/// <summary>
		/// Every child gets the whole content area. The background image therefore stretches over
		/// the button, and the label is centered inside the same rectangle by its Center options.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (View child in Children)
			{
				LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
			}
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			// The size depends only on the label's natural size, ignoring the constraints and the
			// image. For example, a label measuring 60x20 yields a 70x30 request, which leaves 5
			// on each side once the label is centered.
			SizeRequest measureRequest = TextLabel.Measure(double.PositiveInfinity, double.PositiveInfinity);

			return new SizeRequest(new Size(measureRequest.Request.Width + 10, measureRequest.Request.Height + 10));
		}

		public bool Selected
		{
			set
			{
				if (_selected == value)
				{
					return;
				}

				_selected = value;

				OnPropertyChanged();

				// Both images are read only at this point. Setting SelectedBackgroundImage while
				// already selected shows nothing until the next toggle.
				if (_selected)
				{
					TextLabel.TextColor = _selectedTextColor;

					BackgroundImageView.Source = SelectedBackgroundImage;
				}
				else
				{
					TextLabel.TextColor = _textColor;

					BackgroundImageView.Source = _backgroundImage;
				}
			}

			get
			{
				return _selected;
			}
		}

		public string Text
		{
			set
			{
				if(string.Equals(Text, value, StringComparison.Ordinal))
				{
					return;
				}

				// The text lives on the label itself rather than in a field, so the getter and
				// this setter always see the same value.
				TextLabel.Text = value;

				OnPropertyChanged();
			}

			get
			{
				return TextLabel.Text;
			}
		}

		public Color TextColor
		{
			set
			{
				if(_textColor == value)
				{
					return;
				}

				_textColor = value;

				OnPropertyChanged();

				TextLabel.TextColor = value;
			}

			get
			{
				return _textColor;
			}
		}

		public Color SelectedTextColor
		{
			set
			{
				if(_selectedTextColor == value)
				{
					return;
				}

				_selectedTextColor = value;

				OnPropertyChanged();
			}
			get
			{
				return _selectedTextColor;
			}
		}

		public string BackgroundImage
		{
			set
			{
				if (string.Equals(_backgroundImage, value, StringComparison.Ordinal))
				{
					return;
				}

				_backgroundImage = value;

				OnPropertyChanged();

				// A null image is remembered for deselection but not pushed now, so the view keeps
				// its current source.
				if (_backgroundImage != null)
				{
					BackgroundImageView.Source = _backgroundImage;
				}
			}
		}

		public string SelectedBackgroundImage 
		{ 
			set
			{
				if (string.Equals(SelectedBackgroundImage, value, StringComparison.Ordinal))
				{
					return;
				}
				
				SetValue(SelectedBackgroundImageProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (string) GetValue(SelectedBackgroundImageProperty);
			}
		}

		public TextAlignment HorizontalTextAlignment
		{
			set
			{
				if (HorizontalTextAlignment == value)
				{
					return;
				}

				SetValue(HorizontalTextAlignmentProperty, value);
			
				OnPropertyChanged();
			}

			get
			{
				return (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
			}
		}

		/// <summary>
		/// This property is write-only and not bindable; it goes straight to the label and raises
		/// no change notification.
		/// </summary>
		public Thickness TextMargin
		{
			set
			{
				TextLabel.Margin = value;
			}
		}

		public double FontSize
		{
			set
			{
				if(FontSize == value)
				{
					return;
				}

				SetValue(FontSizeProperty, value);

				OnPropertyChanged();
			}

			get
			{
				return (double) GetValue(FontSizeProperty);
			}
		}

		public event System.EventHandler<System.EventArgs> Clicked;

		void OnTapGestureRecognizerTapped(object sender, System.EventArgs args)
		{
			// The toggle runs before Clicked fires, so handlers already read the new Selected
			// value.
			Selected = !Selected;
			
			Clicked?.Invoke(this, args);
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			
			// Only these two bindable properties are mirrored here. Text, TextColor, Selected and
			// BackgroundImage update the view directly in their own setters.
			if (propertyName == HorizontalTextAlignmentProperty.PropertyName)
			{
				TextLabel.HorizontalTextAlignment = HorizontalTextAlignment;
			}
			else if (propertyName == FontSizeProperty.PropertyName)
			{
				TextLabel.FontSize = FontSize;
			}
		}
	}
}
