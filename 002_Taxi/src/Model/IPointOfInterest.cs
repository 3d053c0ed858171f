/*
 * A named location whose coordinates are held as strings, with a read-only search-point flag.
 */
namespace Taxi.Model
{
    public interface IPointOfInterest
    {
        string Name { get; set; }
        string Longitude { get; set; }
        string Latitude { get; set; }
        bool IsSearchPoint { get; }
    }
}
