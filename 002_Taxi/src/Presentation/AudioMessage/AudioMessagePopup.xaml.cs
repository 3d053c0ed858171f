/*
 * Shows a popup for recording an audio message for an order. The view model does the recording and
 * reports through MessagingCenter messages, which this page subscribes to only while it is
 * visible. During recording the page blinks a record indicator; after recording stops it recenters
 * the time display. The page raises Closed with either true and the recorded file path, or false
 * and no path.
 */
using System;
using System.Timers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Taxi.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.AudioMessage
{
    public partial class AudioMessagePopup : PopupPage
    {
        private AudioMessageViewModel _viewModel;

        public AudioMessagePopup(string orderId)
        {
            InitializeComponent();
            // The view model is kept in a field so that OnAppearing can pass the page's appearing
            // on to it.
            BindingContext = _viewModel = new AudioMessageViewModel(orderId);
        }

        public event EventHandler<AudioMessagePopupArgs> Closed;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscriptions are added on each appearing and removed in OnDisappearing, so the
            // handlers run only while the popup is shown.
            MessagingCenter.Subscribe<AudioMessageViewModel>(this, MessageKeys.ClosePopup,
                OnClosePopup);
            MessagingCenter.Subscribe<AudioMessageViewModel>(this, MessageKeys.SendVoiceMessage,
                OnSendVoiceMessage);
            MessagingCenter.Subscribe<AudioMessageViewModel>(this, MessageKeys.OnRecordingStarted,
                (vm) => StartRecordAnimation());
            MessagingCenter.Subscribe<AudioMessageViewModel>(this, MessageKeys.OnRecordingStopped,
                (vm) => OnStopRecording());

            // This runs after subscribing, so any message the view model sends while appearing
            // reaches this page.
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            StopButton.Clicked -= OnRecordReleased;

            MessagingCenter.Unsubscribe<AudioMessageViewModel>(this, MessageKeys.ClosePopup);
            MessagingCenter.Unsubscribe<AudioMessageViewModel>(this, MessageKeys.SendVoiceMessage);
            MessagingCenter.Unsubscribe<AudioMessageViewModel>(this, MessageKeys.OnRecordingStarted);
            MessagingCenter.Unsubscribe<AudioMessageViewModel>(this, MessageKeys.OnRecordingStopped);

            base.OnDisappearing();
        }

        private void OnRecordPressed(object sender, EventArgs args)
        {
            StartRecordAnimation();
        }

        private void OnRecordReleased(object sender, EventArgs args)
        {
            OnStopRecording();
        }

        private void OnStopRecording()
        {
            CancelRecordAnimation();
            
            // After a stop, the time grid spans both columns and its first column collapses to
            // zero width, which leaves the time label alone in the centre.
            TimeGrid.SetValue(Grid.ColumnSpanProperty, 2);
            TimeGrid.HorizontalOptions = LayoutOptions.Center;

            TimeGrid.ColumnDefinitions[0].Width = 0;
            TimeLabel.HorizontalOptions = LayoutOptions.Center;
        }

        private void StartRecordAnimation()
        {
            var animation = new Animation();

            var fadeOutAnimation = new Animation(value => RecordIndicator.Opacity = value, 1, 0.1, Easing.SinInOut);
            var fadeInAnimation = new Animation(value => RecordIndicator.Opacity = value, 0.1, 1, Easing.SinInOut);

            // Each 1000 ms cycle fades the opacity from 1 to 0.1 in the first half and back to 1
            // in the second half.
            animation.Add(0, 0.5, fadeOutAnimation);
            animation.Add(0.5, 1, fadeInAnimation);

            // The repeat callback always returns true, so the blink continues until AbortAnimation
            // is called with the same name.
            animation.Commit(this, "ChildAnimations", length: 1000, rate: 16, easing: Easing.SinInOut, repeat: () => true);
        }

        private void CancelRecordAnimation()
        {
            this.AbortAnimation("ChildAnimations");
        }

        private void OnSendVoiceMessage(AudioMessageViewModel vm)
        {
            // Passes true and the view model's audio file path, which a listener can use to send
            // the recording.
            Closed?.Invoke(this, new AudioMessagePopupArgs(true, vm.AudioFilePath));
        }

        private void OnClosePopup(AudioMessageViewModel vm)
        {
            // Passes false and a null path when the popup closes without sending.
            Closed?.Invoke(this, new AudioMessagePopupArgs(false, null));
        }
    }
}
