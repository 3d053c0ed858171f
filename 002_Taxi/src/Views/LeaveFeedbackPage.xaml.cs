/*
 * Shows a feedback screen without the navigation bar and reports its closing to the owner through
 * LeaveFeedbackPageClosed instead of popping itself. The event fires at most once per page
 * instance. It comes either from the close button or from a FeedbackSentMessage received while the
 * page is visible, and only the message sets IsFeedbackSent.
 */
using System;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeaveFeedbackPage : ContentPage, FormsControls.Base.IAnimationPage
    {
        /// <summary>
        /// Handlers own navigation: this page never removes itself, so a subscriber must pop it.
        /// </summary>
        public event EventHandler<FeedbackPageClosedArgs> LeaveFeedbackPageClosed;

        /// <summary>
        /// Created on first use in OnAppearing, and the same instance is used again to unsubscribe.
        /// </summary>
        private readonly Lazy<IMessenger> _messenger = new Lazy<IMessenger>(() => new FormsMessenger());
        /// <summary>
        /// Cleared by the first close or send and never set again, so later clicks or messages
        /// raise nothing, even after the page reappears.
        /// </summary>
        private bool _canNavigateBack = true;

        public LeaveFeedbackPage() : this(false) { }

        public LeaveFeedbackPage(bool isForCurrentOrder = false)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.IsMainpage = false;

            // Subscribes with this page as the key each time it appears. OnDisappearing removes
            // the subscription, so a page that is not visible ignores sends.
            _messenger.Value.Subscribe<FeedbackSentMessage>(this, (sender, message) =>
            {
                // A send raises the closed event with IsFeedbackSent set, separately from the
                // close button, under the same once-per-page guard.
                if (!_canNavigateBack)
                    return;

                _canNavigateBack = false;
                LeaveFeedbackPageClosed?.Invoke(this, new FeedbackPageClosedArgs { IsFeedbackSent = true });
            });
        }

        protected override void OnDisappearing()
        {
            _messenger.Value.Unsubscribe<FeedbackSentMessage>(this);
            base.OnDisappearing();
        }

        void CloseButtonClicked(object sender, EventArgs e)
        {
            NavigateBackIfAllowed();
        }

        void NavigateBackIfAllowed()
        {
            if (!_canNavigateBack)
                return;

            _canNavigateBack = false;

            // Default args leave IsFeedbackSent false, telling the handler the user left without
            // sending.
            LeaveFeedbackPageClosed?.Invoke(this, new FeedbackPageClosedArgs());
        }

        public FormsControls.Base.IPageAnimation PageAnimation => new FormsControls.Base.SlidePageAnimation
        {
            Duration = FormsControls.Base.AnimationDuration.Short,
            Subtype = FormsControls.Base.AnimationSubtype.FromRight
        };

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }
    }

    public class FeedbackPageClosedArgs : EventArgs
    {
        /// <summary>
        /// True only when the close came from a FeedbackSentMessage.
        /// </summary>
        public bool IsFeedbackSent { get; set; }
    }
}
