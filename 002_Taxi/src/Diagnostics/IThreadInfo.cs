/*
 * Thread diagnostics that report the current thread, check for the main thread and return its
 * name.
 */
namespace Taxi.Diagnostics
{
    public interface IThreadInfo
    {
        void WhichTheadAmI();
        bool IsMainThread();
        string GetThreadName();
    }
}
