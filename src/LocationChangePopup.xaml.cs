using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace QuariDex
{
    public partial class LocationChangePopup : PopupPage
    {
        LocationsViewModel viewModel;
        ParticipantViewModel participantViewModel;

        public LocationChangePopup(ParticipantViewModel participantsVm)
        {
            InitializeComponent();
            participantViewModel = participantsVm;
            BindingContext = viewModel = new LocationsViewModel();
        }

        /// <summary>
        /// The popup is closed before navigating, and the check-in page gets the Facebook id of the
        /// location chosen here; with none chosen the popup stays open.
        /// </summary>
        async void SetLocationClicked(object sender, EventArgs e)
        {
            if (viewModel.SelectedLocation == null)
                return;

            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
            await Navigation.PushAsync(new FacebookCheckin(participantViewModel, viewModel.SelectedLocation.FacebookId));
        }

        async void CancelClicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }
    }
}
