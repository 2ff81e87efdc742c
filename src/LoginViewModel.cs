/*
 * Signs the user in with Credentials, prefilled from the saved Settings, through IDataStore while
 * a loading popup is shown, and returns whether login succeeded. For the Challenger role it also
 * loads that user's Participant into Challenger. Any exception returns false and raises the shared
 * error alert.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    public class LoginViewModel : BaseViewModel
    {
        public LoginCredentials Credentials { get; set; }

        public LoginViewModel()
        {
            Credentials = new LoginCredentials { Username = Settings.Username, Password = Settings.Password };
        }
        public Participant Challenger;
        public IDataStore DataStore => DependencyService.Get<IDataStore>();
        
        public async Task<bool> ExecuteLogin()
        {
            var loadingPage = new LoadingPopupPage();

            try
            {
                await PopupNavigation.PushAsync(loadingPage, true);              

                if (await DataStore.Login(Credentials))
                {
                    if(App.AuthToken.Role == UserRole.Challenger.ToString())
                    {
                        // ParticipantId is a string: null converts to 0, and non-numeric text
                        // throws, so the method returns false with the alert even though Login
                        // returned true.
                        Challenger = await DataStore.GetParticipant(Convert.ToInt32(App.AuthToken.ParticipantId), true);                                            
                    }                    
                    return true;
                }

                return false;
                
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
                return false;
            }
            finally
            {
                // Runs after every return, so the loading popup is removed on success, failure and
                // exception alike.
                await PopupNavigation.RemovePageAsync(loadingPage, true);
            }

        }
    }
    
}
