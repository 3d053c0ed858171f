/*
 * Plain holder for the CarClass, RadioId and AutoSelectCity settings values.
 */
namespace Taxi.Model
{
    public class SettingsModel
    {
        public string CarClass { get; set; }

        public string RadioId { get; set; }

        public bool AutoSelectCity { get; set; }
    }
}
