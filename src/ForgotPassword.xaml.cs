using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : PopupPage
    {
        public ForgotPassword()
        {
            InitializeComponent();

            BindingContext = viewModel = new ForgotPasswordViewModel();
        }
        ForgotPasswordViewModel viewModel;
        async void OnCancel(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Success is shown only when no errors came back; an exception sets Errors too, so the
        /// message does not show then.
        /// </summary>
        async void SubmitClicked(object sender, EventArgs e)
        {
            await viewModel.ForgotPassword();
            if(viewModel.ForgotPasswordModel.Errors == null)
            {
                await DisplayAlert("Reset Password", "Your password has been sent your email.", "OK");
            }            
        }
    }
}
