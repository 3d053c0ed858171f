using Android.Content;
using Taxi.DataAccess;
using Xamarin.Forms;

[assembly: Dependency(typeof(Taxi.Droid.DataAccess.UserDataStorage_Droid))]

namespace Taxi.Droid.DataAccess
{
    /// <summary>
    /// Keeps the app's data in the application's SharedPreferences, so it is readable before
    /// Forms starts (MainActivity.AttachBaseContext) and survives restarts.
    /// </summary>
    public class UserDataStorage_Droid : IUserDataStorage
    {
        private const string PreferencesName = "UserData";

        private static ISharedPreferences Preferences =>
            Android.App.Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);

        public void SaveItem(string item, string key) => Preferences.Edit().PutString(key, item).Apply();

        public string GetItem(string key) => Preferences.GetString(key, null);

        public void SaveItem(bool item, string key) => Preferences.Edit().PutBoolean(key, item).Apply();

        public bool GetBoolItem(string key) => Preferences.GetBoolean(key, false);

        public void SaveItem(int item, string key) => Preferences.Edit().PutInt(key, item).Apply();

        public int GetIntItem(string key) => Preferences.GetInt(key, 0);
    }
}
