/*
 * A key-based storage contract with paired save and get methods for string, bool and int values.
 */
namespace Taxi.DataAccess
{
    public interface IUserDataStorage
    {
        void SaveItem(string item, string key);
        string GetItem(string key);

        void SaveItem(bool item, string key);
        bool GetBoolItem(string key);

        void SaveItem(int item, string key);
        int GetIntItem(string key);
    }
}
