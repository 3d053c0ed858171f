/*
 * Parses the query part of a URI into a read-only key/value dictionary.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

namespace Taxi.Utilities
{
    public static class UriExtensions
    {
        /// <summary>
        /// Keys are word characters and dots after ? or &amp;; values run until the next ?, &amp;,
        /// | or ^, so "/p?a=1&amp;b=2" gives a=1 and b=2, and pairs with empty values are skipped.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"[?|&]([\w\.]+)=([^?|^&]+)");

        public static IReadOnlyDictionary<string, string> ParseQueryString(this Uri uri)
        {
            var match = Regex.Match(uri.PathAndQuery);
            var paramaters = new Dictionary<string, string>();
            while (match.Success)
            {
                // A repeated key keeps its last value.
                paramaters[match.Groups[1].Value] = match.Groups[2].Value;
                match = match.NextMatch();
            }
            return paramaters;
        }
    }
}
