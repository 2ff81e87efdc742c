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
			// The loading popup is pushed before the request and removed in finally, whether the
			// request fails or succeeds.
			await PopupNavigation.PushAsync(loadingPage);

			try
			{
				var isDone = await DataStore.ChangePasswordAsync(ChangePass);
				if (isDone)
				{
					// After a successful change, every popup is popped, this page included, before
					// finally removes the loading page.
					await PopupNavigation.PopAllAsync();
				}

			}
			catch (Exception er)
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
				await PopupNavigation.RemovePageAsync(loadingPage);
			}

		}
	}
}
