/*
 * A two-value color choice, white or black, for controls in this namespace.
 */
namespace Taxi.Controls.Common
{
    public enum ColorMode
    {
        White,
        Black
    }
}
