using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace QuariDex
{
	/// <summary>
	/// The steps of one weigh-in for ChallengerWeighinV2: front photo (1), side photo (2), video (3)
	/// and weight (4). Uploads the chosen files where StatsViewModel reads them back, then saves
	/// the weigh-in.
	/// </summary>
	public class WeighInV2ViewModel : BaseViewModel
	{
		public Participant Participant { get; set; }
		public ObservableRangeCollection<WeighInV2> WeighInSteps { get; set; }
		public Command LoadItemsCommand { get; set; }
		public Command SubmitCommand { get; set; }
		public IDataStore DataStore => DependencyService.Get<IDataStore>();

		public WeighInV2ViewModel(Participant participant)
		{
			Title = "Weigh In";
			Participant = participant;
			WeighInSteps = new ObservableRangeCollection<WeighInV2>();
			LoadItemsCommand = new Command(ExecuteLoadItemsCommand);
			SubmitCommand = new Command(async () => await ExecuteSubmitCommand());
		}

		/// <summary>
		/// Every week has the front and side photos; weeks 1 and 6 also the video, as the older
		/// weigh-in asked.
		/// </summary>
		void ExecuteLoadItemsCommand()
		{
			var steps = new List<WeighInV2> { MediaStep(1, "Front Photo", "Photo"), MediaStep(2, "Side Photo", "Photo") };

			if (Participant.WeekNumber == 1 || Participant.WeekNumber == 6)
			{
				steps.Add(MediaStep(3, "Video", "Video"));
			}

			steps.Add(new WeighInV2
			{
				Step = 4,
				StepTitle = "Enter Weight",
				ChallengeOptions = new ObservableRangeCollection<DropDown>()
			});

			WeighInSteps.ReplaceRange(steps);
		}

		WeighInV2 MediaStep(int step, string title, string fileType)
		{
			return new WeighInV2
			{
				Step = step,
				StepTitle = title,
				FileType = fileType,
				Icon1 = fileType == "Video" ? "videocamera.png" : "camera.png",
				Icon2 = "gallery.png",
				StepCommand = new Command(() => MessagingCenter.Send(this, "TakeOrPick", step))
			};
		}

		/// <summary>
		/// Weighing out asks for the video too; it goes before the weight step, once.
		/// </summary>
		public Task AddSteps()
		{
			if (!WeighInSteps.Any(w => w.Step == 3))
			{
				WeighInSteps.Insert(WeighInSteps.IndexOf(WeighInSteps.Single(w => w.Step == 4)), MediaStep(3, "Video", "Video"));
			}

			return Task.CompletedTask;
		}

		public async Task LoadChallengeOptions()
		{
			try
			{
				var options = await DataStore.GetChallengeOptions();
				WeighInSteps.Single(w => w.Step == 4).ChallengeOptions.ReplaceRange(options);
			}
			catch (Exception)
			{
				MessagingCenter.Send(this, "DisplayMessage", "Unable to load the challenge options.");
			}
		}

		async Task ExecuteSubmitCommand()
		{
			if (IsBusy)
				return;

			var weightStep = WeighInSteps.Single(w => w.Step == 4);
			if (weightStep.Weight <= 0)
			{
				MessagingCenter.Send(this, "DisplayMessage", "Please enter the weight.");
				return;
			}

			IsBusy = true;
			var saved = false;
			var loadingPage = new LoadingPopupPage();
			await PopupNavigation.PushAsync(loadingPage);

			try
			{
				// Where StatsViewModel reads them back, e.g. /NorthSide/SummerCut_20240304/JaneDoe_3_front.jpg.
				var folder = StatsViewModel.MediaFolder(Participant);
				var fileName = $"{Participant.ChallengerName.Replace(" ", "")}_{Participant.WeekNumber}_";
				// WeighInViewModel's upload: one call up to 524288 bytes, else a session of pieces.
				var uploader = new WeighInViewModel();

				foreach (var step in WeighInSteps.Where(w => w.MediaFile != null))
				{
					var name = step.Step == 1 ? "front.jpg" : step.Step == 2 ? "side.jpg" : "video.mp4";
					await uploader.Upload(folder, fileName + name, step.MediaFile);
				}

				var metric = await DataStore.AddWeighIn(Participant.ParticipantsId, weightStep.Weight, weightStep.IsWeighOut, weightStep.ChallengeOption, weightStep.BodyFatPercentage);
				saved = metric != null;
			}
			catch (Exception)
			{
			}
			finally
			{
				await PopupNavigation.RemovePageAsync(loadingPage);
				IsBusy = false;
			}

			if (saved)
			{
				MessagingCenter.Send(this, "PopPage");
			}
			else
			{
				MessagingCenter.Send(this, "DisplayMessage", "Unable to save the weigh-in.");
			}
		}
	}
}
