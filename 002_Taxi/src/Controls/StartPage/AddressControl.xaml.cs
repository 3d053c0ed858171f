/*
 * Shows a start address and a finish address for a trip, and passes taps on them and on a location
 * icon to commands that the parent binds. Each bindable property's setter does nothing when the
 * value is unchanged; otherwise it stores the value and raises a change notice. The
 * OnPropertyChanged override reacts to that notice by copying the new value onto the matching
 * child element named in the XAML. A change to the finish text also switches the control between
 * two layouts through UpdateConstraints. The SizeChanged handlers in the constructor keep the
 * control's height and the pill corner radius in step with the shape views.
 */
using System;

using Xamarin.Forms;

using Taxi.Resx;

namespace Taxi.Controls.StartPage
{
	public partial class AddressControl : AbsoluteLayout
	{
		#region Control behavior modes

		/// <summary>
		/// Chosen from FinishAddressText in OnPropertyChanged: null or empty gives StartOnly, and
		/// any other text gives StartAndFinish.
		/// </summary>
		enum AddressControlMode
		{
			StartOnly = 0,
			StartAndFinish
		}

		#endregion

		#region Bindable properties
		public static readonly BindableProperty StartAddressCommandProperty = BindableProperty.Create(nameof(StartAddressCommand), typeof(Command), typeof(AddressControl));

		public static readonly BindableProperty FinishAddressCommandProperty = BindableProperty.Create(nameof(FinishAddressCommand), typeof(Command), typeof(AddressControl));

		public static BindableProperty StartAddressTextProperty = BindableProperty.Create(nameof(StartAddressText), typeof(string), typeof(AddressControl));

		/// <summary>
		/// The default is the localized "where to" prompt, which is also the label text shown in
		/// StartOnly mode.
		/// </summary>
		public static BindableProperty FinishAddressTextProperty = BindableProperty.Create(nameof(FinishAddressText), typeof(string), typeof(AddressControl), AppResources.WhereTo);

		public static BindableProperty StartAddressColorProperty = BindableProperty.Create(nameof(StartAddressColor), typeof(Color), typeof(AddressControl), Color.Black);

		public static readonly BindableProperty FindMyLocationCommandProperty = BindableProperty.Create(nameof(FindMyLocationCommand), typeof(Command), typeof(AddressControl));

		public static readonly BindableProperty IsFindLocationVisibleProperty = BindableProperty.Create(nameof(IsFindLocationVisible), typeof(bool), typeof(AddressControl), false);

		public static readonly BindableProperty IsProgressIndicatorVisibleProperty = BindableProperty.Create(nameof(IsProgressIndicatorVisible), typeof(bool), typeof(AddressControl), false);

		public Command StartAddressCommand
		{
			set
			{
				// The early return stops duplicate change notices, so OnPropertyChanged only
				// redoes its work when the value really changes.
				if (object.Equals(StartAddressCommand, value))
					return;
				SetValue(StartAddressCommandProperty, value);
				OnPropertyChanged(nameof(StartAddressCommand));
			}

			get { return (Command)GetValue(StartAddressCommandProperty); }
		}

		public Command FinishAddressCommand
		{
			set
			{
				if (object.Equals(FinishAddressCommand, value))
					return;
				SetValue(FinishAddressCommandProperty, value);
				OnPropertyChanged(nameof(FinishAddressCommand));
			}

			get { return (Command)GetValue(FinishAddressCommandProperty); }
		}

		public string StartAddressText
		{
			set
			{
				// Ordinal comparison, where two nulls count as equal, so setting null again is
				// ignored.
				if (string.Equals(StartAddressText, value, StringComparison.Ordinal))
					return;

				SetValue(StartAddressTextProperty, value);
				OnPropertyChanged(nameof(StartAddressText));
			}
			get { return (string)GetValue(StartAddressTextProperty); }
		}

		public string FinishAddressText
		{
			set
			{
				if (string.Equals(FinishAddressText, value, StringComparison.Ordinal))
					return;

				SetValue(FinishAddressTextProperty, value);
				OnPropertyChanged(nameof(FinishAddressText));
			}
			get { return (string)GetValue(FinishAddressTextProperty); }
		}

		public Color StartAddressColor
		{
			set
			{
				if (StartAddressColor == value)
					return;
				
				SetValue(StartAddressColorProperty, value);
				OnPropertyChanged(nameof(StartAddressColor));
			}
			get { return (Color)GetValue(StartAddressColorProperty); }
		}

		public Command FindMyLocationCommand
		{
			set
			{
				if (object.Equals(FindMyLocationCommand, value))
					return;

				SetValue(FindMyLocationCommandProperty, value);
				OnPropertyChanged(nameof(FindMyLocationCommand));
			}
			get { return (Command)GetValue(FindMyLocationCommandProperty); }
		}

		public bool IsFindLocationVisible
		{
			set
			{
				if (IsFindLocationVisible == value)
					return;
				
				SetValue(IsFindLocationVisibleProperty, value);
				OnPropertyChanged(nameof(IsFindLocationVisible));
			}
			get { return (bool)GetValue(IsFindLocationVisibleProperty); }
		}

		public bool IsProgressIndicatorVisible
		{
			set
			{
				if (IsProgressIndicatorVisible == value)
					return;
				
				SetValue(IsProgressIndicatorVisibleProperty, value);
				OnPropertyChanged(nameof(IsProgressIndicatorVisible));
			}
			get { return (bool)GetValue(IsProgressIndicatorVisibleProperty); }
		}
		#endregion

		#region Constructors

		public AddressControl()
		{
			InitializeComponent();
            // The control takes its height from StartShapeView, and the check skips heights of 1
            // or less, such as the unset size a view has before layout.
            StartShapeView.SizeChanged += (sender, args) => {
                if (StartShapeView.Height > 1)
                {
                    HeightRequest = StartShapeView.Height;
                }
            };

            // Rounds StartFinishShapeView into a pill whenever it is resized.
            StartFinishShapeView.SizeChanged += (sender, args) => {
                if (StartFinishShapeView.Height > 1)
                {
                    // Half the height gives fully rounded ends; for example, a height of 40 gives
                    // a radius of 20 on every corner.
                    var radius = StartFinishShapeView.Height / 2;
                    StartFinishShapeView.CornerRadius = new CornerRadius(radius, radius, radius, radius);
                }
            };
		}
		#endregion

		#region Overrides

		/// <summary>
		/// This is where bound values reach the visual tree; only the five properties below are
		/// mirrored, and the command properties are read later, when a tap happens.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == StartAddressTextProperty.PropertyName)
				StartAddressLabel.Text = StartAddressText;

			else if (propertyName == StartAddressColorProperty.PropertyName)
				StartAddressLabel.TextColor = StartAddressColor;

			else if (propertyName == IsFindLocationVisibleProperty.PropertyName)
				GoToImage.IsVisible = IsFindLocationVisible;

			else if (propertyName == IsProgressIndicatorVisibleProperty.PropertyName)
				ProgressIndicator.IsVisible = IsProgressIndicatorVisible;

			else if (propertyName == FinishAddressTextProperty.PropertyName) {
				// For example, "" or null gives StartOnly, and "Airport" gives StartAndFinish.
				var mode = string.IsNullOrEmpty(FinishAddressText) ? AddressControlMode.StartOnly : AddressControlMode.StartAndFinish;

				// Change appearance based on address mode(start & end or only start)
				FinishAddressLabel.Text = mode == AddressControlMode.StartAndFinish ? FinishAddressText : AppResources.WhereTo;
				// This runs on every change of finish text, so the layout always matches the
				// current mode.
				UpdateConstraints(mode);
			}
		}

		/// <summary>
		/// Swaps the single start shape for the joined start/finish shape and resizes the two
		/// address containers. In StartOnly mode, start takes .78 of the width at x 0 and finish
		/// takes .225 at x 1. In StartAndFinish mode, each takes .5. Both modes use a height of
		/// .615.
		/// </summary>
		void UpdateConstraints(AddressControlMode mode)
		{
			switch (mode) {
				case AddressControlMode.StartOnly:
					StartShapeView.IsVisible = true;
					StartFinishShapeView.IsVisible = false;
					StartFinishSeparator.IsVisible = false;

					FinishAddressLabel.HorizontalTextAlignment = TextAlignment.Center;
					AbsoluteLayout.SetLayoutBounds(StartAddressContainer, new Rectangle(0, 0, .78, .615));
					AbsoluteLayout.SetLayoutBounds(FinishAddressContainer, new Rectangle(1, 0, .225, .615));
					StartAddressLabelDot.IsVisible = false;
					FinishAddressLabelDot.IsVisible = false;
					break;
				case AddressControlMode.StartAndFinish:
					StartShapeView.IsVisible = false;
					StartFinishShapeView.IsVisible = true;
					StartFinishSeparator.IsVisible = true;

					FinishAddressLabel.HorizontalTextAlignment = TextAlignment.Start;
					AbsoluteLayout.SetLayoutBounds(StartAddressContainer, new Rectangle(0, 0, .5, .615));
					AbsoluteLayout.SetLayoutBounds(FinishAddressContainer, new Rectangle(1, 0, .5, .615));
					// The background is only set in this mode; in StartOnly mode the shape is
					// hidden, so it is left as it is.
					StartFinishShapeView.BackgroundColor = Color.White;
					StartAddressLabelDot.IsVisible = true;
					FinishAddressLabelDot.IsVisible = true;
					break;
			}
		}
		#endregion

		#region Event handlers

		void StartAddressTapped(object sender, EventArgs e)
		{
			// The command may be unbound, hence the null-conditional call; no parameter is passed,
			// so the command must not rely on one.
			StartAddressCommand?.Execute(null);
		}

		void FinishAddressTapped(object sender, EventArgs e)
		{
			FinishAddressCommand?.Execute(null);
		}

		void GoToTapped(object sender, EventArgs e)
		{
			// Raised by a tap on GoToImage, which is shown only while IsFindLocationVisible is
			// true.
			FindMyLocationCommand?.Execute(null);
		}
		#endregion
	}
}
