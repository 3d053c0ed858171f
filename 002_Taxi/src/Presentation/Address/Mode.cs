/*
 * Separates favorite and search modes for address presentation.
 */
namespace Taxi.Presentation.Address
{
	public enum Mode
	{
		Favorite,
		Search
	}
}
