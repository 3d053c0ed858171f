/*
 * A Xamarin.Forms section container built on AbsoluteLayout, with a header made of an optional
 * image and an optional label that are defined in the XAML half of the class. Two bindable string
 * properties, HeaderImage and HeaderText, drive the header. Their CLR setters skip equal values.
 * The OnPropertyChanged override, which also sees changes made through bindings, copies each new
 * value into the matching view and hides that view when the value is null or empty. Text colour
 * and font size go straight to the label and are not stored.
 */
using System;
using Taxi.Controls.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls.TripSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionViewControl : AbsoluteLayout
    {
        /// <summary>
        /// Registered with a null default, so the image view is not touched until a different value
        /// is set.
        /// </summary>
        public static readonly BindableProperty HeaderImageProperty = BindableProperty.Create(propertyName: "HeaderImage",
            returnType: typeof(string),
            declaringType: typeof(SectionViewControl),
            defaultValue: default(string));
        public string HeaderImage
        {
            get { return (string)GetValue(HeaderImageProperty); }
            set
            {
                // Ordinal comparison means "a.png" and "A.png" count as different and both trigger
                // an update, while setting the same string, or null over null, returns without
                // notifying.
                if (string.Equals(HeaderImage, value, StringComparison.Ordinal)) return;
                SetValue(HeaderImageProperty, value);
                OnPropertyChanged(nameof(HeaderImage));
            }
        }

        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(propertyName: "HeaderText",
            returnType: typeof(string),
            declaringType: typeof(SectionViewControl),
            defaultValue: default(string));
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set
            {
                if (string.Equals(HeaderText, value, StringComparison.Ordinal)) return;
                SetValue(HeaderTextProperty, value);
                OnPropertyChanged(nameof(HeaderText));
            }
        }
        /// <summary>
        /// These write-only setters apply the value to the label at once and do not keep it, so the
        /// value cannot be read back or used as a binding target.
        /// </summary>
        public Color HeaderTextColor { set { HeaderLabel.TextColor = value; } }
        public double HeaderFontSize { set { HeaderLabel.FontSize = value; } }

        public SectionViewControl()
        {
            InitializeComponent();
        }

        private void FullScreenContentLayout(bool fullScreen = true)
        {
            Rectangle r = new Rectangle(0, 0, 1, 1);

            if (!fullScreen) r.Y = 38;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Bindings call SetValue directly and bypass the CLR setters, so this override is the
            // one place where both paths update the views.
            if (propertyName == HeaderImageProperty.PropertyName)
            {
                FullScreenContentLayout(string.IsNullOrEmpty(HeaderImage));
                // Example: setting HeaderImage to "" hides the image view and returns before
                // Source is assigned, so the previous source stays on the hidden view.
                if (string.IsNullOrEmpty(HeaderImage))
                {
                    HeaderImageView.IsVisible = false;
                    return;
                }
                HeaderImageView.IsVisible = true;
                HeaderImageView.Source = HeaderImage;
            }
            else if (propertyName == HeaderTextProperty.PropertyName)
            {
                HeaderLabel.Text = HeaderText;
                // Null and "" both hide the label, but the value is still copied into Text first.
                HeaderLabel.IsVisible = !string.IsNullOrEmpty(HeaderText);
                FullScreenContentLayout(string.IsNullOrEmpty(HeaderText));
            }
        }
    }
}
