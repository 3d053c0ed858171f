/*
 * Removes every "Cookie:" marker, CRLF pair and space from a raw header string, wherever they
 * occur.
 */
namespace Taxi.Utilities
{
    public static class CookieUtilities
    {
        public static string GetCookieFromString(string dirtyCoockie)
        {
            return dirtyCoockie.Replace("Cookie:", "")
                               .Replace("\r\n", "")
                               .Replace(" ", "");
        }
    }
}
