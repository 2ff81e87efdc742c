/*
 * View model for a challenger sign-up form. It starts loading the location list when constructed,
 * loads the challenges of the chosen location on request, and submits RegistrationForm through the
 * IDataStore service. Each remote call that fails sends the same "message" alert through
 * MessagingCenter instead of throwing. ExecuteRegisterUser turns the day, month and year fields
 * into one BirthDate before sending, and leaves RegistrationForm.Errors null only after a
 * successful registration, so a null Errors marks success.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    public class ChallengerRegisterViewModel : BaseViewModel
    {
        public ChallengerRegistration RegistrationForm { get; set; }
        public Command RegisterUser;

        public ChallengerRegisterViewModel ()
        {
            RegistrationForm = new ChallengerRegistration();
            Challenges = new ObservableRangeCollection<DropDown>();
            // The async lambda means Execute returns before registration finishes; failures are
            // handled inside ExecuteRegisterUser.
            RegisterUser = new Command(async () => await ExecuteRegisterUser());

            Locations = new ObservableRangeCollection<Location>();
            // Not awaited; locations fill in later and a failure shows the error alert.
            LoadLocations();
        }


        public IDataStore DataStore => DependencyService.Get<IDataStore>();
        public ObservableRangeCollection<DropDown> Challenges { get; set; }
        public ObservableRangeCollection<Location> Locations { get; set; }
        public Location SelectedLocation { get; set; }
        public int LocationId { get; set; }

        public async Task LoadLocations()
        {
            try
            {
                // Cleared before the fetch, so the list stays empty if the request fails.
                Locations.Clear();
                var locations = await DataStore.GetLocationsAsync();
                Locations.ReplaceRange(locations);
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
        }

        public async Task LoadChallenges()
        {
            var loadingPage = new LoadingPopupPage();

            try
            {
                await PopupNavigation.PushAsync(loadingPage, true);
                Challenges.Clear();
                // Reads RegistrationForm.LocationId, so the location must be set on the form
                // before this is called.
                var pickerChallenges = await DataStore.GetChallengesByLocation(RegistrationForm.LocationId);
                Challenges.ReplaceRange(pickerChallenges);
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
            finally
            {
                await PopupNavigation.RemovePageAsync(loadingPage, true);
                IsBusy = false;
            }
        }

        public async Task ExecuteRegisterUser()
        {
            var loadingPage = new LoadingPopupPage();

            try
            {
                // Empty or unparsable day or year text leaves 0, so BirthDate becomes null; e.g.
                // day "15", BirthMonth 2 and year "1990" give 15 March 1990.
                int day, year;
                int.TryParse(RegistrationForm.BirthDay, out day);
                int.TryParse(RegistrationForm.BirthYear, out year);

                if (day > 0 && year > 0)
                {
                    // BirthMonth is zero-based, so 0 means January. An impossible date such as 31
                    // February throws before the loading popup is pushed and reaches the catch below.
                    RegistrationForm.BirthDate = new DateTime(year, RegistrationForm.BirthMonth + 1, day);
                }
                else
                {
                    RegistrationForm.BirthDate = null;
                }

                await PopupNavigation.PushAsync(loadingPage, true);
                // A non-null result holds field errors from the data store; they are stored on the
                // form, and the early return skips PopAllAsync.
                var registrationErrors = await DataStore.RegisterUser(RegistrationForm);

                if(registrationErrors!= null)
                {
                    RegistrationForm.Errors = registrationErrors;
                    return;
                }

                // Clears errors from an earlier failed attempt, so null now marks this attempt as
                // a success.
                RegistrationForm.Errors = null;
                // Closes every popup page on the Rg popup stack, the loading page included.
                await PopupNavigation.PopAllAsync(true);
            }
            catch (Exception)
            {
                // Errors is set so that the form does not report the failed attempt as registered.
                RegistrationForm.Errors = new ChallengerRegistrationErrors();
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
            finally
            {
                await loadingPage.RemoveIfOpenAsync();
            }
        }
    }
}
