/*
 * Username and password pair passed to the data store's Login call.
 */
namespace QuariDex
{
    public class LoginCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
