/*
 * Search-result point whose IsShouldReturn is true only when ShouldReturn, unreadable from
 * outside, equals exactly "1".
 */
namespace Taxi.Model
{
    public class SearchPoint : IPointOfInterest
    {
        public string Name { get; set; }

        public string ShouldReturn { private get; set; }

        public bool IsShouldReturn => ShouldReturn == "1";

        public string Longitude { get; set; }

        public string Latitude { get; set; }

        public bool IsSearchPoint => true;
    }
}
