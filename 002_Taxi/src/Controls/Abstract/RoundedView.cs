/*
 * Holds the event-argument types used by HybridWebView and RoundedView, and RoundedView itself: a
 * BoxView with bindable corner radius, border width and border color. RoundedView does not animate
 * anything; StartAnimation and ResetAnimation only raise events with their arguments, and nothing
 * happens when no handler is subscribed.
 */
namespace Taxi.Controls.Abstract
{
    using System;
    using Plugin.Share.Abstractions;
    using Xamarin.Forms;

    public class WebviewStartLoadingEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class JavaScriptEventArgs : EventArgs
    {
        public string Script { get; set; }
    }

    public class OpenInBrowserArgs : EventArgs
    {
        public string Url { get; }
        public BrowserOptions Options { get; }
        /// <summary>
        /// Options defaults to null and the URL is stored unchecked, so subscribers may see null
        /// for either.
        /// </summary>
        public OpenInBrowserArgs(string url, BrowserOptions options = null)
        {
            Url = url;
            Options = options;
        }
    }
    public class RoundedView : BoxView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
                                                                                        nameof(CornerRadius),
                                                                                        typeof(double),
                                                                                        typeof(RoundedView),
                                                                                        0.0);

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(
                        nameof(BorderWidth),
                        typeof(double),
                        typeof(RoundedView),
                        0.0);
        /// <summary>
        /// Default is a default-constructed Color, as in ExtendedEditor.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
                        nameof(BorderColor),
                        typeof(Color),
                        typeof(RoundedView),
                        new Color());
        public event AnimationEventHander AnimateEvent;
        public event EventHandler ResetAnimationEvent;

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set
            {
                // Same early-return setter pattern as ExtendedEditor; doubles compare exactly, so
                // assigning 2.0 over 2.0 raises nothing.
                if (CornerRadius == value)
                {
                    return;
                }

                SetValue(CornerRadiusProperty, value);
                OnPropertyChanged();
            }
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set
            {
                if (BorderWidth == value)
                {
                    return;
                }

                SetValue(BorderWidthProperty, value);
                OnPropertyChanged();
            }
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                if (BorderColor == value)
                {
                    return;
                }

                SetValue(BorderColorProperty, value);
                OnPropertyChanged();
            }
        }

        public void StartAnimation(int length, Color color)
        {
            // The length argument becomes Duration unchanged; AutoReset is not set here, so it is
            // always false for animations started this way.
            AnimateEvent?.Invoke(this, new AnimationEventArgs { Duration = length, Color = color });
        }

        public void ResetAnimation()
        {
            // A fresh EventArgs per call; subscribers get no details beyond the sender.
            ResetAnimationEvent?.Invoke(this, new EventArgs());
        }
    }

    public class AnimationEventArgs : EventArgs
    {
        /// <summary>
        /// All properties are settable and every subscriber receives the same instance, so one
        /// handler's changes are seen by later handlers.
        /// </summary>
        public int Duration { get; set; }
        public Color Color { get; set; }

        public bool AutoReset { get; set; }
    }
}
