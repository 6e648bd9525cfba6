using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace jalroVo.Tests
{
    /// <summary>
    /// What every app test stands on: the server stand-in on a free loopback port, the app pointed
    /// at it, and a fresh HOME so the SQLite file and the documents start empty.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        readonly Process Server;
        public string Address { get; }

        public AppHost()
        {
            var home = Path.Combine(Path.GetTempPath(), "jalroVo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = $"http://127.0.0.1:{port}/";

            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "jalroVo.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent.Name;
            var dll = Path.Combine(root, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
            Server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Address}")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            string line;
            while ((line = Server.StandardOutput.ReadLine()) != null && !line.Contains("Now listening"))
            {
            }
            System.Threading.Tasks.Task.Run(() => Server.StandardOutput.ReadToEnd());
            System.Threading.Tasks.Task.Run(() => Server.StandardError.ReadToEnd());

            Environment.SetEnvironmentVariable("JALROVO_API", Address);
            _jalroVo.WebApi.API_ADDRESS = Address;
        }

        /// <summary>
        /// Starts the app on the phone with nobody signed in: it opens on Login.
        /// </summary>
        public static void StartSignedOut()
        {
            _jalroVo.Common.CheckDatabase();
            using (var conn = _jalroVo.App.DBConnect())
                conn.DeleteAll<_jalroVo.User>();
            JalroVoDevice.Phone.Launch();
        }

        /// <summary>
        /// Signs in on the Login page as a user would and waits for Home.
        /// </summary>
        public static void StartSignedIn(string email = "demo@vineyard.local", string password = "demo123")
        {
            StartSignedOut();
            JalroVoDevice.Phone.Type("TxtEmail", email);
            JalroVoDevice.Phone.Type("TxtPassword", password);
            JalroVoDevice.Phone.Tap("BtnLogin");
        }

        /// <summary>
        /// The files this process holds open on the app's database: one for each SQLite connection not yet closed. The
        /// garbage collector closes in the end a connection that nothing holds; a count to start from collects first.
        /// </summary>
        public static int OpenDatabaseFiles(bool collectFirst = false)
        {
            if (collectFirst)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return new DirectoryInfo("/proc/self/fd").GetFiles().Count(fd => fd.LinkTarget?.EndsWith("/" + _jalroVo.Const.DB_FILE) == true);
        }

        public void Dispose()
        {
            Server.Kill(true);
            Server.Dispose();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppHost>
    {
    }
}
