/*
 * Editable user profile sent to the data store. The birth date is also kept split into day text, a
 * zero-based month and year text, which EditUserViewModel converts to and from BirthDate.
 */
using System;
namespace QuariDex
{
	public class EditUser : ObservableObject
	{
		EditUserErrors _errors;

		public string UserId { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Email { get; set; }

		public DateTime? BirthDate { get; set; }

		public string BirthDay { get; set; }
		public string BirthYear { get; set; }
		/// <summary>
		/// Zero-based: January is 0, matching the Month-1 conversion in EditUserViewModel.
		/// </summary>
		public int BirthMonth { get; set; }

		public bool IsChallenger { get; set; }

		public bool IsDirector { get; set; }
        
		public int PreferredLocation { get; set; }

		public int[] Locations { get; set; }

		public string Gender { get; set; }

		public EditUserErrors Errors
		{
			get { return _errors; }
			set { SetProperty(ref _errors, value); }
		}

	}
}
