/*
 * Carries the outcome of an audio message popup: whether it succeeded and, optionally, the
 * recorded file's path.
 */
using System;

namespace Taxi.Presentation.AudioMessage
{
    public class AudioMessagePopupArgs : EventArgs
    {
        public AudioMessagePopupArgs(bool success, string audioFilePath = null)
        {
            Success = success;
            AudioFilePath = audioFilePath;
        }

        public string AudioFilePath { get; }
        public bool Success { get; }
    }
}
