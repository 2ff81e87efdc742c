using Plugin.Settings;

namespace QuariDex
{
    /// <summary>
    /// The credentials of the last successful login, kept on the device so the login form is
    /// filled at the next start. Sign-out stores empty strings.
    /// </summary>
    public static class Settings
    {
        public static string Username
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(Username), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(Username), value); }
        }

        public static string Password
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(Password), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(Password), value); }
        }
    }
}
