/*
 * Drives a multi-step weigh-in page backed by WeighInV2ViewModel. It reacts to MessagingCenter
 * messages from the view model (alerts, popping the page, opening the media picker) and from
 * single WeighInV2 steps (confirming a weigh-out, reloading steps). OnAppearing renews every
 * subscription and OnDisappearing drops them all, so messages are handled only while the page is
 * shown. Step 4 is the step whose weigh-out and challenge option state this page edits.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Plugin.Media.Abstractions;

namespace QuariDex
{
	public partial class ChallengerWeighinV2 : ContentPage
	{

		WeighInV2ViewModel viewModel;
        public ChallengerWeighinV2()
        {
            InitializeComponent();

			// The parameterless constructor works on fixed sample data; it subscribes to PopPage
			// only from OnAppearing.
			var participant = new Participant {
				
				ChallengerName = "SampleChallenger",
				UserId = "TestUserId",
				LocationName = "LocationName",
				ChallengeType = "ChallengeType",
				WeekNumber = 2,
				ChallengeId = 12345
			};



			MessagingCenter.Subscribe<WeighInV2ViewModel, string>(this, "DisplayMessage", async (sender, arg) =>
			{
				await DisplayAlert("Message", arg, "Ok");
			});

			BindingContext = viewModel = new WeighInV2ViewModel(participant);

        }

		/// <summary>
		/// Subscribes before the first appearance, and OnAppearing replaces these subscriptions
		/// with the same handlers.
		/// </summary>
		public ChallengerWeighinV2(Participant participant) {

			InitializeComponent();

			MessagingCenter.Subscribe<WeighInV2ViewModel, string>(this, "DisplayMessage", async (sender, arg) =>
			{
				await DisplayAlert("Message", arg, "Ok");
			});

			MessagingCenter.Subscribe<WeighInV2ViewModel>(this, "PopPage", async (sender) =>
			{
				await this.Navigation.PopAsync();
			});

			BindingContext = viewModel = new WeighInV2ViewModel(participant);
		}

		async void ChallengeOptionIndexChanged(object sender, EventArgs e) {

			var picker = (Picker)sender;
			int selectedIndex = picker.SelectedIndex;

			// SelectedIndex is -1 when the picker has no selection, and then nothing is copied.
			if(selectedIndex != -1){

				// The picker's items must be DropDown objects, or this cast throws.
				var item = (DropDown)picker.ItemsSource[selectedIndex];
				// SingleOrDefault gives null when there is no step 4 and throws when there is more
				// than one.
				var step4 = viewModel.WeighInSteps.SingleOrDefault(x => x.Step == 4);
				if(step4 != null)
				step4.ChallengeOption = item.Label;


			}

		}

		protected override void OnAppearing()
        {
            base.OnAppearing();

			// Steps load only while the collection is empty, so coming back to the page keeps the
			// entries already made.
			if(viewModel.WeighInSteps.Count == 0){
				viewModel.LoadItemsCommand.Execute(null);

			}

			// OnDisappearing drops the constructor's subscriptions, so they are made again here.
			MessagingCenter.Unsubscribe<WeighInV2ViewModel, string>(this, "DisplayMessage");
			MessagingCenter.Subscribe<WeighInV2ViewModel, string>(this, "DisplayMessage", async (sender, arg) =>
			{
				await DisplayAlert("Message", arg, "Ok");
			});
			MessagingCenter.Unsubscribe<WeighInV2ViewModel>(this, "PopPage");
			MessagingCenter.Subscribe<WeighInV2ViewModel>(this, "PopPage", async (sender) =>
			{
				await this.Navigation.PopAsync();
			});

			// takeorpick subscribe

			MessagingCenter.Unsubscribe<WeighInV2ViewModel, int>(this, "TakeOrPick");
			// The int argument is a step number, and Single throws unless exactly one step has it.
			MessagingCenter.Subscribe<WeighInV2ViewModel, int>(this, "TakeOrPick", async (sender, arg) => {
				await PopupNavigation.PushAsync(new TakeOrPickMedia(viewModel.WeighInSteps.Single(w=>w.Step == arg)));
			});

			//check if weigh out is confirmed

			MessagingCenter.Unsubscribe<WeighInV2, bool>(this, "ConfirmOut");
			// ConfirmOut comes from the ConfirmWeightOut setter of a step. If the user declines,
			// setting ConfirmWeightOut to false sends ConfirmOut again with false, and this
			// handler then runs its else branch and sets IsWeighOut to false once more.
			MessagingCenter.Subscribe<WeighInV2, bool>(this, "ConfirmOut", async (sender, arg) => {

				var step4 = viewModel.WeighInSteps.Single(x => x.Step == 4);

				if(arg){

					var answer = await DisplayAlert("Confirm", "Do you want to weigh out?", "Yes", "No");

					if(answer){

						// Challenge options are loaded before IsWeighOut is set to true, because
						// that setter may send LoadSteps.
						await viewModel.LoadChallengeOptions();
						step4.IsWeighOut = true;
					} else{
						
						step4.IsWeighOut = false;
						step4.ConfirmWeightOut = false;
					}

				} else {
					step4.IsWeighOut = false;
				}
			 
			});

			//Load steps
			MessagingCenter.Unsubscribe<WeighInV2, bool>(this, "LoadSteps");
			// LoadSteps comes from the IsWeighOut setter when its value changes. This handler acts
			// only after week 1 and when a last weight exists: true adds steps through the view
			// model, and false removes every step numbered 3.
			MessagingCenter.Subscribe<WeighInV2, bool>(this, "LoadSteps", async (sender, arg) => {

				if (viewModel.Participant.WeekNumber > 1 && viewModel.Participant.LastWeight > 0){
					
					var step4 = viewModel.WeighInSteps.Single(w => w.Step == 4);
					if (arg)
					{
						await viewModel.AddSteps();
						step4.StepTitle = "Enter Weight";
					}
					else
					{
						// ToList takes a copy first, so the collection is not enumerated while
						// items are removed from it.
						var videoSteps = viewModel.WeighInSteps.Where(w => w.Step == 3).ToList();
						step4.StepTitle = "Enter Weight";
						viewModel.WeighInSteps.RemoveRange(videoSteps);
					}

				}
			});


        }

        /// <summary>
        /// All subscriptions are dropped here, including those made in the constructor; the next
        /// appearance makes them again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
			 
			MessagingCenter.Unsubscribe<WeighInV2ViewModel, int>(this, "TakeOrPick");
			MessagingCenter.Unsubscribe<WeighInV2, bool>(this, "LoadSteps");
			MessagingCenter.Unsubscribe<WeighInV2ViewModel, string>(this, "DisplayMessage");
			MessagingCenter.Unsubscribe<WeighInV2ViewModel>(this, "PopPage");
			MessagingCenter.Unsubscribe<WeighInV2, bool>(this, "ConfirmOut");

        }

	}
}
