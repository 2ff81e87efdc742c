/*
 * Profile editing page bound to an EditUserViewModel. Its buttons push popups for changing the
 * picture or password, and the picker writes the chosen location id into the user.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    public partial class UserEditProfile : ContentPage
    {
        EditUserViewModel vm;

        /// <summary>
        /// Leaves vm unset; the handlers below dereference vm, so they depend on the constructor
        /// that takes an EditUser.
        /// </summary>
        public UserEditProfile()
        {
            InitializeComponent();
        }

        async void ChangeImageClicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new ChangeProfilePicture(vm.LinkPath, vm.User.UserId, ProfilePicture), true);

        }

        async void ChangePasswordClicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new ChangePassword(vm.User.UserId), true);
        }

        public UserEditProfile(EditUser User)
        {
            InitializeComponent();
            vm = new EditUserViewModel(User, ProfilePicture);

            BindingContext = vm;
        }

        async void SaveUserClicked(object sender, EventArgs e)
        {
            await vm.SaveUser();
        }

        void Handle_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // -1 is the picker's value when nothing is selected, so the user's preferred location
            // is left unchanged.
            if (selectedIndex != -1)
            {
                Location location = (Location)picker.ItemsSource[selectedIndex];
                vm.User.PreferredLocation = location.LocationId;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Locations are loaded only for users who are not challengers, each time the page
            // appears.
            if (!vm.User.IsChallenger)
            {
                await vm.LoadLocations();
            }
        }
    }
}
