using System;

using Xamarin.Forms;

using Rg.Plugins.Popup.Extensions;

namespace QuariDex
{
    public partial class TrainerRegistrations : ContentPage
    {
        RegistrationsViewModel viewModel;

        /// <summary>
        /// Built once by TrainerNavigation, so the "RegisterEmail" message is subscribed once.
        /// </summary>
        public TrainerRegistrations(RegistrationsViewModel vm)
        {
            InitializeComponent();
            BindingContext = viewModel = vm;
            viewModel.RegisterEmailSubscribe();
        }

        async void AddClicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new RegisterEmail(viewModel.Challenges, viewModel.Location));
        }
    }
}
