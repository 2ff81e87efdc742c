/*
 * Page for a weekly weigh-in, where the user supplies a front photo, a side photo, a video and a
 * weight, bound to a WeighInViewModel. Each photo or video comes from Plugin.Media's CrossMedia,
 * either captured or picked from the device. It lands in the shared mediaFile field and is then
 * copied into the view model by EnableDisableControls. That method also unlocks the next step: the
 * front photo opens the side photo, the side photo opens the video, and the video opens the weight
 * entry. The Remove handlers undo one step by clearing its file and flags. Handle_Clicked submits
 * through the view model and then closes the page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace QuariDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengerWeighIn : ContentPage
    {
        private WeighInViewModel viewModel;
        /// <summary>
        /// Holds the most recent capture or pick. EnableDisableControls reads it, so each handler
        /// must set it before calling that method, and a later capture replaces it.
        /// </summary>
        private MediaFile mediaFile;

        public ChallengerWeighIn()
        {
            InitializeComponent();

            BindingContext = viewModel = new WeighInViewModel();
        }
        public ChallengerWeighIn(Participant participant, int weekNumber)
        {
            InitializeComponent();

            BindingContext = viewModel = new WeighInViewModel();
            viewModel.Participant = participant;
            viewModel.WeekNo = weekNumber;
        }

        async void Handle_Clicked(object sender, System.EventArgs e)
        {

            // Closes the page once the submission task completes.
            await viewModel.ExecuteWeighInSubmission();
            await Navigation.PopAsync();
        }

        async void TakeFrontClicked(object sender, System.EventArgs e)
        {
            await TakePhoto(FrontImage, "Front");
        }

        async void PickFrontClicked(object sender, System.EventArgs e)
        {
            await PickPhoto(FrontImage, "Front");
        }

        void RemoveFrontClicked(object sender, System.EventArgs e)
        {
            // Clearing the Disabled flag lets the user take or pick a front photo again; the side
            // photo and its flags are left as they are.
            viewModel.FrontPhoto = null;
            viewModel.FrontPhotoChosen = false;
            viewModel.FrontPhotoDisabled = false;
            FrontImage.Source = "";
        }

        async void TakeSideClicked(object sender, System.EventArgs e)
        {
            await TakePhoto(SideImage, "Side");

        }

        async void PickSideClicked(object sender, System.EventArgs e)
        {
            await PickPhoto(SideImage, "Side");
        }

        void RemoveSideClicked(object sender, System.EventArgs e)
        {
            viewModel.SidePhoto = null;
            viewModel.SidePhotoChosen = false;
            viewModel.SidePhotoDisabled = false;
            SideImage.Source = "";
        }

        async void RecordVideoClicked(object sender, System.EventArgs e)
        {
            await TakeVideo("Video");
        }

        async void PickVideoClicked(object sender, System.EventArgs e)
        {
            await PickVideo("Video");
        }

        void RemoveVideoClicked(object sender, System.EventArgs e)
        {
            viewModel.Video = null;
            viewModel.VideoChosen = false;
            viewModel.VideoDisabled = false;

            VideoPath.Text = "";
        }

        void ChangeWeightClicked(object sender, System.EventArgs e)
        {
            // Re-enables the weight entry without checking whether a video was chosen.
            viewModel.WeighInDisabled = false;
            VideoPath.Text = "";
        }

        async Task TakePhoto(Image image, string type)
        {
            // Both checks must pass; otherwise an alert shows and nothing is captured.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                return;
            }

            // Saved to the device album under the fixed name test.jpg in a Sample folder, at
            // medium size and compression quality 92.
            mediaFile = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 92,
                Directory = "Sample",
                SaveToAlbum = true,
                Name = "test.jpg"
            });

            // A null result, with no photo returned, leaves the view model and the image
            // unchanged.
            if (mediaFile == null)
                return;

            EnableDisableControls(type);
            image.Source = ImageSource.FromFile(mediaFile.Path);
        }

        async Task PickPhoto(Image image, string type)
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }

            // Picked photos are scaled to medium size as well.
            mediaFile = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium,                
            });

            if (mediaFile == null)
                return;

            EnableDisableControls(type);            
            image.Source = ImageSource.FromFile(mediaFile.Path);
        }

        /// <summary>
        /// Any exception from the camera plugin shows the error alert and leaves the page unchanged.
        /// </summary>
        async Task TakeVideo(string type)
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                {
                    await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                    return;
                }

                mediaFile = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    Name = "video.mp4",
                    SaveToAlbum = true
                });

                if (mediaFile == null)
                    return;

                // The video is shown only as its file path text, not as a preview.
                VideoPath.Text = mediaFile.Path;

                EnableDisableControls(type);
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert { Title = "Error", Message = "Unable to load items.", Cancel = "OK" }, "message");
            }
        }

        async Task PickVideo(string type)
        {
            if (!CrossMedia.Current.IsPickVideoSupported)
            {
                await DisplayAlert("Videos Not Supported", ":( Permission not granted to videos.", "OK");
                return;
            }
            mediaFile = await CrossMedia.Current.PickVideoAsync();

            if (mediaFile == null)
                return;
 
            VideoPath.Text = mediaFile.Path;
            EnableDisableControls(type);
        }
        
        /// <summary>
        /// Copies mediaFile into the slot named by type, marks it chosen and disabled, and enables
        /// the next step only if that step is still empty. E.g. with a side photo already chosen,
        /// choosing the front again leaves the side flags as they are. Any type other than "Front",
        /// "Side" or "Video" changes nothing.
        /// </summary>
        public void EnableDisableControls(string type)
        {
            if(type == "Front")
            {
                viewModel.FrontPhotoChosen = true;
                viewModel.FrontPhoto = mediaFile;
                viewModel.FrontPhotoDisabled = true;
                if(viewModel.SidePhoto == null)
                {
                    viewModel.SidePhotoDisabled = false;
                }
            }
            else if (type == "Side")
            {
                viewModel.SidePhotoChosen = true;
                viewModel.SidePhotoDisabled = true;
                viewModel.SidePhoto = mediaFile;
                if(viewModel.Video == null)
                {
                    viewModel.VideoDisabled = false;
                }
            }
            else if (type == "Video")
            {
                viewModel.VideoDisabled = true;
                viewModel.VideoChosen = true;
                viewModel.Video = mediaFile;
                // The weight entry opens only while no weight has been typed; whitespace counts as
                // none.
                if(string.IsNullOrWhiteSpace(viewModel.Weight))
                {
                    viewModel.WeighInDisabled = false;
                }
            }
        }
    }
}
