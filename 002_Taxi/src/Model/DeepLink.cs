/*
 * A deep link contract that exposes only whether the link is valid.
 */
namespace Taxi.Model
{
    public interface DeepLink
    {
        bool IsValid { get; }
    }
}
