/*
 * Lists of validation messages for a user edit, one array of strings per profile field.
 */
namespace QuariDex
{
	public class EditUserErrors
	{

		public string[] FirstName { get; set; }
		public string[] LastName { get; set; }
		public string[] Email { get; set; }
		public string[] Username { get; set; }
		public string[] Gender { get; set; }

		public string[] BirthDate { get; set; }
		public string[] PreferredLocation { get; set; }

	}
}
