/*
 * Runs a popup registration form bound to a ChallengerRegisterViewModel. Choosing a location
 * stores its id and then loads that location's challenges. Choosing a challenge stores the
 * selected drop-down value as the challenge id. On register, the gender is copied from a picker,
 * the view model submits the form, and a success alert is shown only when the form's Errors is
 * null. Cancel pops the popup, the hardware back button is swallowed, and background taps don't
 * dismiss it.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace QuariDex
{
    public partial class RegistrationForm : PopupPage
    {
        /// <summary>
        /// Same instance as BindingContext, so handler writes reach the bound form.
        /// </summary>
        ChallengerRegisterViewModel viewModel;
        public RegistrationForm()
        {
            InitializeComponent();

            BindingContext = viewModel = new ChallengerRegisterViewModel();
        }

        async void LocationSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected, so the lookup is skipped.
            if (selectedIndex != -1)
            {
                var selectedItem = (Location)picker.ItemsSource[selectedIndex];
                viewModel.RegistrationForm.LocationId = selectedItem.LocationId; 
                // LocationId is set first, so LoadChallenges can use the new location.
                await viewModel.LoadChallenges();
            }
        }

        async void ChallengeSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex != -1)
            {
                var selectedItem = (DropDown)picker.ItemsSource[selectedIndex];
                viewModel.RegistrationForm.ChallengeId = selectedItem.Value;

            }
        }


        async void OnRegister(object sender, EventArgs e)
        {
            // Gender is only overwritten when an item is selected; otherwise it keeps its prior
            // value.
            if (picker.SelectedIndex > -1)
            {
                viewModel.RegistrationForm.Gender = (string)picker.ItemsSource[picker.SelectedIndex];
            }

            await viewModel.ExecuteRegisterUser();

            // A null Errors means success; on failure no alert is raised here.
            if (viewModel.RegistrationForm.Errors == null)
            {
                await DisplayAlert("Registered", "You can now login.", "Ok");
            }
        }

        async void OnCancel(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Override will disable the hardware back press of the popup page
            // Popup pages are not added to the navigation stack and are not meant to work like other pages.

            return true;
        }
        /// <summary>
        /// Returning false keeps the popup open when the background is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Invoked when the background is clicked.

            return false;
        }
    }
}
