/*
 * Backs the user edit screen. The constructor splits the birth date into picker fields, picks a
 * gender index and starts loading the profile picture, either from local storage or by downloading
 * it through a Dropbox temporary link and then waiting for ProfilePictureDownloaded. LoadLocations
 * fills the full list and the subset whose ids are in the user's Locations, then selects the
 * preferred one. SaveUser rebuilds BirthDate, updates the user and broadcasts a reload for the
 * director or challenger view. Both share IsBusy, so a call made while another runs returns at
 * once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Dropbox.Api;
using System.IO;

namespace QuariDex
{
	public class EditUserViewModel : BaseViewModel
	{
		private int _locaDefIndx;
		private int _genDefIndx;

		public Location SelectedLocation { get; set; }

		public EditUser User { get; set; }

		public ObservableRangeCollection<Location> Locations { get; set; }

		public ObservableRangeCollection<Location> DirectorLocations { get; set; }

		CachedImage ProfilePicture { get; set; }

		public IDataStore DataStore => DependencyService.Get<IDataStore>();

		public IFileStorage FileStorage => DependencyService.Get<IFileStorage>();

		public int LocationsDefaultIndex
		{
			get { return _locaDefIndx; }
			set { SetProperty(ref _locaDefIndx, value); }
		}

		public int GenderDefaultIndex
		{
			get { return _genDefIndx; }
			set { SetProperty(ref _genDefIndx, value); }
		}

		public string LinkPath { get; set; }

		public string Filename { get; set; }

		public EditUserViewModel(EditUser _User, CachedImage _ProfilePicture)
		{
			Title = "6 Week Challenge";

			Locations = new ObservableRangeCollection<Location>();
			DirectorLocations = new ObservableRangeCollection<Location>();

			// With -1 the picker shows no selection until LoadLocations finds the preferred
			// location.
			LocationsDefaultIndex = -1;

			ProfilePicture = _ProfilePicture;
			ProfilePicture.Source = "Loading.png";

			User = _User;
			if (User.BirthDate.HasValue)
			{
				User.BirthDay = User.BirthDate.Value.Day.ToString();
				// DateTime months run from 1 to 12 and the picker index from 0 to 11, so March (3)
				// gives 2.
				User.BirthMonth = User.BirthDate.Value.Month-1;
				User.BirthYear = User.BirthDate.Value.Year.ToString();
			}

			// Any gender other than exactly "Male", null included, selects index 1.
			if (User.Gender == "Male"){
				GenderDefaultIndex = 0;
			} else {
				GenderDefaultIndex = 1;
			}

			// Both names come from UserId: user "42" gives profile_42.jpg locally and
			// /Users/profile_42.jpg in Dropbox.
			Filename = string.Format("profile_{0}.jpg", User.UserId);
			LinkPath = string.Format("/Users/profile_{0}.jpg", User.UserId);
			// When an IFileStorage reports the download, the saved file is read again through a
			// new stream factory.
			MessagingCenter.Subscribe<IFileStorage>(this, "ProfilePictureDownloaded", (sender) =>
			{
				ProfilePicture.Source = ImageSource.FromStream(() =>
				{
					return new MemoryStream(FileStorage.GetImage(Filename));
				});
				
			});
			GetImageLink();


		}

		/// <summary>
		/// async void, so the constructor cannot await it; any failure shows the placeholder image.
		/// </summary>
		public async void GetImageLink()
		{
			try
			{
				if (FileStorage.FileExists(Filename))
				{
					ProfilePicture.Source = ImageSource.FromStream(() =>
					{
						return new MemoryStream(FileStorage.GetImage(Filename));
					});
				}
				else 
				{

					using var dropBoxClient = new DropboxClient(App.DropboxToken);
					var temporaryLink = await dropBoxClient.Files.GetTemporaryLinkAsync(LinkPath);
					var url = temporaryLink.Link;
					await DependencyService.Get<IFileStorage>().SaveImageFromUrl(url, Filename);
					// The loading image stays until the ProfilePictureDownloaded handler swaps in
					// the saved file.
					ProfilePicture.Source = "Loading.png";
				}

				
			}
			catch (Exception)
			{
				ProfilePicture.Source = "profileplaceholder.jpg";

			}
		}

		public async Task LoadLocations()
		{

			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				Locations.Clear();
				Locations.ReplaceRange(await DataStore.GetLocationsAsync());

				foreach (var location in Locations)
				{

					// A location is added to DirectorLocations when its id is in the user's
					// Locations, and keeps its order from the full list.
					if (User.Locations.Any(x => x == location.LocationId))
					{

						DirectorLocations.Add(location);
					}

				}

				// When the preferred location is not among them, FindIndex gives -1 and
				// SingleOrDefault gives null.
				LocationsDefaultIndex = DirectorLocations.ToList().FindIndex(a => a.LocationId == User.PreferredLocation);
				SelectedLocation = DirectorLocations.SingleOrDefault(a => a.LocationId == User.PreferredLocation);

			}
			catch (Exception ex)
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
				IsBusy = false;


			}

		}

		public async Task SaveUser()
		{

			var loadingPage = new LoadingPopupPage();

			if (IsBusy)
				return;

			IsBusy = true;
			try
			{
				int day = 0, year = 0;

				// TryParse leaves 0 when parsing fails, so an empty or non-numeric day or year
				// clears BirthDate. For example, day "15", year "1990" and BirthMonth 4 give 15
				// May 1990.
				Int32.TryParse(User.BirthDay, out day);
				Int32.TryParse(User.BirthYear, out year);

				if (day > 0 && year > 0)
				{
					// BirthMonth 0 becomes month 1; an impossible date such as day 31 in month 2
					// throws before the loading popup is pushed, and the catch shows the error alert.
					User.BirthDate = new DateTime(year, User.BirthMonth + 1, day);
				}
				else
				{
					User.BirthDate = null;
				}

				await PopupNavigation.PushAsync(loadingPage);
				if (await DataStore.UpdateUser(User))
				{

					// Users who are not challengers trigger the director reload.
					if (!User.IsChallenger)
					{
						MessagingCenter.Send(this, "ReloadDirector");
					} else {
						MessagingCenter.Send(this, "ReloadChallenger");
					}

				}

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
				// The popup is removed only if it is still open, which covers an exception thrown
				// before it was pushed.
				await loadingPage.RemoveIfOpenAsync();
				IsBusy = false;
			}

		}


	}
}
