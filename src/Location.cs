namespace QuariDex
{
    /// <summary>
    /// A place that classes are held at, matched by LocationId. IsSelected raises its change so a
    /// checkbox bound to it shows a selection made in code.
    /// </summary>
    public class Location : ObservableObject
    {
        bool isSelected;

        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string FacebookId { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
    }
}
