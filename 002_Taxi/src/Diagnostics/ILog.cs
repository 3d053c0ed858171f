/*
 * A logging contract with a general method and a native method, each taking any object.
 */
namespace Taxi.Diagnostics
{
    public interface ILog
    {
        void Log(object message);

        void NativeLog(object message);
    }
}
