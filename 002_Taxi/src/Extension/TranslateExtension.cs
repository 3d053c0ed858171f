/*
 * Lets XAML insert a translated string by resource key, with the key serving as fallback text.
 */
using System;
using System.Resources;
using Taxi.Annotations;
using Taxi.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Extension
{
    /// <summary>
    /// ContentProperty lets the key be given as the extension's content instead of naming Text.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null Text yields null without a lookup.
            return Text == null ? null : L10n.Localize(Text, Text);
        }
    }
}
