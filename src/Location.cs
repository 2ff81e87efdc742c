namespace QuariDex
{
    /// <summary>
    /// A place that classes are held at, matched by LocationId.
    /// </summary>
    public class Location
    {
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string FacebookId { get; set; }

        public bool IsSelected { get; set; }
    }
}
