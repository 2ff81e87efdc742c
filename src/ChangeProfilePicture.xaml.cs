/*
 * Lets the user replace a profile picture by taking a photo or picking one from the library, then
 * uploads it to Dropbox at the path the caller passed in and keeps a local copy. Both button
 * handlers store the chosen MediaFile and hand it to Upload. Upload sends files up to chunkSize
 * bytes in one request and larger ones through ChunkUpload's upload session. It then downloads a
 * temporary link to the same path through IFileStorage as profile_{userId}.jpg. Only the
 * three-argument constructor creates the Dropbox client, so the parameterless one leaves dbx null.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    public partial class ChangeProfilePicture : PopupPage
    {
        /// <summary>
        /// Size limit and piece size in bytes (512 KiB). Files at or under it go up in one request;
        /// larger ones go up in pieces of exactly this size, except the last.
        /// </summary>
        const int chunkSize = 524288;

        MediaFile mediaFile;

        CachedImage _image;
        DropboxClient dbx;

        string userId;
        string fileFullPath;

        public ChangeProfilePicture()
        {
            InitializeComponent();
        }

        public ChangeProfilePicture(string path, string _userId, CachedImage image)
        {
            _image = image;

            fileFullPath = path;
            userId = _userId;

            dbx = new DropboxClient(App.DropboxToken);

            InitializeComponent();
        }

        async void TakeClicked(object sender, EventArgs e)
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                return;
            }

            // Returns null when the user cancels the camera, and the check below then ends the
            // handler without uploading.
            mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 92,
                Directory = "Sample",
                SaveToAlbum = true,
                Name = "test.jpg"
            });

            if (mediaFile == null)
                return;

            await Upload(fileFullPath, mediaFile);
        }

        async void PickClicked(object sender, EventArgs e)
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }
            mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium
            });


            if (mediaFile == null)
                return;

            await Upload(fileFullPath, mediaFile);
        }

        /// <summary>
        /// A loading popup stays on screen until the upload and the local copy are both done, then
        /// every popup is closed. A failure shows the error alert and leaves this popup open.
        /// </summary>
        async Task Upload(string path, MediaFile file)
        {
            var loadingPage = new LoadingPopupPage();
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(loadingPage, true);

            using var stream = file.GetStream();

            string remotePath = path;

            if (file == null)
                return;

            IsBusy = true;

            try
            {
                // Only the single-request branch uses this stream, because ChunkUpload opens its
                // own stream from the same file.
                if (stream.Length <= chunkSize)
                {
                    await dbx.Files.UploadAsync(remotePath, WriteMode.Overwrite.Instance, body: stream);
                }
                else
                {
                    await ChunkUpload(remotePath, file, chunkSize);
                }

                // Reads the uploaded file back through a short-lived link and stores it locally
                // under the profile_{id}.jpg pattern that NavigationViewModel also checks before
                // it downloads.
                await DependencyService.Get<IFileStorage>().SaveImageFromUrl((await dbx.Files.GetTemporaryLinkAsync(path)).Link, $"profile_{userId}.jpg");

                // Closes the loading popup and this popup together, which is the success path back
                // to the page underneath.
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
            finally
            {
                IsBusy = false;
                // On failure the loading popup is still open and is removed here. After
                // PopAllAsync it is already gone, which is why the removal only acts if it is
                // still open.
                await loadingPage.RemoveIfOpenAsync();
            }
        }

        async Task ChunkUpload(string path, MediaFile file, int chunkSize)
        {
            using Stream stream = file.GetStream();
            // Example: a 1,200,000-byte file gives ceil(1200000 / 524288) = 3 chunks, of 524288,
            // 524288 and 151424 bytes.
            int numChunks = (int)Math.Ceiling((double)stream.Length / chunkSize);

            byte[] buffer = new byte[chunkSize];
            string sessionId = null;
            // Running total in KB, with each chunk's bytes divided by 1024 separately. For the
            // example this gives 512, 1024, then 1171 of 1171 KB.
            int uploading = 0;

            for (int idx = 0; idx < numChunks; idx++)
            {
                int byteRead = stream.Read(buffer, 0, chunkSize);
                uploading += byteRead / 1024;
                MessagingCenter.Send<string, string>("", "LoadMessage", $"Uploading {path} ({uploading}kb/{stream.Length / 1024}kb)");

                using (var memStream = new MemoryStream(buffer, 0, byteRead))
                {
                    // The first chunk opens the session, and the returned id ties every later
                    // append and the finish to it.
                    if (idx == 0)
                    {
                        var result = await dbx.Files.UploadSessionStartAsync(false, memStream);
                        sessionId = result.SessionId;
                    }
                    else
                    {
                        // The offset must equal the bytes already sent. Every chunk before the
                        // last is full, so chunkSize * idx matches it; for example, idx 2 gives
                        // 1048576.
                        var cursor = new UploadSessionCursor(sessionId, (ulong)(chunkSize * idx));

                        // Upload calls this only for streams longer than chunkSize, so there are
                        // at least two chunks and the session always reaches this finish, which
                        // commits it to the path with overwrite.
                        if (idx == numChunks - 1)
                        {
                            await dbx.Files.UploadSessionFinishAsync(cursor, new CommitInfo(path, WriteMode.Overwrite.Instance), memStream);
                        }
                        else
                        {
                            await dbx.Files.UploadSessionAppendV2Async(cursor, false, memStream);
                        }
                    }
                }
            }
        }
    }
}
