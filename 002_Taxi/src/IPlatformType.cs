/*
 * Returns a string that names the platform type.
 */
namespace Taxi
{
    public interface IPlatformType
    {
        string GetPlatformType();
    }
}
