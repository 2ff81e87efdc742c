/*
 * A Label subtype that adds no members; its constructor is empty.
 */
using Xamarin.Forms;

namespace QuariDex
{
    public class HyperlinkLabel : Label
    {
        public HyperlinkLabel()
        { }
    }
}
