/*
 * Runs the popup form for registering an email, optionally with a challenge and a location. On
 * Register it fills in the remaining fields and publishes the Registration through
 * MessagingCenter, leaving saving and closing popups to the subscriber.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace QuariDex
{
	public partial class RegisterEmail
	{
		public Registration registration;

		public RegisterEmail()
		{
			InitializeComponent();

			registration = new Registration();

			BindingContext = registration;
		}

		public RegisterEmail(System.Collections.Generic.IEnumerable<DropDown> _challenges, Location location)
		{
			InitializeComponent();

			registration = new Registration();
			registration.Challenges = _challenges;
			registration.LocationId = location.LocationId;
			registration.LocationName = location.LocationName;

			BindingContext = registration;
		}
		async void OnCancel(object sender, EventArgs e)
		{
			await PopupNavigation.PopAsync();
		}

		async void RegisterClicked(object sender, EventArgs e)
		{
			registration.UserId = App.AuthToken.UserId;
            
			// When no challenge is chosen, ChallengeId is sent as null instead of keeping an
			// earlier value.
			if (registration.SelectedChallenge != null)
				registration.ChallengeId = registration.SelectedChallenge.Value;

			else
				registration.ChallengeId = null;

			MessagingCenter.Send<RegisterEmail, Registration>(this, "RegisterEmail", registration);
		}
	}
}
