/*
 * Shows the challenges a participant can be rolled over to, loading them each time the popup
 * appears. OK sends the chosen one on "RolloverParticipant", and Cancel pops the top popup.
 */
using System;

using Xamarin.Forms;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    public partial class DropDownPopup : PopupPage
    {
        DropdownViewModel viewModel;

        public DropDownPopup(Participant participant)
        {
            InitializeComponent();
            BindingContext = viewModel = new DropdownViewModel(participant);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // If a load is still running, LoadItems returns at once and does not wait for it.
            await viewModel.LoadItems();
        }

        /// <summary>
        /// ParticipantsViewModel does the roll over on this message and closes the popups.
        /// </summary>
        void OkClicked(object sender, EventArgs e)
        {
            // With nothing chosen, OK does nothing and the popup stays open.
            if (viewModel.SelectedItem != null)
                MessagingCenter.Send(this, "RolloverParticipant", viewModel);
        }

        async void OnCancel(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }
    }
}
