/*
 * Login page that runs the view model's login, saves the credentials on success, then replaces the
 * app's root page according to the returned role.
 */
using System;

using Xamarin.Forms;
using Newtonsoft.Json;

namespace QuariDex
{
    public partial class Login : ContentPage
    {

        LoginViewModel viewModel;

        public Login()
        {
            // The binding context is assigned before InitializeComponent so the XAML bindings
            // attach to an existing view model.
            BindingContext = viewModel = new LoginViewModel();
            InitializeComponent();
        }

        async void OnLogin(object sender, EventArgs e)
        {
            if (await viewModel.ExecuteLogin())
            {
                // Credentials are stored only after ExecuteLogin succeeds.
                Settings.Username = viewModel.Credentials.Username;
                Settings.Password = viewModel.Credentials.Password;

                // A role matching neither check leaves this login page as the root page.
                if (App.AuthToken.Role == "Challenger")
                {
                    Application.Current.MainPage = new NavigationPage(new ChallengerMain(viewModel.Challenger));

                }
                // Director, Admin and Business share one navigation root.
                if (App.AuthToken.Role == "Director" || App.AuthToken.Role == "Admin" || App.AuthToken.Role == "Business")
                {
                    Application.Current.MainPage = new TrainerNavigation();
                }

            }
            else
            {
                // Every failed login shows the same message.
                await DisplayAlert("Error", "Invalid Username or Password", "Ok");
            }
            
        }

        async void ForgotPasswordClicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new ForgotPassword(), true);            
        }
    }
}
