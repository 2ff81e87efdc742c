using System;

using Xamarin.Forms;

namespace QuariDex
{
    public partial class App : Application
    {
        /// <summary>
        /// Set by a successful login, cleared by sign-out.
        /// </summary>
        public static AuthToken AuthToken { get; set; }

        public static string DropboxToken = "YOUR_DROPBOX_ACCESS_TOKEN";

        /// <summary>
        /// The web service and the two outside services the app calls; each can be pointed
        /// elsewhere from the environment.
        /// </summary>
        public static string BackendUrl = Setting("QUARIDEX_BACKEND_URL", "http://localhost:5080");
        public static string YoutubeUrl = Setting("QUARIDEX_YOUTUBE_URL", "https://www.googleapis.com");
        public static string GraphUrl = Setting("QUARIDEX_GRAPH_URL", "https://graph.facebook.com");

        static TokenDatabase database;

        public static TokenDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new TokenDatabase(DependencyService.Get<IFileStorage>().GetLocalFilePath("QuariDexSQLite.db3"));
                }
                return database;
            }
        }

        /// <summary>
        /// The view models send their errors on "message"; the subscription is made once, so a
        /// restarted App shows each alert once.
        /// </summary>
        static App()
        {
            MessagingCenter.Subscribe<MessagingCenterAlert>(typeof(App), "message", async (alert) =>
            {
                await Current.MainPage.DisplayAlert(alert.Title, alert.Message, alert.Cancel);
            });
        }

        public App()
        {
            InitializeComponent();

            DependencyService.Register<IDataStore, OnlineDataStore>();
            DependencyService.Register<IFileStorage, FileStorage>();

            MainPage = new Login();
        }

        static string Setting(string name, string defaultValue)
        {
            return Environment.GetEnvironmentVariable(name) ?? defaultValue;
        }
    }
}
