/*
 * Exposes a read-only flag telling callers whether animations are enabled.
 */
namespace Taxi.Utilities
{
    public interface IAnimationsChecker
    {
        bool AreAnimationsEnabled { get; }
    }
}
