namespace QuariDex
{
    /// <summary>
    /// An alert sent on "message" for App to show.
    /// </summary>
    public class MessagingCenterAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Cancel { get; set; }
    }
}
