// Stand-in for the Plugin.AudioRecorder NuGet package (not served here): only the members the app calls; the microphone hears the device's TAXI_MICROPHONE file, or silence.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        private readonly object _lock = new object();
        private TaskCompletionSource<string> _recording;
        private Stopwatch _elapsed;
        private string _filePath;

        public bool StopRecordingOnSilence { get; set; }

        public bool StopRecordingAfterTimeout { get; set; }

        public TimeSpan TotalAudioTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public int PreferredSampleRate { get; set; } = 44100;

        public bool IsRecording
        {
            get
            {
                lock (_lock) return _recording != null;
            }
        }

        public string GetAudioFilePath() => _filePath;

        // The outer task completes once recording runs; the inner one when it stops, with the recorded file's path.
        public Task<Task<string>> StartRecording()
        {
            var recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_lock)
            {
                if (_recording != null) throw new InvalidOperationException("The recorder is already recording");
                _recording = recording;
                _elapsed = Stopwatch.StartNew();
            }
            if (StopRecordingAfterTimeout) Task.Delay(TotalAudioTimeout).ContinueWith(_ => Finish(recording, true));
            return Task.FromResult(recording.Task);
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            TaskCompletionSource<string> recording;
            lock (_lock) recording = _recording;
            Finish(recording, continueProcessing);
            return Task.CompletedTask;
        }

        private void Finish(TaskCompletionSource<string> recording, bool continueProcessing)
        {
            TimeSpan length;
            lock (_lock)
            {
                if (recording == null || _recording != recording) return;
                _recording = null;
                length = _elapsed.Elapsed;
            }

            try
            {
                _filePath = Save(length);
                recording.TrySetResult(continueProcessing ? _filePath : null);
            }
            catch (Exception e)
            {
                recording.TrySetException(e);
            }
        }

        private string Save(TimeSpan length)
        {
            var folder = Environment.GetEnvironmentVariable("TAXI_DEVICE_DIR");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".taxi-device");
            Directory.CreateDirectory(folder);

            var microphone = Environment.GetEnvironmentVariable("TAXI_MICROPHONE");
            if (!string.IsNullOrEmpty(microphone))
            {
                var copy = Path.Combine(folder, "recording" + Path.GetExtension(microphone));
                File.Copy(microphone, copy, true);
                return copy;
            }

            // Silence: 16-bit mono PCM for as long as the recording ran.
            var path = Path.Combine(folder, "recording.wav");
            var sampleRate = PreferredSampleRate > 0 ? PreferredSampleRate : 44100;
            var dataLength = (int)(length.TotalSeconds * sampleRate) * 2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(sampleRate);
                writer.Write(sampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
            }
            return path;
        }
    }
}
