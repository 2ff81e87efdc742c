/*
 * View model holding paging, search text, sort text and an All flag as settable properties.
 */
namespace QuariDex.ViewModels
{
    public class PageOptionsViewModel : BaseViewModel
    {
        public int PageNumber { get; set; }
        public int ItemsPerPage { get; set; }
        public string SearchQuery { get; set; }
        public string SortQuery { get; set; }
        public bool All { get; set; }
    }
}
