/*
 * Starts the backend program once for the whole test run and points the app's four service URLs
 * and its data folder at it and at a temporary folder. It then hands each test a fresh phone. The
 * constructor has to go in order: pick a port, launch the process, set the environment variables,
 * then poll until the backend answers. Dispose kills the process and deletes the folder. The
 * helpers change process-wide state, the environment variables and the shared connectivity flag,
 * and restore it in finally blocks, which is one reason the assembly turns parallel tests off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using QuariDex.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuariDex.Tests
{
    /// <summary>
    /// Starts the backend replacement once on a free loopback port, points the app's settings at
    /// it, and gives each test a fresh phone with the app started on it.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        readonly Process backend;
        /// <summary>
        /// Temporary folder used as XDG_DATA_HOME, so the settings.json of every phone started here
        /// lands in it and is removed in Dispose.
        /// </summary>
        readonly string data;

        public string BackendUrl { get; }

        public AppFixture()
        {
            BackendUrl = $"http://localhost:{FreePort()}";

            // BaseDirectory ends in a separator, which TrimEnd removes so that GetDirectoryName
            // yields the parent. For root/tests/QuariDex.Tests/bin/Debug/net10.0 the configuration
            // is Debug, and five '..' steps climb back to root.
            var bin = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var configuration = Path.GetFileName(Path.GetDirectoryName(bin));
            var root = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", ".."));
            var dll = Path.Combine(root, "stubs", "Backend", "bin", configuration, "net10.0", "Backend.dll");
            backend = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {BackendUrl}")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Both redirected streams are read and discarded, because an unread pipe can fill up
            // and block the backend's writes.
            backend.OutputDataReceived += (s, e) => { };
            backend.ErrorDataReceived += (s, e) => { };
            backend.BeginOutputReadLine();
            backend.BeginErrorReadLine();

            foreach (var name in new[] { "QUARIDEX_BACKEND_URL", "QUARIDEX_DROPBOX_URL", "QUARIDEX_YOUTUBE_URL", "QUARIDEX_GRAPH_URL" })
                Environment.SetEnvironmentVariable(name, BackendUrl);
            data = Directory.CreateTempSubdirectory("quaridex-tests-").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

            using (var client = new HttpClient())
            {
                // Any HTTP response ends the wait, whatever its status. Only a failed connection
                // is retried, every 200 ms, and the failure at i = 100, after about 20 seconds,
                // escapes the filter and fails the fixture.
                for (var i = 0; ; i++)
                {
                    try
                    {
                        client.GetAsync(BackendUrl + "/quaridex/locations").Result.Dispose();
                        break;
                    }
                    catch (Exception) when (i < 100)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
        }

        static int FreePort()
        {
            // Binding port 0 lets the operating system pick an unused loopback port, which is
            // released again before it is returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A fresh app on a fresh phone, signed in with the given account when one is given.
        /// </summary>
        public Phone Start(string username = null, string password = null)
        {
            var phone = Phone.Start();
            // After the login the screen must hold no '** ' text. A wrong password still gets
            // through here, because it shows only as an alert, as the sign-in test relies on.
            if (username != null)
            {
                phone.Run("type UsernameEntry " + username);
                phone.Run("type PasswordEntry " + password);
                Assert.DoesNotContain("** ", phone.Run("tap Login"));
            }
            return phone;
        }

        public static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Runs the action with the storage calls sent to a loopback port where nothing listens,
        /// as with no network.
        /// </summary>
        public void WithoutStorage(Action action)
        {
            // A fresh free port has no listener, so storage calls fail to connect. The finally
            // block restores the backend URL even when the action throws.
            Environment.SetEnvironmentVariable("QUARIDEX_DROPBOX_URL", $"http://localhost:{FreePort()}");
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("QUARIDEX_DROPBOX_URL", BackendUrl);
            }
        }

        /// <summary>Runs the action with the device offline.</summary>
        public static void Offline(Action action)
        {
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = false;
            try
            {
                action();
            }
            finally
            {
                Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
            }
        }

        /// <summary>A date as the app shows it, counted from today.</summary>
        public static string Day(int fromToday) => string.Format("{0:MMMM d, yyyy}", DateTime.Today.AddDays(fromToday));

        public static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

        public static void Has(string screen, params string[] parts)
        {
            foreach (var part in parts)
                Assert.Contains(part, screen);
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree that the dotnet launcher started, before the
            // data folder is removed.
            backend.Kill(true);
            backend.Dispose();
            Directory.Delete(data, true);
        }
    }

    /// <summary>
    /// Every class marked [Collection("app")] shares this single fixture, so the backend starts
    /// once for all of them.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
