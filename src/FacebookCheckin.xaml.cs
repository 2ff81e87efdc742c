using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
	/// <summary>
	/// Page that signs the user in to Facebook and checks the participant in at a location
	/// </summary>
	public partial class FacebookCheckin : ContentPage
	{
		ParticipantViewModel viewModel;

		string LocationFacebookId { get; set; }

        string ClientId = "YOUR_FACEBOOK_APP_ID";
		public FacebookCheckin(ParticipantViewModel _viewModel, string _locationFbId)
		{
			InitializeComponent();

			viewModel = _viewModel;

			LocationFacebookId = _locationFbId;

			Title = "Facebook Profile";

			string url =
				"https://www.facebook.com/v2.10/dialog/oauth?client_id=" + ClientId + "&scope=publish_actions&response_type=token&redirect_uri=http://www.facebook.com/connect/login_success.html";

			var webView = new WebView
			{
				Source = url,
				HeightRequest = 1
			};

			webView.Navigated += WebViewOnNavigated;
			Content = webView;
		}

		/// <summary>
		/// Runs after each page load in the login flow. A token in the URL is stored in place of
		/// any earlier one for this user; without a token, a stored one is used. With neither, the
		/// page stays open.
		/// </summary>
		private async void WebViewOnNavigated(object sender, WebNavigatedEventArgs e)
		{
			var accessToken = ExtractAccessTokenFromUrl(e.Url);
			// Fetched before the token check because both branches need it.
			var userItem = await App.Database.GetItemAsync(viewModel.Participant.UserId);

			if (accessToken != "")
			{
				if (userItem != null)
				{
					// Delete then insert, so at most one stored token exists per user id.
					await App.Database.DeleteItemAsync(userItem);
				}

				await App.Database.InsertItemAsync(new UserItem()
				{
					Id = viewModel.Participant.UserId,
					AccessToken = accessToken
				});

				await viewModel.Checkin(accessToken, LocationFacebookId);
				await Navigation.PopAsync();

			}
			else
			{
				if (userItem != null)
				{
					await viewModel.Checkin(userItem.AccessToken, LocationFacebookId);
					await Navigation.PopAsync();
				}

			}
		}
		/// <summary>
		/// Extracts the access token from the provided url
		/// </summary>
		/// <param name="url">Url containing the access token</param>
		/// <returns>Access token as string or empty string if not found</returns>
		private string ExtractAccessTokenFromUrl(string url)
		{
			if (url.Contains("access_token") &&
				url.Contains("&expires_in="))
			{
				// 13 is the length of "access_token=", so the substring starts at the token's
				// first character. The token is whatever lies between there and "&expires_in=".
				var text = url.Substring(
					url.IndexOf("access_token=") + 13);
				return text.Remove(text.IndexOf("&expires_in="));
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
