// Stand-in for the Xamarin.Forms-Animation-Page NuGet package (FormsControls.Base, not served here): only the members the app calls.
using Xamarin.Forms;

namespace FormsControls.Base
{
    public enum AnimationDuration
    {
        Short,
        Medium
    }

    public enum AnimationSubtype
    {
        FromBottom,
        FromRight
    }

    public enum AnimationType
    {
        Empty
    }

    public interface IPageAnimation
    {
    }

    public interface IAnimationPage
    {
        IPageAnimation PageAnimation { get; }

        void OnAnimationStarted(bool isPopAnimation);

        void OnAnimationFinished(bool isPopAnimation);
    }

    public class SlidePageAnimation : IPageAnimation
    {
        public AnimationDuration Duration { get; set; }

        public AnimationSubtype Subtype { get; set; }
    }

    public class PushPageAnimation : IPageAnimation
    {
        public AnimationType Type { get; set; }
    }

    public class AnimationPage : ContentPage, IAnimationPage
    {
        public IPageAnimation PageAnimation { get; set; }

        public virtual void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public virtual void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }

    public class AnimationNavigationPage : NavigationPage
    {
        public AnimationNavigationPage(Page root) : base(root)
        {
        }

        public bool EnableInteractivePopGesture { get; set; }
    }
}
