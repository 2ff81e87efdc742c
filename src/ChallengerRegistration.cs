/*
 * Holds the values a new challenger enters when registering, together with their validation
 * errors. Only Errors raises change notification through SetProperty, so a bound view refreshes
 * when the errors object is replaced but not when the plain auto-properties change.
 */
using System;
using Xamarin.Forms;


namespace QuariDex
{
    public class ChallengerRegistration : ObservableObject
    {
        ChallengerRegistrationErrors _errors;

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string Username { get; set; }
        public string PeopleKey { get; set; }
        /// <summary>
        /// BirthMonth is numeric, while day and year are kept as text next to the optional
        /// BirthDate.
        /// </summary>
        public int BirthMonth { get; set; }
        public string BirthDay { get; set; }
        public string BirthYear { get; set; }        
        public DateTime? BirthDate { get; set; }
        public string Gender { get; set; }        
        public int LocationId { get; set; }
        public int ChallengeId { get; set; }

        public ChallengerRegistrationErrors Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                SetProperty(ref _errors, value);
            }
        }
    }
}
