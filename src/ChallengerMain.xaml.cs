/*
 * Shows one participant's page and sends each button to a sub-page or popup: bundled PDF
 * documents, attendance, gym schedules for the participant's location, challenge videos, stats, a
 * location check-in popup, a profile picture popup and the profile editor. The state lives in vm,
 * a ParticipantViewModel that only the Participant constructor sets and that every handler reads.
 * TrainerParticipants opens this page for a tapped participant. OnAppearing refreshes the
 * participant each time the page shows again, for example after returning from the editor.
 */
using System;

using FFImageLoading.Forms;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;
using Com.OneSignal;

namespace QuariDex
{
    public partial class ChallengerMain : ContentPage
    {
        /// <summary>
        /// Also serves as the BindingContext; handlers take the participant's ids from
        /// vm.Participant.
        /// </summary>
        ParticipantViewModel vm;

        public ChallengerMain()
        {
            InitializeComponent();
        }

        async void ChangeImageClicked(object sender, EventArgs e)
        {
            // The picture path is built from the user id, so UserId "42" gives
            // "/Users/profile_42.jpg"; the ProfilePicture view is handed to the popup as well.
            await PopupNavigation.PushAsync(new ChangeProfilePicture(string.Format("/Users/profile_{0}.jpg", vm.Participant.UserId), vm.Participant.UserId, ProfilePicture));
        }

        async void EditUserClicked(object sender, EventArgs e)
        {
            // Unlike the trainer's own profile edit, no locations or preferred location are set,
            // and IsChallenger is set.
            var user = new EditUser();
            user.FirstName = vm.Participant.UserFirstName;
            user.LastName = vm.Participant.UserLastName;
            user.Email = vm.Participant.UserEmail;
            user.BirthDate = vm.Participant.UserBirthDate;
            user.IsChallenger = true;
            user.Gender = vm.Participant.UserGender;
            user.UserId = vm.Participant.UserId;
            await Navigation.PushAsync(new UserEditProfile(user));
        }

        public ChallengerMain(Participant participant)
        {
            InitializeComponent();
            BindingContext = vm = new ParticipantViewModel(participant, ProfilePicture);

            // The LocationName push-notification tag is sent only when the signed-in user is a
            // challenger, not when another role opens this page.
            if (App.AuthToken.Role == "Challenger")
            {
                OneSignal.Current.SendTag("LocationName", participant.LocationName);
            }

            var editMenu = new ToolbarItem();
            editMenu.Clicked += EditUserClicked;
            editMenu.Text = "Edit Profile";
            ToolbarItems.Add(editMenu);
        }

        async void MealPlanClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PDFViewer(new PDF { Uri = "CALVOLORFoodPlan.pdf" }));
        }

        async void AttendanceClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChallengerAttendance(vm));
        }

        async void ReadingsClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PDFViewer(new PDF { Uri = "CALVOLORBible.pdf" }));
        }

        async void SchedulesClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GymSchedules(vm.Participant.LocationId));
        }

        async void CheckinClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new LocationChangePopup(vm));
        }

        async void VideosClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChallengerYoutubeVideos(vm.Participant.ChallengeId));
        }

        async void StatsClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChallengerStats(vm.Participant));
        }

        async void SupplementsClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PDFViewer(new PDF { Uri = "CALVOLORSupplements.pdf" }));
        }

        void SignOutClicked(object sender, EventArgs e)
        {
            // Clears the token and the saved credentials, then replaces MainPage with Login, which
            // drops the whole navigation stack including this page.
            App.AuthToken = null;
            Settings.Password = "";
            Settings.Username = "";
            Xamarin.Forms.Application.Current.MainPage = new Login();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await vm.ExecuteGetParticipant();
        }
    }
}
