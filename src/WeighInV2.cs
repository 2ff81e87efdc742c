/*
 * State of one weigh-in step, bound to the weigh-in page. The ConfirmWeightOut and IsWeighOut
 * setters send ConfirmOut and LoadSteps with the new value. ChallengerWeighinV2 handles these to
 * confirm a weigh-out and to add steps or remove step 3.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Media.Abstractions;

namespace QuariDex
{
    public class WeighInV2: ObservableObject
    {

		string _imageLoc;
		string _videoLoc;
		bool _isWeighOut;
		string _title;
		DropDown _challengeOption;
        bool _confirmWeighOut;
        public int Step { get; set; }

		public string StepTitle
		{
			get { return _title; }
			set { SetProperty(ref _title, value); }
		}

		
		public string Icon1 { get; set; }

		public string Icon2 { get; set; }

		public string FileType { get; set; }

		public bool IsWeighOutPrevious { get; set; }

		public ObservableRangeCollection<DropDown> ChallengeOptions { get; set; }

		public string ChallengeOption { get; set; }

		public DropDown SelectedChallengeOption
		{
			get { return _challengeOption; }
			set
			{

				_challengeOption = value;
				// The value must not be null, because its Label is read here.
				ChallengeOption = value.Label;
				
			}
		}

        public bool ConfirmWeightOut
        {
            get { return _confirmWeighOut; }
            set
            {

                SetProperty(ref _confirmWeighOut, value);
                // ConfirmOut is sent on every set, even when the value is unchanged, because the
                // send does not depend on SetProperty.
                MessagingCenter.Send(this, "ConfirmOut", value);
            }
        }

		public bool IsWeighOut
		{
			get { return _isWeighOut; }
			set
			{
				// Only a change sends LoadSteps, and it goes out before the field is updated, so
				// handlers still read the old IsWeighOut. Setting the same value clears
				// ChallengeOption instead.
				if (value != _isWeighOut)
				{

					MessagingCenter.Send(this, "LoadSteps", value);

				} else {
					ChallengeOption = string.Empty;
				}

				SetProperty(ref _isWeighOut, value);

			}
		}

		public bool IsSubmitted { get; set; }

		public decimal Weight { get; set; }

		public decimal BodyFatPercentage { get; set; }

		public string ImageLocation
		{
			get { return _imageLoc; }
			set { SetProperty(ref _imageLoc, value); }
		}

		public string VideoLocation
		{
			get { return _videoLoc; }
			set { SetProperty(ref _videoLoc, value); }
		}

		public MediaFile MediaFile { get; set; }

		public ICommand StepCommand { get; set; }

    }
}
