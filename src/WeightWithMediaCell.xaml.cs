using Xamarin.Forms;

namespace QuariDex
{
    /// <summary>
    /// A Metric row with the week's front and side photo thumbnails.
    /// </summary>
    public partial class WeightWithMediaCell : ViewCell
    {
        public WeightWithMediaCell()
        {
            InitializeComponent();
        }
    }
}
