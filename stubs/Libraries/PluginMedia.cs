// Stand-in for the Xam.Plugin.Media package (Plugin.Media, Plugin.Media.Abstractions), which no
// registry here serves: a device with no camera whose gallery returns the file the host names.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class DeviceMedia
    {
        public bool IsCameraAvailable => false;
        public bool IsTakePhotoSupported => false;
        public bool IsTakeVideoSupported => false;
        public bool IsPickPhotoSupported => true;
        public bool IsPickVideoSupported => true;

        // No camera: taking always comes back as a cancel.
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult<MediaFile>(null);
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult<MediaFile>(null);
        }

        // The options (photo size) are not applied: the file is returned as it is.
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            return Task.FromResult(Pick());
        }

        public Task<MediaFile> PickVideoAsync()
        {
            return Task.FromResult(Pick());
        }

        static MediaFile Pick()
        {
            var path = CrossMedia.NextPickedFile;
            CrossMedia.NextPickedFile = null;
            return path == null ? null : new MediaFile(path, () => File.OpenRead(path));
        }
    }

    public static class CrossMedia
    {
        public static DeviceMedia Current { get; } = new DeviceMedia();

        /// <summary>
        /// The file the next pick returns (set by the host's media command); null makes it a cancel.
        /// </summary>
        public static string NextPickedFile { get; set; }
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        /// <summary>
        /// A new stream over the file at each call.
        /// </summary>
        public Stream GetStream()
        {
            return streamGetter();
        }
    }

    public enum PhotoSize
    {
        Full,
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public string Name { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }
}
