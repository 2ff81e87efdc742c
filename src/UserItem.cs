using SQLite;

namespace QuariDex
{
    /// <summary>
    /// A user's Facebook access token, kept so the next check-in needs no new sign-in.
    /// </summary>
    public class UserItem
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string AccessToken { get; set; }
    }
}
