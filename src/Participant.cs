/*
 * Bindable model of one challenge participant as the list and detail pages show it. Most values
 * are plain properties; IsDropped, IsDeleted, IsWeighedOut and Picture go through SetProperty, so
 * bound views update when they change. Its three commands have no logic of their own: each sends
 * the participant itself over MessagingCenter, and ParticipantsViewModel, while subscribed, opens
 * the matching popup.
 */
using System;
using Xamarin.Forms;

namespace QuariDex
{
    public class Participant : ObservableObject
    {
        private string _challengerName;
        private string _picture;
        private bool? _isDropped;
        private bool? _isDeleted;
        private bool _isWeighedOut;

        public Participant()
        {
            // The message names must match the ones ParticipantsViewModel subscribes to and
            // unsubscribes from.
            DeleteParticipant = new Command(() => {
                MessagingCenter.Send(this, "DeleteParticipant");
            });

            DropParticipant = new Command(() => {
                MessagingCenter.Send(this, "DropParticipant");
            });

            RolloverParticipant = new Command(() => {
                MessagingCenter.Send(this, "RolloverParticipant");
            });
        }

        
        
        /// <summary>
        /// Appends the challenge option when one is set, so the name "Ann" with option "Gold" reads
        /// "Ann - Gold"; with a null or blank option only the name is returned. The setter stores
        /// the bare name and raises no change notification.
        /// </summary>
        public string ChallengerName
        {
            get
            {
                if (IsChallengeOptionAvailable)
                {
                    return $"{_challengerName} - {ChallengeOption}";
                }
                return _challengerName; }
            set { _challengerName = value; }
        }
        public string ChallengeType { get; set; }
        public string UserEmail { get; set; }
        public string UserGender { get; set; }
        public int LocationId { get; set; }
        public DateTime UserBirthDate { get; set; }
        public string UserRegistrationCode { get; set; }
        public string UserId { get; set; }
        public int ChallengeId { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public string LocationName { get; set; }
        public bool IsChallengeOptionAvailable
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ChallengeOption);
            }
        }
        public string ChallengeOption { get; set; }
        public DateTime ChallengeStartDate { get; set; }
        public Decimal LastWeight { get; set; }
        public bool? IsDropped { 
            get {
                return _isDropped;
            }
            set { SetProperty(ref _isDropped, value);
            } 
        }
        public bool? IsDeleted {
            get {
                return _isDeleted;
            }
            set {
                SetProperty(ref _isDeleted, value);
            }
        }
        public Decimal InitialWeight { get; set; }
        public int? PreviousChallengeId { get; set; }

        /// <summary>
        /// Positive when weight went down: initial 200 and last 190 give 10. A gain gives a
        /// negative value.
        /// </summary>
        public Decimal LostWeight
        {
            get
            {
                return InitialWeight - LastWeight;
            }
        }
        /// <summary>
        /// Takes the same difference divided by 20 and floors it at 0: a loss of 10 gives 0.5, a
        /// loss of 30 gives 1.5, and any gain gives 0.
        /// </summary>
        public Decimal WeightProgress
        {
            get
            {
                var lost = InitialWeight - LastWeight;
                if (lost <= 0)
                {
                    return 0;
                }

                return lost / 20;
            }
        }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public int WeekNumber { get; set; }
        public int WeekNoLastWeighed { get; set; }
        public int ParticipantsId { get; set; }
        public bool IsWeighedOut { get { return _isWeighedOut; } set { SetProperty(ref _isWeighedOut, value); } }
        public string GenderIcon { get; set; }

        public Command RolloverParticipant { get; set; }
        public Command DropParticipant { get; set; }
        public Command DeleteParticipant { get; set; }

        public string Picture {
            get { return _picture; }
            set { SetProperty(ref _picture, value); }
        }
        public DateTime UserCreatedDate { get; set; }
        public Decimal GoalWeight { get; set; }
    }
}
