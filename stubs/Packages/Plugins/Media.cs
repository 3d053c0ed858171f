// Stand-in for the Xam.Plugin.Media NuGet package (not served here): only the members the app calls; the gallery is the device's TAXI_GALLERY folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();

        private class DeviceMedia : IMedia
        {
            private static readonly string[] PhotoExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic" };
            private readonly HashSet<string> _picked = new HashSet<string>();

            // The user picks the newest photo not picked yet (the gallery lists newest first); an empty gallery is a cancelled pick.
            public Task<MediaFile> PickPhotoAsync()
            {
                var folder = Environment.GetEnvironmentVariable("TAXI_GALLERY");
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return Task.FromResult<MediaFile>(null);

                var photos = new DirectoryInfo(folder).GetFiles()
                    .Where(file => PhotoExtensions.Contains(file.Extension.ToLowerInvariant()))
                    .OrderByDescending(file => file.LastWriteTimeUtc).ThenBy(file => file.Name)
                    .Select(file => file.FullName).ToList();
                if (photos.Count == 0) return Task.FromResult<MediaFile>(null);

                lock (_picked)
                {
                    if (photos.All(_picked.Contains)) _picked.Clear();
                    var photo = photos.First(path => !_picked.Contains(path));
                    _picked.Add(photo);
                    return Task.FromResult(new MediaFile(photo));
                }
            }
        }
    }
}
