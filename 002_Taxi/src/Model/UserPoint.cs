/*
 * Point of interest with an Id whose IsSearchPoint is always false, unlike SearchPoint.
 */
namespace Taxi.Model
{
    public class UserPoint : IPointOfInterest
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsSearchPoint => false;

        public string Longitude { get; set; }
        
        public string Latitude { get; set; }
    }
}
