using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
	public class ChangePasswordViewModel
	{

		public ChangePasswordModel ChangePass { get; set; }
		public IDataStore DataStore => DependencyService.Get<IDataStore>();

		public ChangePasswordViewModel()
		{

			ChangePass = new ChangePasswordModel();

		}



		public async Task ChangePassword()
		{
			var loadingPage = new LoadingPopupPage();
			// The loading popup is pushed before the request and removed in finally when it is still
			// open.
			await PopupNavigation.PushAsync(loadingPage);

			try
			{
				var isDone = await DataStore.ChangePasswordAsync(ChangePass);
				if (isDone)
				{
					// After a successful change, every popup is popped, this page and the loading page
					// included.
					await PopupNavigation.PopAllAsync();
				}

			}
			catch (Exception er)
			{
				// Errors is set so that the page does not report the failed change as done.
				ChangePass.Errors = new ChangePasswordErrors();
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
