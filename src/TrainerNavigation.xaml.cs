/*
 * Trainer's master-detail shell. The side menu holds a location picker, filter and sort buttons,
 * and links to the participant and registration lists, and Detail shows one of those lists. Both
 * lists and their view models are built once in the constructor and share vm.PageOptions. Each
 * menu action edits that one object, points its LoadItemsCommand at the list to load, wraps the
 * cached page in a new navigation page as Detail and runs ApplyCommand. OnAppearing loads the
 * director's profile before applying, and sign-out clears the stored credentials and returns to
 * Login.
 */
using System;

using FFImageLoading.Forms;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

namespace QuariDex
{
    public partial class TrainerNavigation : MasterDetailPage
    {
        /// <summary>
        /// Menu view model; its PageOptions, SelectedLocation and Challenges are handed to the list
        /// view models.
        /// </summary>
        NavigationViewModel vm;
        TrainerParticipants participantsPage;
        RegistrationsViewModel registrationsVm;
        TrainerRegistrations registrationsPage;
        ParticipantsViewModel participantsVm;

        public TrainerNavigation()
        {
            InitializeComponent();

            vm = new NavigationViewModel(ProfilePicture);

            if (participantsPage == null)
            {
                // Built before participantsVm, which then gives PageOptions its LoadItemsCommand
                // back; the registrations get the menu's location and challenges.
                registrationsVm = new RegistrationsViewModel(vm.PageOptions, vm.SelectedLocation);
                registrationsVm.Challenges = vm.Challenges;
                registrationsPage = new TrainerRegistrations(registrationsVm);
                participantsVm = new ParticipantsViewModel(vm.PageOptions);
                participantsPage = new TrainerParticipants(participantsVm);
            }
            
            Detail = new QuariDex.CustomControl.ElvoToNavigationPage(participantsPage);
            SetOrderUi();
            // Taken from the signed-in token; EditProfileClicked passes it on as the profile's
            // UserId.
            vm.UserId = App.AuthToken.UserId;
            BindingContext = vm;
        }

        private async void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // SelectedIndex is -1 when the picker has no selection, and nothing is loaded in that
            // case.
            if (selectedIndex != -1)
            {
                var selectedLocation = (Location)picker.ItemsSource[selectedIndex];
                // The chosen location's values are copied into the existing SelectedLocation
                // object rather than replacing it.
                vm.SelectedLocation.LocationId = selectedLocation.LocationId;
                vm.SelectedLocation.LocationName = selectedLocation.LocationName;

                // Lets load and apply the challenges for this location
                await vm.LoadChallenges(selectedLocation.LocationId);
            }
        }

        void EditProfileClicked(object sender, EventArgs e)
        {
            var user = new EditUser();
            user.UserId = vm.UserId;
            user.FirstName = vm.Director.FirstName;
            user.LastName = vm.Director.LastName;
            user.Email = vm.Director.Email;
            user.Locations = vm.Director.LocationIds;
            user.BirthDate = vm.Director.BirthDate;
            user.Gender = vm.Director.Gender;
            user.PreferredLocation = vm.Director.PrefLocationId;
            user.IsDirector = true;
            // The editor replaces the list as Detail until a list action puts a list back.
            Detail = new QuariDex.CustomControl.ElvoToNavigationPage(new UserEditProfile(user));
            IsPresented = false;
        }

        /// <summary>
        /// Shows every participant: clears the name, search and challenge filters and starts from
        /// page 0.
        /// </summary>
        void AllClicked(object sender, EventArgs e)
        {
            vm.PageOptions.All = true;
            vm.PageOptions.FirstName = "";
            vm.PageOptions.LastName = "";
            vm.PageOptions.SearchQuery = "";
            vm.PageOptions.PageNumber = 0;
            vm.PageOptions.ForWeighInOnly = false;
            vm.PageOptions.SelectedChallenge = null;
            vm.PageOptions.SelectedChallengeIndex = -1;
            // Points the shared options back at the participants list, since RegistrationsClicked
            // may have pointed them at the registrations list.
            vm.PageOptions.LoadItemsCommand = participantsVm.LoadItemsCommand;
            // A new navigation page is made each time, so pages pushed on the previous Detail
            // stack are dropped.
            Detail = new QuariDex.CustomControl.ElvoToNavigationPage(participantsPage);
            vm.PageOptions.ApplyCommand.Execute(null);
            IsPresented = false;
        }

        /// <summary>
        /// Keeps the name, search and challenge filters set in the menu and reloads from page 0.
        /// </summary>
        void ApplyClicked(object sender, EventArgs e)
        {
            vm.PageOptions.All = false;
            vm.PageOptions.PageNumber = 0;
            vm.PageOptions.ForWeighInOnly = false;
            vm.PageOptions.LoadItemsCommand = participantsVm.LoadItemsCommand;
            Detail = new QuariDex.CustomControl.ElvoToNavigationPage(participantsPage);
            vm.PageOptions.ApplyCommand.Execute(null);
            IsPresented = false;
        }

        void WeighInClicked(object sender, EventArgs e)
        {
            vm.PageOptions.All = false;
            // Weigh-in mode keeps the other filters as they are.
            vm.PageOptions.ForWeighInOnly = true;
            vm.PageOptions.LoadItemsCommand = participantsVm.LoadItemsCommand;
            Detail = new QuariDex.CustomControl.ElvoToNavigationPage(participantsPage);
            vm.PageOptions.ApplyCommand.Execute(null);
            IsPresented = false;
        }

        void RegistrationsClicked(object sender, EventArgs e)
        {
            // Weigh-in mode has no meaning for registrations.
            vm.PageOptions.PageNumber = 0;
            vm.PageOptions.ForWeighInOnly = false;
            vm.PageOptions.LoadItemsCommand = registrationsVm.LoadItemsCommand;
            Detail = new QuariDex.CustomControl.ElvoToNavigationPage(registrationsPage);
            vm.PageOptions.ApplyCommand.Execute(null);
            IsPresented = false;
        }

        /// <summary>
        /// Only the flag and the button colours change here; no reload is started.
        /// </summary>
        void DescendingClicked(object sender, EventArgs e)
        {
            vm.PageOptions.IsDescending = true;
            SetOrderUi();
        }

        void AscendingClicked(object sender, EventArgs e)
        {
            vm.PageOptions.IsDescending = false;
            SetOrderUi();
        }

        /// <summary>
        /// The active direction gets CampGreen with white text, and the other gets CampWhite with
        /// black text. Each key must exist in the application resources, because the indexer throws
        /// on a missing key.
        /// </summary>
        void SetOrderUi()
        {
            if (vm.PageOptions.IsDescending)
            {
                DescBtn.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CampGreen"];
                AscBtn.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CampWhite"];
                DescBtn.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CampWhite"];
                AscBtn.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CampBlack"];
            }
            else
            {
                AscBtn.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CampGreen"];
                DescBtn.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CampWhite"];
                AscBtn.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CampWhite"];
                DescBtn.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CampBlack"];
            }
        }

        void SignOutClicked(object sender, EventArgs e)
        {
            // Same sign-out steps as ChallengerMain: the token and saved credentials are cleared
            // and Login becomes the main page.
            App.AuthToken = null;
            Settings.Password = "";
            Settings.Username = "";
            Xamarin.Forms.Application.Current.MainPage = new Login();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Awaited before the apply, so the director profile that EditProfileClicked reads is
            // loaded by then; this runs on every appearance.
            await vm.LoadDirector();
            vm.PageOptions.ApplyCommand.Execute(null);
        }
    }
}
