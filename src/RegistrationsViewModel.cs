/*
 * Lists the registrations for a location page and adds new ones. Loading reads through
 * PageOptions, which receives this model's reload command. Adding starts only after
 * RegisterEmailSubscribe is called; then each RegisterEmail message shows a loading popup, saves
 * the registration and puts it at the top of the list.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace QuariDex
{
	public class RegistrationsViewModel : BaseViewModel
	{
		public ObservableRangeCollection<RegistrationItem> Registrations { get; set; }

		public IDataStore DataStore => DependencyService.Get<IDataStore>();

		public Command LoadItemsCommand { get; set; }

		public ObservableRangeCollection<DropDown> Challenges { get; set; }

		public PageOptions PageOptions { get; set; }

		public Location Location { get; set; }

		public RegistrationsViewModel(PageOptions pageOptions, Location location)
		{
			Registrations = new ObservableRangeCollection<RegistrationItem>();
			Challenges = new ObservableRangeCollection<DropDown>();

			LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

			PageOptions = pageOptions;
			Location = location;
			// Gives whoever holds PageOptions a way to trigger a reload.
			PageOptions.LoadItemsCommand = LoadItemsCommand;
		}

		public void RegisterEmailSubscribe()
		{
			MessagingCenter.Subscribe<RegisterEmail, Registration>(this, "RegisterEmail",
				async (obj, registration) =>
			{
				var loadingPage = new LoadingPopupPage();
				// The loading popup goes on top of the form before the save starts.
				await PopupNavigation.PushAsync(loadingPage);
				try
				{
					//insert this item to the database
					var newItem = await DataStore.AddRegistrationAsync(registration);

					//add this item to the obeservable collection
					if (newItem != null)
					{
						Registrations.Insert(0, new RegistrationItem { Email = newItem.Email, RegistrationCode = newItem.RegistrationCode});
						// Closes every popup, the form included; a null result skips this, so the
						// form stays open.
						await PopupNavigation.PopAllAsync();
					}

				}
				catch (Exception ex)
				{
					MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert { Title = "Error", Message = "Unable to load items.", Cancel = "OK" }, "message");
				}
				finally
				{
					// Removes the loading popup when it is still open; after a success PopAllAsync
					// has already closed it.
					await loadingPage.RemoveIfOpenAsync();
				}
			});
		}

		async Task ExecuteLoadItemsCommand()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				// Clearing before the fetch empties the list while it loads, and the list stays
				// empty if the fetch fails.
				Registrations.Clear();
				var items = await DataStore.GetRegistrationsAsync(PageOptions, true);

				Registrations.ReplaceRange(items);
			}
			catch (Exception ex)
			{
				MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert { Title = "Error", Message = "Unable to load items.", Cancel = "OK" }, "message");
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
