/*
 * Each button first checks whether the device supports the action for the step's FileType: "Video"
 * selects the video calls, and any other value selects the photo calls. The captured or picked
 * file then goes to SetMedia. If the action is not supported, an alert is shown on this popup and
 * nothing else changes.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    /// <summary>
    /// Takes with the camera, or picks from the gallery, the photo or video of one weigh-in step,
    /// stores it on the step and closes.
    /// </summary>
    public partial class TakeOrPickMedia : PopupPage
    {
        WeighInV2 step;

        public TakeOrPickMedia(WeighInV2 weighInStep)
        {
            InitializeComponent();
            BindingContext = step = weighInStep;
        }

        async void TakeClicked(object sender, EventArgs e)
        {
            // No camera fails every step. After that, a video step needs IsTakeVideoSupported and
            // any other step needs IsTakePhotoSupported.
            if (!CrossMedia.Current.IsCameraAvailable
                || (step.FileType == "Video" ? !CrossMedia.Current.IsTakeVideoSupported : !CrossMedia.Current.IsTakePhotoSupported))
            {
                await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                return;
            }

            if (step.FileType == "Video")
            {
                // The recorded video is also saved to the device album.
                await SetMedia(await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    Name = "video.mp4",
                    SaveToAlbum = true
                }));
            }
            else
            {
                // The photo is reduced to Medium size at quality 92 and is also saved to the
                // device album.
                await SetMedia(await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 92,
                    Directory = "Sample",
                    SaveToAlbum = true,
                    Name = "test.jpg"
                }));
            }
        }

        async void PickClicked(object sender, EventArgs e)
        {
            if (step.FileType == "Video")
            {
                if (!CrossMedia.Current.IsPickVideoSupported)
                {
                    await DisplayAlert("Videos Not Supported", ":( Permission not granted to videos.", "OK");
                    return;
                }

                // Picking a video passes no options, while picking a photo scales it to Medium.
                await SetMedia(await CrossMedia.Current.PickVideoAsync());
            }
            else
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }

                await SetMedia(await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium
                }));
            }
        }

        /// <summary>
        /// Null means the user cancelled: the popup stays open and the step keeps its file.
        /// </summary>
        async Task SetMedia(MediaFile mediaFile)
        {
            if (mediaFile == null)
                return;

            // MediaFile is what WeighInV2ViewModel uploads on submit. The file's path is also
            // stored, in VideoLocation or ImageLocation according to the step's type.
            step.MediaFile = mediaFile;
            if (step.FileType == "Video")
            {
                step.VideoLocation = mediaFile.Path;
            }
            else
            {
                step.ImageLocation = mediaFile.Path;
            }

            // RemovePageAsync removes this popup by reference instead of popping whichever popup
            // is on top.
            await PopupNavigation.RemovePageAsync(this);
        }
    }
}
