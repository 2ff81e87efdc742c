/*
 * One week's weigh-in record for display. The weight and body-fat setters keep their display
 * strings in step, and the two photo properties raise change notifications through SetProperty.
 */
using Dropbox.Api;
using Xamarin.Forms;

namespace QuariDex
{
    public class Metric : ObservableObject
    {
        public string Week { get; set; }
        public string DisplayWeight { get; set; }
        public string DisplayBFP { get; set; }

        private decimal weight;
        public decimal Weight
        {
            get => weight;
            set
            {
                weight = value;
                // E.g. 150.5 gives "150.5lbs"; DisplayWeight itself raises no change notification.
                DisplayWeight = $"{value}lbs";
            } 
        }
        private ImageSource _frontPhoto;
        private ImageSource _sidePhoto;
        private decimal bodyFatPercentage;

        public bool IsWithMedia { get; set; }

        public decimal BodyFatPercentage
        {
            get => bodyFatPercentage;
            set
            {
                bodyFatPercentage = value;

                // Zero or negative values leave DisplayBFP as it was, e.g. null on a new metric;
                // 22.5 gives "22.5% BFP".
                if (bodyFatPercentage > 0)
                {
                    DisplayBFP = $"{value}% BFP";
                }
            }
        }

        public ImageSource FrontPhoto
        {
            get { return _frontPhoto; }
            set { SetProperty(ref _frontPhoto, value); }
        }

        public ImageSource SidePhoto
        {
            get { return _sidePhoto; }
            set { SetProperty(ref _sidePhoto, value); }
        }

        public string FrontPath { get; set; }
        public string SidePath { get; set; }

        
    }

}
