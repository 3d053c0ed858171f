/*
 * Shows alerts on the current main page; ShowDialog takes cancel before accept and reorders them
 * for DisplayAlert, whose task yields true when accept is tapped.
 */
using System.Threading.Tasks;
using Taxi.Resx;
using Xamarin.Forms;

namespace Taxi.Utilities
{
    public static class EasyDialog
    {
        public static Task<bool> ShowDialog(string title, string message, string cancel, string accept = null)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }

        public static Task<bool> ShowWarningDialog(string message, string cancel, string accept = null)
        {
            return ShowDialog(AppResources.WarningWithExclamation, message, cancel, accept);
        }
    }
}
