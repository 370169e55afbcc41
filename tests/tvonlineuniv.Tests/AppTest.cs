using System.Reflection;
using SQLite;
using StandIn;
using Xamarin.Essentials;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tvonlineuniv.Tests
{
    /// <summary>
    /// Each test gets a fresh Personal folder (settings, secure storage, SQLite files, icons) in a
    /// temporary folder and a fresh DatosBBDD, with the app's address settings pointed at the
    /// server stand-in, which starts once for the run on a copy of stubs/sample-data with short
    /// sign-in codes and a second country in the demo backup.
    /// </summary>
    public abstract class AppTest
    {
        static StandInServer server;
        /// <summary>The stand-in's data folder; a test may add files to it.</summary>
        protected static string Data;

        protected StandInServer Server => server;
        protected string Personal { get; }

        protected AppTest()
        {
            Personal = Directory.CreateTempSubdirectory("personal").FullName;
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Personal);
            SQLiteAsyncConnection.ResetPool();
            typeof(DatosBBDD).GetField("item", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            if (server == null)
            {
                Data = Directory.CreateTempSubdirectory("data").FullName;
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(Data, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "data"), file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
                string config = Path.Combine(Data, "config.txt"), backup = Path.Combine(Data, "accounts", "demo", "backup.xml");
                File.WriteAllText(config, File.ReadAllText(config).Replace("codeExpires=900", "codeExpires=4").Replace("codeInterval=5", "codeInterval=1"));
                File.WriteAllText(backup, File.ReadAllText(backup).Replace("</backup>", "  <paises><pais>Portugal</pais></paises>\n</backup>"));
                server = StandInServer.StartAsync(Data).GetAwaiter().GetResult();
            }
            foreach (var setting in server.Settings)
            {
                Preferences.Set(setting.Key, setting.Value);
            }
        }

        internal DatosBBDD Datos => DatosBBDD.Instance;

        /// <summary>Stores the account that the app reads from SecureStorage ("user", "pass").</summary>
        protected static async Task SignIn(string user, string pass)
        {
            await SecureStorage.SetAsync("user", user);
            await SecureStorage.SetAsync("pass", pass);
        }

        /// <summary>Runs with a file of the data folder changed, then puts it back.</summary>
        protected static async Task<T> With<T>(string file, Func<string, string> change, Func<Task<T>> run)
        {
            var f = Path.Combine(Data, file);
            var old = File.ReadAllText(f);
            File.WriteAllText(f, change(old));
            try { return await run(); } finally { File.WriteAllText(f, old); }
        }

        /// <summary>The address of a file of the data folder, over plain HTTP.</summary>
        protected string DataUrl(string path) => "http://127.0.0.1:" + server.HttpPort + "/" + path;

        protected static async Task Until(Func<bool> done, int seconds = 20)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !done() && DateTime.UtcNow < end;)
            {
                await Task.Delay(50);
            }
            Assert.True(done(), "timed out");
        }
    }
}
