// Stand-in for Xam.Plugin.Media (not served here). The camera and the gallery are a device: both
// hand back the image file named by the environment setting MEDIA_PHOTO, and null, as when the
// user cancels, when it is not set.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Photo());

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Task.FromResult(Photo());

        static MediaFile Photo()
        {
            var path = Environment.GetEnvironmentVariable("MEDIA_PHOTO");
            return string.IsNullOrEmpty(path) ? null : new MediaFile { Path = path };
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public string Path { get; set; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }
}
