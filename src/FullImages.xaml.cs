using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    /// <summary>
    /// A week's front and side photos at full size, from their Dropbox links.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullImages : ContentPage
    {
        public FullImages(Metric metric)
        {
            InitializeComponent();
            BindingContext = metric;
        }
    }
}
