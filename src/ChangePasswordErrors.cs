/*
 * Holds lists of error messages for a password change, one per field.
 */
namespace QuariDex
{
	public class ChangePasswordErrors
	{

		public string[] Password { get; set; }
		public string[] ConfirmPassword { get; set; }
		public string[] UserId { get; set; }

	}
}
