/*
 * Holds the registration form's data and its validation errors. Only Errors goes through
 * SetProperty; the other properties are plain auto-properties. RegistrationErrors keeps an array
 * of messages for each field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace QuariDex
{
	public class Registration : ObservableObject
	{
		private RegistrationErrors _Errors;

		public Registration()
		{
			// Email and code start empty rather than null.
			Email = string.Empty;
			RegistrationCode = string.Empty;
			Errors = null;
		}

		public string Email { get; set; }

		public string UserId { get; set; }

		public string LocationName { get; set; }

		public int? ChallengeId { get; set; }

		public int? LocationId { get; set; }

		public string RegistrationCode { get; set; }

		public DropDown SelectedChallenge { get; set; }

		public IEnumerable<DropDown> Challenges { get; set; }

		public RegistrationErrors Errors
		{
			get
			{
				return _Errors;
			}
			set
			{
				SetProperty(ref _Errors, value);
			}
		}
	}

	public class RegistrationErrors
	{

		public string[] Email { get; set; }

		public string[] TypeId { get; set; }

		public string[] LocationId { get; set; }

	}
}
