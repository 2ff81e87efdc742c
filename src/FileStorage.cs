using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuariDex
{
    /// <summary>
    /// Files in the app's data folder on the device.
    /// </summary>
    public class FileStorage : IFileStorage
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Downloads the url into filename, then tells the waiting view models that it is there.
        /// </summary>
        public async Task SaveImageFromUrl(string url, string filename)
        {
            var bytes = await client.GetByteArrayAsync(url);
            File.WriteAllBytes(GetLocalFilePath(filename), bytes);
            // Sent once the caller's own continuation has run, as a download's completion would be.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<IFileStorage>(this, "ProfilePictureDownloaded"));
        }

        public byte[] GetImage(string filename)
        {
            return File.ReadAllBytes(GetLocalFilePath(filename));
        }

        public bool FileExists(string filename)
        {
            return File.Exists(GetLocalFilePath(filename));
        }

        public string GetFilePath(string filename)
        {
            return GetLocalFilePath(filename);
        }

        public string GetLocalFilePath(string filename)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "QuariDex");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, filename);
        }
    }
}
