// Stand-in for the Plugin.Share NuGet package (not served here): only the members the app calls; the share sheet is a "[share]" line on standard output.
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }

    public class ShareOptions
    {
    }

    public class ShareColor
    {
        public ShareColor(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public int R { get; }

        public int G { get; }

        public int B { get; }
    }

    public class BrowserOptions
    {
        public ShareColor SafariBarTintColor { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        // The phone has a share sheet.
        public static bool IsSupported => true;

        public static IShare Current { get; } = new DeviceShare();

        private class DeviceShare : IShare
        {
            public Task<bool> Share(ShareMessage message, ShareOptions options = null)
            {
                if (message == null) throw new ArgumentNullException(nameof(message));

                var parts = new[] { message.Title, message.Text }.Where(part => !string.IsNullOrEmpty(part))
                    .Select(part => part.Replace("\r\n", " ").Replace('\n', ' '));
                Console.WriteLine("[share] " + string.Join(": ", parts));
                return Task.FromResult(true);
            }
        }
    }
}
