/*
 * Shows the videos for one challenge. It binds a YoutubeViewModel built from the challenge id and
 * loads the list when the page appears with no items. Selecting a row pushes ChallengerVideos with
 * that video's id.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace QuariDex
{
    public partial class ChallengerYoutubeVideos : ContentPage
    {
        YoutubeViewModel viewModel;

        public ChallengerYoutubeVideos(int challengeId)
        {
            InitializeComponent();

            BindingContext = viewModel = new YoutubeViewModel(challengeId);
        }

        // When an item is selected, open the selected video for playing
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as YoutubeItem;
            if (item != null)
                await Navigation.PushAsync(new ChallengerVideos(item.VideoId) );
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading only when the list is empty means that coming back from a video page keeps
            // the list already fetched.
            if (viewModel.YoutubeItems.Count <= 0)
                viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
