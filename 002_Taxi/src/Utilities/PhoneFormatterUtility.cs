/*
 * Reduces a phone number to its digits and groups them by count: 10, 11 or 12 digits get brackets
 * and hyphens, and any other length comes back as bare digits.
 */
using System.Text.RegularExpressions;

namespace Taxi.Utilities
{
    public static class PhoneFormatterUtility
    {
        public static string CleanPhoneNumber(string input)
        {
            // Every non-digit character is removed, including a leading plus and spaces.
            return new Regex(@"[^\d]").Replace(input, "");
        }

        public static string FormatPhoneNumber(string input)
        {
            string phone = CleanPhoneNumber(input);

            switch (phone.Length)
            {
                case 10:
                    //format (xxx) xx-xx-xxx
                    return $"({phone.Substring(0, 3)}) {phone.Substring(3, 2)}-{phone.Substring(5, 2)}-{phone.Substring(7)}";
                // Example: "+7 912 345 67 89" cleans to 79123456789, which has eleven digits,
                // giving "7 (912) 34-56-789".
                case 11:
                    //format x (xxx) xx-xx-xxx
                    return $"{phone.Substring(0, 1)} ({phone.Substring(1, 3)}) {phone.Substring(4, 2)}-{phone.Substring(6, 2)}-{phone.Substring(8)}";
                case 12:
                    //format xx (xxx) xx-xx-xxx
                    return $"{phone.Substring(0, 2)} ({phone.Substring(2, 3)}) {phone.Substring(5, 2)}-{phone.Substring(7, 2)}-{phone.Substring(9)}";
                default:
                    return phone;
            }
        }
    }
}
