using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Converters
{
    /// <summary>
    /// Strict variant: a value that is not ItemTappedEventArgs is rejected with an
    /// ArgumentException instead of becoming null.
    /// </summary>
    [ContentProperty("Item")]
    public class ItemTappedEventArgsConverter : IValueConverter, IMarkupExtension
    {
        /// <inheritdoc />
        /// <summary>
        /// Converts a <see cref="T:Xamarin.Forms.ItemTappedEventArgs" />from 'selected item', the
        /// selected object is resolved and passed back to the Command. 
        /// In other words: if you select an item in collectionView, usully there is eventArgs passed
        /// to a command, by this converter, actual object from eventArgs is returned 
        /// instead of eventArgs.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var args = value as ItemTappedEventArgs;
            // The type test comes before the Item access, so args is not null past this point.
            if (!(value is ItemTappedEventArgs))
            {
                throw new ArgumentException("Expected value to be of type ItemTappedEventArgs", nameof(value));
            }
            return args.Item;

        }

        /// <inheritdoc />
        /// <summary>
        /// ConvertBack is primarily used in Two way bindings. As
        /// some binding will complain on using OneWay, so this method
        /// are created to return null, so it Complies the binding to be OneWay.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null in every case, so nothing is written back to the source.
            return null;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
