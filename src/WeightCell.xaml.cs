/*
 * A list cell for weight entries, plus a selector that gives Metric items with IsWithMedia the
 * media cell and all others this plain cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    public partial class WeightCell : ViewCell
    {
        public WeightCell()
        {
            InitializeComponent();
        }
    }

    public class WeightTemplateSelector : DataTemplateSelector
    {
        DataTemplate weightTemplate;
        DataTemplate weightWithMediaTemplate;

        public WeightTemplateSelector()
        {
            weightTemplate = new DataTemplate(typeof(WeightCell));
            weightWithMediaTemplate = new DataTemplate(typeof(WeightWithMediaCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items must be Metric: for a null or other item the as-cast yields null, and reading
            // IsWithMedia then throws.
            if ((item as Metric).IsWithMedia)
            {
                return weightWithMediaTemplate;
            }

            return weightTemplate;
        }
    }
}
