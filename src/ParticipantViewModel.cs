/*
 * Backs a participant's profile screen. It loads the profile picture from local storage or
 * Dropbox, loads attendance grouped by week, refreshes the participant, and records a check-in
 * with a Facebook post. The load and check-in methods share IsBusy, so a call made while another
 * runs returns at once without doing anything.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace QuariDex
{
	public class ParticipantViewModel : BaseViewModel
	{
		Participant _participant = null;

		public Participant Participant
		{
			get
			{
				return _participant;
			}
			set
			{
				SetProperty(ref _participant, value);
			}
		}

		public bool UserIsChallenger { get; set; }
		public Command LoadAttendance { get; set; }
		public Command LoadGymSchedules { get; set; }
		public CachedImage ProfilePicture { get; set; }

		public IDataStore DataStore => DependencyService.Get<IDataStore>();

		public IFileStorage FileStorage => DependencyService.Get<IFileStorage>();


		public ObservableRangeCollection<Grouping<int, ParticipantAttendance>> ParticipantAttendanceGrouped { get; set; }

		public ParticipantViewModel(Participant participant, CachedImage _profilePicture)
		{
			Title = "6 Week Challenge";
			Participant = participant;
			ProfilePicture = _profilePicture;
			// The placeholder stays until GetImageLink or the ProfilePictureDownloaded message
			// sets the real picture.
			ProfilePicture.Source = "Loading.png";
			// GetImageLink is async void, so the constructor continues without waiting and any
			// failure stays inside its own catch.
			GetImageLink();

			UserIsChallenger = App.AuthToken.Role == "Challenger";
			ParticipantAttendanceGrouped = new ObservableRangeCollection<Grouping<int, ParticipantAttendance>>();

			LoadAttendance = new Command(async () => await ExecuteLoadAttendance());

			LoadGymSchedules = new Command(async () => await ExecuteLoadGymSchedules());
		
			// Runs when any IFileStorage sender publishes ProfilePictureDownloaded; it reads this
			// participant's cached file, the same name GetImageLink saves under.
			MessagingCenter.Subscribe<IFileStorage>(this, "ProfilePictureDownloaded", (sender) =>
			{
				var filename = $"profile_{this.Participant.UserId}.jpg";

				// FromStream takes a factory, so the bytes are read from storage when the image
				// loads, not at this line.
				ProfilePicture.Source = ImageSource.FromStream(() =>
					   new System.IO.MemoryStream(FileStorage.GetImage(filename)));
			});
		}

		public async void GetImageLink()
		{
			try
			{
				var filename = $"profile_{this.Participant.UserId}.jpg";

				// A cached copy skips the Dropbox request entirely.
				if (FileStorage.FileExists(filename))
				{
					ProfilePicture.Source = ImageSource.FromStream(() =>
					   new System.IO.MemoryStream(FileStorage.GetImage(filename)));
					return;
				}

				string ImageLink;
				using var client = new Dropbox.Api.DropboxClient(App.DropboxToken);
				// The temporary link gives SaveImageFromUrl a URL to download the picture from
				// into local storage under the same filename.
				var temporaryLink = await client.Files.GetTemporaryLinkAsync($"/Users/profile_{this.Participant.UserId}.jpg");

				ImageLink = temporaryLink.Link;
			
				await DependencyService.Get<IFileStorage>().SaveImageFromUrl(ImageLink, filename);
				// The loading image stays until the ProfilePictureDownloaded subscription swaps in
				// the saved file.
				ProfilePicture.Source = "Loading.png";

			}

			catch (Exception)
			{
				// A missing or unreadable picture in Dropbox, or a failed download, falls back to the
				// placeholder image.
				ProfilePicture.Source = "profileplaceholder.jpg";
				return;
			}
		}

		public async Task Checkin(string accessToken, string locationId)
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{

				// The check-in is recorded before the Facebook post, so a failed post still leaves
				// the check-in stored and shows the error alert.
				await DataStore.CheckIn(Participant.ParticipantsId);
				await DataStore.PostToFacebook(accessToken, locationId);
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

		/// <summary>
		/// Fetches and groups the same attendance data as ExecuteLoadAttendance, filling the same
		/// collection.
		/// </summary>
		public async Task ExecuteLoadGymSchedules()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				var items = await DataStore.GetParticipantAttendance(Participant.ParticipantsId, true);

				ParticipantAttendanceGrouped.Clear();
				// Sorting first fixes the group order: attendance for weeks 2, 1, 2 gives group 1
				// with one item, then group 2 with two.
				var grouped = from pid in items
							  orderby pid.WeekNumber
							  group pid by pid.WeekNumber into pidGroup
							  select new Grouping<int, ParticipantAttendance>(pidGroup.Key, pidGroup);

				ParticipantAttendanceGrouped.ReplaceRange(grouped);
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

		public async Task ExecuteLoadAttendance()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				var items = await DataStore.GetParticipantAttendance(Participant.ParticipantsId, true);

				ParticipantAttendanceGrouped.Clear();
				var grouped = from pid in items
							  orderby pid.WeekNumber
							  group pid by pid.WeekNumber into pidGroup
							  select new Grouping<int, ParticipantAttendance>(pidGroup.Key, pidGroup);

				ParticipantAttendanceGrouped.ReplaceRange(grouped);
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

		public async Task ExecuteGetParticipant()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				// Replaces the whole Participant with a freshly fetched one, keyed by the current
				// ParticipantsId.
				Participant = await DataStore.GetParticipant(Participant.ParticipantsId, true);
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
