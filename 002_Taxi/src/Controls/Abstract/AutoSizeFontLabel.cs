/*
 * On Android, a Label that picks the largest whole-step font size between MinFontSize and
 * MaxFontSize at which its text fits on one line within its current width; other platforms keep
 * FontSize as set. The search reruns after each size allocation and each Text change. Each trial
 * assigns FontSize and measures the label with unbounded width, so only the final assignment
 * sticks.
 */
namespace Taxi.Controls.Abstract
{
    using Xamarin.Forms;

    public class AutoSizeFontLabel : Label
    {
        public static readonly BindableProperty MinFontSizeProperty = BindableProperty.Create(
                                                                                        nameof(MinFontSize),
                                                                                        typeof(double),
                                                                                        typeof(AutoSizeFontLabel),
                                                                                        12.0);

        public static readonly BindableProperty MaxFontSizeProperty = BindableProperty.Create(
                        nameof(MaxFontSize),
                        typeof(double),
                        typeof(AutoSizeFontLabel),
                        16.0);

        public double MinFontSize
        {
            get => (double)GetValue(MinFontSizeProperty);
            set
            {
                if (MinFontSize == value)
                {
                    return;
                }

                SetValue(MinFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public double MaxFontSize
        {
            get => (double)GetValue(MaxFontSizeProperty);
            set
            {
                if (MaxFontSize == value)
                {
                    return;
                }

                SetValue(MaxFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform == Device.Android)
            {
                AutoFontSize();
            }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only Text changes start the search; the FontSize assignments it makes arrive here
            // under another property name and do not recurse.
            if (propertyName == TextProperty.PropertyName && Device.RuntimePlatform == Device.Android)
            {
                AutoFontSize();
            }
        }

        /// <summary>
        /// Lowers the upper bound by 1 until it fits, then stops. With 12 and 16: if 16 is too wide
        /// and 15 fits, the result is 15; if nothing down to 14 fits, the loop stops at 13 and
        /// returns 12 without measuring 13. If the bounds differ by less than 2, FontSize becomes
        /// MinFontSize unmeasured.
        /// </summary>
        private void AutoFontSize()
        {
            var leftFontSize = MinFontSize;
            var rightFontSize = MaxFontSize;

            while ((int)(rightFontSize - leftFontSize) > 1)
            {
                if (TextWidthForFontSize(rightFontSize) > Width)
                {
                    rightFontSize -= 1;
                }
                else
                {
                    leftFontSize = rightFontSize;
                }
            }

            FontSize = leftFontSize;
        }

        private double TextWidthForFontSize(double fontSize)
        {
            FontSize = fontSize;
            var size = OnMeasure(double.PositiveInfinity, Height);

            return size.Request.Width;
        }
    }
}
