/*
 * Sends the reset request for ForgotPasswordModel through IDataStore while a loading popup is
 * shown. A false result closes nothing and leaves the form open for another try.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuariDex
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        public IDataStore DataStore => DependencyService.Get<IDataStore>();
        public ForgotPasswordModel ForgotPasswordModel { get; set; }

        public ForgotPasswordViewModel()
        {
            ForgotPasswordModel = new ForgotPasswordModel();
        }

        public async Task ForgotPassword()
        {
            var loadingPage = new LoadingPopupPage();
            // Pushed outside the try, so if this push throws, the exception reaches the caller and
            // the finally block does not run.
            await PopupNavigation.PushAsync(loadingPage, true);

            try
            {
                if (await DataStore.ForgotPasswordAsync(ForgotPasswordModel))
                {
                    // On success all popups close, including this page and the loading page.
                    await PopupNavigation.PopAllAsync(true);
                }
            }
            catch (Exception)
            {
                // Errors is set so that the page does not report the failed request as sent.
                ForgotPasswordModel.Errors = new ForgotPasswordErrors();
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
