/*
 * Wraps a root page in a navigation page whose bar text is black.
 */
using Xamarin.Forms;

namespace QuariDex.CustomControl
{
    public class ElvoToNavigationPage : NavigationPage
    {
        public ElvoToNavigationPage(Page root) : base(root) {

            BarTextColor = Color.Black;
        }
    }
}
