using Android.App;
using Android.Views;

namespace Taxi.Droid
{
    /// <summary>
    /// While assisting, the window resizes its content above the soft keyboard; otherwise the
    /// keyboard pans over it.
    /// </summary>
    public class AndroidBug5497Workaround
    {
        private readonly Activity _activity;

        public AndroidBug5497Workaround(Activity activity)
        {
            _activity = activity;
        }

        public void StartAssist()
        {
            _activity.Window?.SetSoftInputMode(SoftInput.AdjustResize);
        }

        public void StopAssist()
        {
            _activity.Window?.SetSoftInputMode(SoftInput.AdjustPan);
        }
    }
}
