// Stand-in for the FFImageLoading.Forms package, which no registry here serves: CachedImage is a
// plain Xamarin.Forms Image (no caching, no transformations).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
