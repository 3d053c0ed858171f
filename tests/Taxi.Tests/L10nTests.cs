using Taxi.Extension;
using Xunit;

namespace Taxi.Tests
{
    public class L10nTests
    {
        [Fact]
        public void KeysResolveInTheSelectedLanguageAndUnknownKeysComeBack()
        {
            var selected = L10n.SelectedLocale;
            try
            {
                L10n.SelectedLocale = "en-US";
                Assert.Equal("Settings", L10n.Localize("SettingsTitle", null));
                L10n.SelectedLocale = "ru-RU";
                Assert.Equal("Настройки", L10n.Localize("SettingsTitle", null));
                L10n.SelectedLocale = "uk-UA";
                Assert.Equal("Налаштування", L10n.Localize("SettingsTitle", null));
                Assert.Equal("NoSuchKey", L10n.Localize("NoSuchKey", null));
            }
            finally
            {
                L10n.SelectedLocale = selected;
            }
        }
    }
}
