/*
 * List page of participants bound to a ParticipantsViewModel that TrainerNavigation shares with
 * its menu. Tapping a participant opens ChallengerMain, and the view model's message handlers are
 * active only while this page is showing.
 */
using System;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;

namespace QuariDex
{
    public partial class TrainerParticipants : ContentPage
    {
        ParticipantsViewModel viewModel;
        ToolbarItem AddParticipants;

        public TrainerParticipants(){
            
            InitializeComponent();
        }

        public TrainerParticipants(ParticipantsViewModel vm)
        {
            InitializeComponent();

            // Only these three roles get the Add button, which opens the registration form popup.
            if (App.AuthToken.Role == "Director" || App.AuthToken.Role == "Admin" || App.AuthToken.Role == "Business")
            {
                AddParticipants = new ToolbarItem();
                AddParticipants.Clicked += OnRegister;
                AddParticipants.Text = "Add";
                ToolbarItems.Add(AddParticipants);
            }

            BindingContext = viewModel = vm;
        }

        private async void OnRegister(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new RegistrationForm(), true);
        }

        async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as Participant;
            await Navigation.PushAsync(new ChallengerMain(item));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            viewModel.SubscribeMessages();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribes first, so participant messages open no popups while the list is hidden.
            // Then it empties the list and sets PageNumber back to 0 so the next load starts from
            // the first page.
            viewModel.UnsubscribeMessages();
            viewModel.PageOptions.PageNumber = 0;
            viewModel.Participants.Clear();
        }
    }
}
