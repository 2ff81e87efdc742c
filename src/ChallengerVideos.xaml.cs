/*
 * Plays a YouTube video on the page by wrapping an embed iframe for the given video id in a small
 * HTML page. The wrapper's 56.25% bottom padding keeps the frame at 16:9, and the query string
 * asks for inline autoplay.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
	public partial class ChallengerVideos : ContentPage
	{
		public ChallengerVideos(string videoId)
		{
			Content = new WebView
			{
				Source = new HtmlWebViewSource
				{
					Html = "<html>"
				+ "<body>"
				+ "<div style=\"position: relative; padding-bottom: 56.25%; height: 80%; overflow: hidden;\">"
				+ "<iframe type=\"video/mp4\" style=\"position: absolute; top: 0; left: 0; width: 100%; height: 100%;\" "
				+ "src=\"https://www.youtube.com/embed/" + videoId + "?fs=1&playsinline=1&rel=0&modestbranding=1&autoplay=1\" " +
				"frameborder=\"5px\" allowfullscreen=\"allowfullscreen\">"
				+ "</div>"
				+ "</body>"
				+ "</html>"
				}
			};
		}
	}
}
