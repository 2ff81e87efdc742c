/*
 * Confirmation popup that deletes one participant through the data store. On success it marks the
 * participant deleted, broadcasts "RemoveParticipant" so ParticipantsViewModel takes it out of its
 * list, and closes every popup. On failure only the loading popup is closed, and this one stays
 * open.
 */
using System;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    public partial class DeleteParticipant : PopupPage
    {
        /// <summary>
        /// Set only by the Participant constructor; SubmitClicked reads its ParticipantsId.
        /// </summary>
        Participant Participant;
        IDataStore DataStore => DependencyService.Get<IDataStore>();

        public DeleteParticipant()
        {
            InitializeComponent();
        }

        public DeleteParticipant(Participant participant)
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
            await PopupNavigation.PushAsync(new LoadingPopupPage());
            var isSuccessful = await DataStore.DeleteParticpant(Participant.ParticipantsId);
            if (isSuccessful)
            {
                Participant.IsDeleted = true;
                MessagingCenter.Send<Participant>(Participant, "RemoveParticipant");
                await PopupNavigation.PopAllAsync();
                return;
            }

            await PopupNavigation.PopAsync();
        }
    }
}
