/*
 * Reads the current locale, or sets it either without arguments or from a given locale string.
 */
namespace Taxi.Globalization
{
	public interface ILocalize
	{
        string GetCurrent();
		void SetLocale();
        void SetLocale(string locale);
	}
}
