// Stand-in for the Xam.Plugin.Media package (Plugin.Media, Plugin.Media.Abstractions), which no
// registry here serves: a device whose camera and gallery return the file the host's media command
// named; the next take or pick returns it.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class DeviceMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsPickVideoSupported => true;

        // The options (photo size, album, name) are not applied: the file is returned as it is.
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Pick());
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(Pick());
        }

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
        /// The file the next take or pick returns (set by the host's media command); null makes it a cancel.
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
