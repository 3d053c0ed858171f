/*
 * An audio contract that plays a given file, plays without a path, or pauses.
 */
namespace Taxi.DeviceFeature
{
    public interface IAudioPlayer
    {
        void Play(string pathToFile);
        void Play();
        void Pause();
    }
}
