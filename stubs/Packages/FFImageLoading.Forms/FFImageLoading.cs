// Stand-in for the Xamarin.FFImageLoading and Xamarin.FFImageLoading.Forms NuGet packages (not served here): only the members the app calls.
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        // Images are not downloaded or cached on disk here, so there is nothing to invalidate.
        public Task InvalidateDiskCacheAsync() => Task.CompletedTask;
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public double DownsampleHeight { get; set; }

        public bool DownsampleUseDipUnits { get; set; }

        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
