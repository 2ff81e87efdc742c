/*
 * Builds in code a page with a header and a list of video rows, each showing a title, a thumbnail
 * and a description side by side. The list binds to YoutubeItems of a view model for challenge id
 * 3. Nothing on this page runs its load command, and tapping a row only casts the tapped item.
 */
using Xamarin.Forms;

namespace QuariDex
{
    public class YoutubeViewPage : ContentPage
	{
		public YoutubeViewPage()
        {
			Title = "Youtube";
			BackgroundColor = Color.White;

			var viewModel = new YoutubeViewModel(3);
			BindingContext = viewModel;

			var headerLabel = new Label
            {
                Text = "Youtube",
                TextColor = Color.Gray,
                FontSize = 24
            };

            // The template runs once for each row, so every row gets its own labels and image
            // bound to that row's YoutubeItem.
            var itemTemplate = new DataTemplate(() =>
            {

                    var titleLabel = new Label { TextColor = Color.Maroon, FontSize = 22 };
                    var descriptionLabel= new Label { TextColor = Color.Gray, FontSize = 14 };
                    var image = new Xamarin.Forms.Image { HeightRequest = 200};
                    titleLabel.SetBinding(Label.TextProperty, "Title");
                    descriptionLabel.SetBinding(Label.TextProperty, "Description");
                    // The string URL is converted to an image source by the binding, and a null
                    // URL shows no image.
                    image.SetBinding(Image.SourceProperty, "HighThumbnailUrl");

                   return new ViewCell
                        {
                            View = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(5, 10),
                                Children = {titleLabel, image, descriptionLabel}
                            }
                        };
			});

			// Uneven rows let each row take its content's height, which the 200-unit image and
			// descriptions of different lengths need.
			var ListView = new ListView
            {
                HasUnevenRows = true
            };

			// Binds by property name against the view model set as BindingContext above.
			ListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "YoutubeItems");
			ListView.ItemTemplate = itemTemplate;
			ListView.ItemTapped += ListViewOnItemTapped;

			var ContentStack = new StackLayout { };
			ContentStack.Padding = new Thickness(5, 10);
			ContentStack.Children.Add(headerLabel);
			ContentStack.Children.Add(ListView);
            Content = ContentStack;
		}

        void ListViewOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
			var item = itemTappedEventArgs.Item as YoutubeItem;
        }
    }
}
