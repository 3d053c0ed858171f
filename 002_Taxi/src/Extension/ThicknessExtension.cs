/*
 * Tells whether any side of a Thickness is greater than zero.
 */
using System;
using Xamarin.Forms;

namespace Taxi.Extension
{
    public static class ThicknessExtension
    {
        public static bool IsAnyPositive(this Thickness thickness)
        {
            thickness.Deconstruct(out double left, out double top, out double right, out double bottom);
            // Zero and negative sides are ignored; Thickness(0, -5, 0, 0) gives false.
            return top > 0 || bottom > 0 || left > 0 || right > 0;
        }
    }
}
