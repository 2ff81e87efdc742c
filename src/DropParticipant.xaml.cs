/*
 * Asks for a comment and drops the participant through the data store, with a loading popup shown
 * over this one while the call runs.
 */
using System;

using Xamarin.Forms;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    public partial class DropParticipant : PopupPage
    {
        Participant Participant;
        IDataStore DataStore => DependencyService.Get<IDataStore>();

        public DropParticipant(Participant participant)
        {
            InitializeComponent();
            Participant = participant;
        }

        async void OnCancel(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        async void SubmitClicked(object sender, EventArgs e)
        {
            // The loading popup is pushed first, so on failure the PopAsync below removes only
            // that popup.
            await PopupNavigation.PushAsync(new LoadingPopupPage());
            var isSuccessful = await DataStore.DropParticpant(Participant.ParticipantsId, Comment.Text);
            // As in DeleteParticipant: success closes every popup, failure pops only the loading
            // popup and leaves this one open.
            if (isSuccessful)
            {
                // The local participant is marked dropped only after the store reports success.
                Participant.IsDropped = true;
                await PopupNavigation.PopAllAsync();
                return;
            }

            await PopupNavigation.PopAsync();
        }
    }
}
