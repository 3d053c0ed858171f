/*
 * Drives a voice message popup for one order: it records audio, counts elapsed seconds, uploads
 * the recording and asks the view to close. OnAppearing starts recording. The recorder's returned
 * task completes when recording ends, either through StopRecordingCommand or after the 30 second
 * timeout. The started and stopped steps switch command availability and notify the view through
 * MessagingCenter. Send stays disabled until recording stops, and while uploading both Send and
 * Cancel are disabled until the request fails or the popup is asked to close.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using FormsControls.Base;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Networking;
using Taxi.Resx;
using Xamarin.Forms;
using Timer = Taxi.Helpers.Timer;

namespace Taxi.Presentation.AudioMessage
{
    public class AudioMessageViewModel:INotifyPropertyChanged
    {
        private readonly Timer _timer;
        private string _orderId;
        /// <summary>
        /// Starts false, so Send is unavailable until a recording stops.
        /// </summary>
        private bool _canSend;
        /// <summary>
        /// Stop is available from the start and is switched off once recording stops; nothing in
        /// this class switches it back on.
        /// </summary>
        private bool _canStopRecord=true;
        private bool _canClose=true;
        private readonly Plugin.AudioRecorder.AudioRecorderService _recorder;

        public ICommand CancelCommand { get; }
        public ICommand SendCommand { get; }
        public ICommand StartRecordingCommand { get; }
        public ICommand StopRecordingCommand { get; }


        public bool IsRecording { get; private set; }

        /// <summary>
        /// Reads the path from the recorder on every access rather than storing it.
        /// </summary>
        public string AudioFilePath => _recorder.GetAudioFilePath();

        public string SendingStatus { get; set; } = AppResources.Sending;

        public bool Sending { get; set; }

        public TimeSpan TotalSeconds { get; private set; }
        
        public AudioMessageViewModel(string orderId)
        {
            _orderId = orderId;

            // Recording ends on its own after 30 seconds of audio; silence does not stop it.
            _recorder = new Plugin.AudioRecorder.AudioRecorderService
            {
                StopRecordingOnSilence = false,
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(30),
                PreferredSampleRate = 22050
            };
            // CountUp is passed with a one-second interval; OnRecordingStarted resets and starts
            // the timer, and OnRecordingStoped stops it.
            _timer = new Timer(TimeSpan.FromSeconds(1), CountUp);
            CancelCommand = new Command(OnCancel,()=>_canClose);
            SendCommand = new Command(OnSend, () => _canSend);
            StartRecordingCommand = new Command(OnStartRecording);
            StopRecordingCommand = new Command(OnStopRecording,()=>_canStopRecord);
            ResetTimer();
        }

        private async void OnStartRecording()
        {
            await StartRecordAudio();
        }

        private async void OnStopRecording()
        {
            await StopRecordAudio();
            OnRecordingStoped();
        }

        public void OnAppearing()
        {
            OnStartRecording();
        }

        private void OnRecordingStarted()
        {
            CanSendVoiceMessage(false);
            IsRecording = true;
            ResetTimer();
            _timer.Start();

            MessagingCenter.Send(this,MessageKeys.OnRecordingStarted);
        }

        private void OnRecordingStoped()
        {
            IsRecording = false;
            CanStopRecord(false);
            CanSendVoiceMessage(true);
            _timer.Stop();
            MessagingCenter.Send(this,MessageKeys.OnRecordingStopped);
        }

        private async Task StartRecordAudio()
        {
            // Does nothing if the recorder is already recording.
            if (!_recorder.IsRecording)
            {
                try
                {
                    // The awaited result of StartRecording is itself a task that completes when
                    // recording ends. So the started step runs first, and the stopped step runs
                    // once the recording finishes, including after the timeout.
                    var recordingTask = await _recorder.StartRecording();
                    OnRecordingStarted();
                    await recordingTask;
                    OnRecordingStoped();
                }
                catch (Exception e)
                {
                    // A recorder that cannot start (no microphone access, device busy) is reported
                    // in the status line; Cancel stays available.
                    SendingStatus = AppResources.RequestError;
                    Sending = true;
                }
            }
        }

        private async Task StopRecordAudio()
        {
            await _recorder.StopRecording();
        }

        private void OnSend()
        {
            SendVoiceMessage();
        }

        private async void SendVoiceMessage()
        {
            SendingStatus = AppResources.Sending;
            Sending = true;
            CanSendVoiceMessage(false);
            CanClosePopup(false);
            try
            {
                await Core.Singletone<TaxiClient>.Instance.SendVoiceMessageAsync(_orderId, _recorder.GetAudioFilePath());
                SendingStatus = AppResources.VoiceMessageSuccess;
                // Leaves the success text visible for 1.5 seconds before closing.
                await Task.Delay(TimeSpan.FromMilliseconds(1500));
                CloseSelf();
            }
            catch (Exception e)
            {
                SendingStatus = AppResources.RequestError;
                CanSendVoiceMessage(true);
                CanClosePopup(true);
                // ignored
            }
        }
        
        private async void OnCancel()
        {
            // Stops an ongoing recording before asking the view to close.
            if (_recorder.IsRecording)
            {
                await _recorder.StopRecording();
            }
            CloseSelf();
        }
        
        private void CloseSelf()
        {
            MessagingCenter.Send(this, MessageKeys.ClosePopup);
        }

        private void CountUp()
        {
            // Adds one second per tick; three ticks after a reset, TotalSeconds is 00:00:03.
            TotalSeconds = TotalSeconds.Add(new TimeSpan(0, 0, 0, 1));
        }

        /// <summary>
        /// Each of these helpers sets the flag that its command's CanExecute reads, then calls
        /// ChangeCanExecute so bound buttons update.
        /// </summary>
        private void CanClosePopup(bool value)
        {
            _canClose = value;
            ((Command) CancelCommand).ChangeCanExecute();
        }
        
        private void CanSendVoiceMessage(bool value)
        {
            _canSend = value;
            ((Command) SendCommand).ChangeCanExecute();
        }
        
        private void CanStopRecord(bool value)
        {
            _canStopRecord = value;
            ((Command) StopRecordingCommand).ChangeCanExecute();
        }

        void ResetTimer()
        {
            TotalSeconds = new TimeSpan(0, 0, 0, 0);
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
