namespace QuariDex
{
    /// <summary>
    /// The validation messages of a Director; nothing fills them yet.
    /// </summary>
    public class DirectoErrors
    {
    }
}
