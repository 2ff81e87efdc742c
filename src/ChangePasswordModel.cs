/*
 * Request model for a password change. Only Errors raises change notifications, so bound views
 * refresh when errors are set.
 */
namespace QuariDex
{
	public class ChangePasswordModel : ObservableObject
	{

		ChangePasswordErrors _Errors;

		public string Password { get; set; }
		public string ConfirmPassword { get; set; }
		public string UserId { get; set; }

		public ChangePasswordErrors Errors
		{
			get { return _Errors; }
			set { SetProperty(ref _Errors, value); }
		}

	}
}
