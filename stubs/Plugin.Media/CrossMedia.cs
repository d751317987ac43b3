// Stand-in for the Xam.Plugin.Media package (Plugin.Media): the camera and the photo gallery.
// There is no camera here; picking a photo returns the file a setting names.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int CompressionQuality { get; set; } = 100;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int CompressionQuality { get; set; } = 100;
    }

    /// <summary>
    /// A photo file on disk, taken or picked.
    /// </summary>
    public class MediaFile : IDisposable
    {
        bool disposed;

        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }

            return File.OpenRead(Path);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>
        /// The photo "picked" from the gallery: a file path, defaulting to the MEDIA_PICK_FILE
        /// environment variable. When it is empty, picking is cancelled (returns null).
        /// </summary>
        public static string PickFilePath { get; set; } = Environment.GetEnvironmentVariable("MEDIA_PICK_FILE");

        public static IMedia Current { get; } = new MachineMedia();
    }

    class MachineMedia : IMedia
    {
        public bool IsCameraAvailable
        {
            get { return false; }
        }

        public bool IsTakePhotoSupported
        {
            get { return false; }
        }

        public bool IsPickPhotoSupported
        {
            get { return true; }
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            Console.WriteLine("[Media] TakePhoto: no camera");
            return Task.FromResult<MediaFile>(null);
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var path = CrossMedia.PickFilePath;
            Console.WriteLine($"[Media] PickPhoto: {(string.IsNullOrEmpty(path) ? "cancelled" : path)}");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
        }
    }
}
