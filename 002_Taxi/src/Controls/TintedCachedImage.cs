/*
 * Adds a bindable TintColor to a cached image that recolors it through an image transformation.
 * When the color changes, the color handler turns the new color into a single solid-color tint,
 * and that tint replaces any transformations set earlier.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class TintedCachedImage : CachedImage
    {
        /// <summary>
        /// Defaults to Transparent, and UpdateColor runs on every change of the stored value.
        /// </summary>
        public static BindableProperty TintColorProperty = BindableProperty.Create("TintColor", typeof(Color), typeof(TintedCachedImage), Color.Transparent, BindingMode.TwoWay, propertyChanged: UpdateColor);

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set
            {
                if (TintColor == value)
                {
                    return;
                }
                SetValue(TintColorProperty, value);
                OnPropertyChanged(nameof(TintColor));
            }
        }

        static void UpdateColor(BindableObject bindable, object oldColor, object newColor)
        {
            Color oldColorInstance = (Color)oldColor, newColorInstance = (Color)newColor;
            // Equal colors leave the current transformations in place.
            if (!oldColorInstance.Equals(newColorInstance))
            {
                var self = (TintedCachedImage)bindable;
                // Color channels run from 0 to 1 and are scaled to 0–255 with truncation, so R =
                // 0.5 gives (int)127.5 = 127. EnableSolidColor makes the tint fill with the color
                // rather than blend it.
                List<ITransformation> list = new List<ITransformation>()
                {
                    new TintTransformation((int) (newColorInstance.R * 255), (int) (newColorInstance.G * 255), (int) (newColorInstance.B * 255) , (int) (newColorInstance.A * 255)){ EnableSolidColor = true }
                };
                self.Transformations = list;
            }
        }
    }
}
