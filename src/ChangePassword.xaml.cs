/*
 * Popup for changing a password. Submit runs the view model's request, which closes all popups
 * when it succeeds; a null Errors afterwards makes this page show the confirmation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
	public partial class ChangePassword : PopupPage
	{

		ChangePasswordViewModel vm = null;

		public ChangePassword()
		{
			InitializeComponent();

			BindingContext = vm = new ChangePasswordViewModel();
		}

		public ChangePassword(string userId)
		{
			InitializeComponent();

			BindingContext = vm = new ChangePasswordViewModel();

			// The user id is stored on the model that is sent with the request.
			this.vm.ChangePass.UserId = userId;
		}

		async void OnCancel(object sender, EventArgs e)
		{
			await PopupNavigation.PopAsync();
		}

		async void SubmitClicked(object sender, EventArgs e)
		{
			await vm.ChangePassword();

			if (vm.ChangePass.Errors == null)
			{
				await DisplayAlert("Change Password", "Your password has been changed.", "OK");
			}
		}
	}
}
