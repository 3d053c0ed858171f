/*
 * Lifecycle contracts: an enum of app resume and sleep events, pages that react to those events,
 * and views that react to appearing and disappearing.
 */
namespace Taxi
{
    public enum AppLifecycleEvent
    {
        Resume,
        Sleep
    }

    public interface IAppLifecycleAwarePage
    {
        void OnAppResume();
        void OnAppSleep();
    }

    public interface ILifecycleAwareView
    {
        void OnAppearing();
        void OnDisappearing();
    }
}
