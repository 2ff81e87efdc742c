using System;

using Xamarin.Forms;

using Rg.Plugins.Popup.Extensions;

namespace QuariDex
{
    public partial class TrainerRegistrations : ContentPage
    {
        RegistrationsViewModel viewModel;

        public TrainerRegistrations(RegistrationsViewModel vm)
        {
            InitializeComponent();
            BindingContext = viewModel = vm;
        }

        async void AddClicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new RegisterEmail(viewModel.Challenges, viewModel.Location));
        }

        /// <summary>
        /// Subscribed while this page is shown (popups lie over it), as TrainerParticipants does,
        /// so each registration is saved once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.RegisterEmailSubscribe();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<RegisterEmail, Registration>(viewModel, "RegisterEmail");
        }
    }
}
