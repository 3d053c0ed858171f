using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Browser.CustomTabs;

namespace Taxi.Droid.CustomTabs
{
    /// <summary>
    /// Keeps the activity bound to the browser's Custom Tabs service and opens pages in a custom
    /// tab; the task of an opened tab completes when the user comes back from it.
    /// </summary>
    public class CustomTabActivityHelper
    {
        private const int CustomTabRequestCode = 4242;

        private IConnectionCallback _connectionCallback;
        private ServiceConnection _connection;
        private TaskCompletionSource<bool> _openTabTcs;

        public interface IConnectionCallback
        {
            void OnCustomTabsConnected();

            void OnCustomTabsDisconnected();
        }

        public void SetConnectionCallback(IConnectionCallback connectionCallback)
        {
            _connectionCallback = connectionCallback;
        }

        public bool BindCustomTabsService(Activity activity)
        {
            if (_connection != null)
            {
                return true;
            }

            _connection = new ServiceConnection(this);
            return CustomTabsClient.BindCustomTabsService(activity, CustomTabsClient.BrowserPackage, _connection);
        }

        public void UnbindCustomTabsService(Activity activity)
        {
            _connection = null;
        }

        public Task<bool> OpenCustomTab(Activity activity, CustomTabsIntent customTabsIntent, Android.Net.Uri uri)
        {
            _openTabTcs?.TrySetCanceled();
            _openTabTcs = new TaskCompletionSource<bool>();
            customTabsIntent.Intent.SetData(uri);
            activity.StartActivityForResult(customTabsIntent.Intent, CustomTabRequestCode);
            return _openTabTcs.Task;
        }

        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == CustomTabRequestCode)
            {
                _openTabTcs?.TrySetResult(true);
            }
        }

        private class ServiceConnection : CustomTabsServiceConnection
        {
            private readonly CustomTabActivityHelper _helper;

            public ServiceConnection(CustomTabActivityHelper helper)
            {
                _helper = helper;
            }

            public override void OnCustomTabsServiceConnected(string name, CustomTabsClient client)
            {
                if (_helper._connection == this)
                {
                    _helper._connectionCallback?.OnCustomTabsConnected();
                }
            }

            public override void OnServiceDisconnected(string name)
            {
                _helper._connection = null;
                _helper._connectionCallback?.OnCustomTabsDisconnected();
            }
        }
    }
}
