/*
 * Holds the validation messages of a challenger registration, one array per form field. A property
 * that is never set stays null, because none has an initializer.
 */
namespace QuariDex
{
    /// <summary>
    /// One array of messages per ChallengerRegistration field.
    /// </summary>
    public class ChallengerRegistrationErrors
    {
        public string[] FirstName { get; set; }
        public string[] LastName { get; set; }
        public string[] Email { get; set; }
        public string[] Password { get; set; }
        public string[] ConfirmPassword { get; set; }
        public string[] Username { get; set; }
        public string[] PeopleKey { get; set; }
        public string[] BirthMonth { get; set; }
        public string[] BirthDay { get; set; }
        public string[] BirthYear { get; set; }
        /// <summary>
        /// Holds messages about the date as a whole, apart from the three fields for its parts.
        /// </summary>
        public string[] BirthDate { get; set; }
        public string[] Gender { get; set; }
        public string[] LocationId { get; set; }
        public string[] ChallengeId { get; set; }
    }
}
