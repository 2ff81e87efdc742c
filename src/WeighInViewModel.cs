/*
 * Collects a participant's weekly weigh-in (front and side photos, a video and a weight) and
 * uploads the media to Dropbox. Bound flags enable each step, and WeekNo decides whether media is
 * needed at all. ExecuteWeighInSubmission uploads whatever is not yet marked uploaded into a
 * per-participant folder, splitting files over 512 KB into chunked upload sessions.
 */
using System;
using Plugin.Media.Abstractions;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Dropbox.Api;
using Dropbox.Api.Files;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
namespace QuariDex
{
	public class WeighInViewModel : BaseViewModel
	{
		private bool frontPhotoChosen;
		private bool sidePhotoChosen;
		private bool videoChosen;
		private bool frontPhotoDisabled;
		private bool sidePhotoDisabled;
		private bool videoDisabled;
		private bool weighInDisabled;
		private bool submitDisabled;



		public bool FrontPhotoDisabled
		{
			get { return frontPhotoDisabled; }
			set
			{
				SetProperty(ref frontPhotoDisabled, value);
			}
		}
		public bool SidePhotoDisabled
		{
			get { return sidePhotoDisabled; }
			set
			{
				SetProperty(ref sidePhotoDisabled, value);
			}
		}
		public bool VideoDisabled
		{
			get { return videoDisabled; }
			set
			{
				SetProperty(ref videoDisabled, value);
			}
		}
		public bool WeighInDisabled
		{
			get { return weighInDisabled; }
			set
			{
				SetProperty(ref weighInDisabled, value);
			}
		}
		public bool SubmitDisabled
		{
			get { return submitDisabled; }
			set
			{
				SetProperty(ref submitDisabled, value);
			}
		}

		public bool FrontPhotoChosen
		{
			get { return frontPhotoChosen; }
			set
			{
				SetProperty(ref frontPhotoChosen, value);
			}
		}

		public bool SidePhotoChosen
		{
			get { return sidePhotoChosen; }
			set
			{
				SetProperty(ref sidePhotoChosen, value);
			}
		}

		public bool VideoChosen
		{
			get { return videoChosen; }
			set
			{
				SetProperty(ref videoChosen, value);
			}
		}

		public MediaFile FrontPhoto { get; set; }
		public MediaFile SidePhoto { get; set; }
		public MediaFile Video { get; set; }
		public string Weight { get; set; }
		public bool WeighOut { get; set; }

		public bool FrontPhotoUploaded { get; set; }
		public bool SidePhotoUploaded { get; set; }
		public bool VideoUploaded { get; set; }

		public bool WeighInSaved { get; set; }

		public string ChallengerName { get; set; }

		public string FileName { get; set; }

		private int weekNo;

		public int WeekNo
		{
			get { return weekNo; }
			set {
				// Only weeks 1 and 6 ask for media; any other week marks all three uploads done,
				// so submission skips them, and opens the weigh-in step directly.
				if (value == 1 || value == 6)
				{
					FrontPhotoDisabled = false;
				}
				else
				{
					FrontPhotoUploaded = true;
					SidePhotoUploaded = true;
					VideoUploaded = true;
					FrontPhotoDisabled = true;
					WeighInDisabled = false;
				}

				weekNo = value; }
		}
		public Participant Participant { get; set; }
		public IDataStore DataStore => DependencyService.Get<IDataStore>();

		DropboxClient dbx;
		public WeighInViewModel()
		{
			ChallengerName = "JaneSample";
			FileName = "";

			// Every step starts disabled; setting WeekNo turns on the first one.
			FrontPhotoDisabled = true;
			SidePhotoDisabled = true;
			VideoDisabled = true;
			WeighInDisabled = true;
			SubmitDisabled = true;
			SidePhotoChosen = false;
			FrontPhotoChosen = false;
			dbx = new DropboxClient(App.DropboxToken);
		}

		public async Task ExecuteWeighInSubmission()
		{
			if (IsBusy)
				return;

			IsBusy = true;
			var loadingPage = new LoadingPopupPage();
			await PopupNavigation.PushAsync(loadingPage);

			// With WeekNo 3 and ChallengerName "A B", the files are named 3_AB_Front.jpg and so
			// on, inside /AB_{UserId}/Challenge_{ChallengeId}.
			FileName = WeekNo + "_" + this.Participant.ChallengerName.Replace(" ", "");
			var folder = $"/{this.Participant.ChallengerName.Replace(" ", "")}_{this.Participant.UserId}/Challenge_{this.Participant.ChallengeId}";

			// A failure shows the error alert and ends the loop, so the popup closes. The Uploaded
			// flags let the next submission skip finished files.
			do
			{
				try
				{
					// Each flag is set only after its upload returns, so a later submission
					// resumes at the first file that did not finish.
					if (!FrontPhotoUploaded)
					{
						await Upload(folder, $"{FileName}_Front.jpg", FrontPhoto);
						FrontPhotoUploaded = true;
					}
					if (!SidePhotoUploaded)
					{
						await Upload(folder, $"{FileName}_Side.jpg", SidePhoto);
						SidePhotoUploaded = true;
					}
					if (!VideoUploaded)
					{
						await Upload(folder, $"{FileName}_Video.mp4", Video);
						VideoUploaded = true;
					}

					if (!WeighInSaved)
					{
						decimal weight = 0;
						// A weight that fails to parse is left as 0.
						decimal.TryParse(Weight, out weight);

						WeighInSaved = true;
					}


				}
				catch (Exception ex)
				{
					MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert { Title = "Error", Message = "Unable to load items.", Cancel = "OK" }, "message");
					break;
				}
			}
			while (!VideoUploaded || !FrontPhotoUploaded || !SidePhotoUploaded);

			// The popup closes and IsBusy clears after the loop, whether it ended by finishing or
			// by the break.
			await PopupNavigation.RemovePageAsync(loadingPage);
			IsBusy = false;
		}

		internal async Task Upload(string folder, string filename, MediaFile file)
		{
			// A missing file is skipped without error, and the caller still marks it as uploaded.
			if (file == null)
				return;

			using var stream = file.GetStream();
			var remotePath = folder + "/" + filename;

			IsBusy = true;

			// 524288 bytes is 512 KB. Anything larger goes through ChunkUpload, which therefore
			// always gets at least two chunks, so its finish call is always reached.
			if (stream.Length <= 524288)
			{
				await dbx.Files.UploadAsync(remotePath, WriteMode.Overwrite.Instance, body: stream);
			}
			else
				await ChunkUpload(remotePath, file, 512 * 1024);

			IsBusy = false;
		}

		async Task ChunkUpload(string path, MediaFile file, int chunkSize)
		{
			using var stream = file.GetStream();
			// A 1,300,000-byte file with 524288-byte chunks gives 3 chunks: a start, one append,
			// and a finish carrying the last 251,424 bytes.
			var numChunks = (int)Math.Ceiling((double)stream.Length / chunkSize);
			var buffer = new byte[chunkSize];
			string sessionId = null;
			int uploading = 0;
			for (var idx = 0; idx < numChunks; idx++)
			{
				var byteRead = stream.Read(buffer, 0, chunkSize);
				uploading = uploading + (byteRead / 1024);
				// Progress goes out as LoadMessage text: the whole kilobytes sent so far, with
				// each chunk's count rounded down, against the file size in kilobytes.
				MessagingCenter.Send<string, string>("", "LoadMessage", $"Uploading {path} ({uploading}kb/{stream.Length / 1024}kb)");
				// The MemoryStream covers only the bytes read, so a short last chunk is not padded
				// with old buffer data.
				using (var memStream = new MemoryStream(buffer, 0, byteRead))
				{
					if (idx == 0)
					{
						var result = await dbx.Files.UploadSessionStartAsync(false, memStream);
						sessionId = result.SessionId;
					}
					else
					{
						// The offset is taken as chunkSize * idx, the byte count sent so far when
						// earlier reads filled the buffer; for the third chunk that is 1,048,576.
						var cursor = new UploadSessionCursor(sessionId, (ulong)(chunkSize * idx));

						if (idx == numChunks - 1)
						{
							await dbx.Files.UploadSessionFinishAsync(cursor, new CommitInfo(path, WriteMode.Overwrite.Instance), memStream);
						}
						else
						{
							await dbx.Files.UploadSessionAppendV2Async(cursor, false, memStream);
						}
					}
				}
			}
		}
	}
}
