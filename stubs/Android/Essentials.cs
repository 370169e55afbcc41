// Stand-in for Xamarin.Essentials' platform part: Preferences and SecureStorage kept in JSON files
// of the Personal folder, MainThread as a lock shared with the host, FileResult over a local file.
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Essentials
{
    static class Store
    {
        static readonly object gate = new object();

        static string PathOf(string file) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), file);

        static JsonObject Load(string file) => File.Exists(PathOf(file)) ? JsonNode.Parse(File.ReadAllText(PathOf(file))).AsObject() : new JsonObject();

        internal static JsonNode Read(string file, string key)
        {
            lock (gate)
            {
                return Load(file)[key];
            }
        }

        internal static void Write(string file, string key, JsonNode value)
        {
            lock (gate)
            {
                var o = Load(file);
                o[key] = value;
                File.WriteAllText(PathOf(file), o.ToJsonString());
            }
        }
    }

    public static class Preferences
    {
        const string F = "preferences.json";

        /// <summary>
        /// Values are kept in a JSON file in the Personal folder rather than in Android's shared
        /// preferences.
        /// </summary>
        public static string Get(string key, string defaultValue) => Store.Read(F, key)?.GetValue<string>() ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => Store.Read(F, key)?.GetValue<bool>() ?? defaultValue;
        public static int Get(string key, int defaultValue) => Store.Read(F, key)?.GetValue<int>() ?? defaultValue;
        public static long Get(string key, long defaultValue) => Store.Read(F, key)?.GetValue<long>() ?? defaultValue;
        public static void Set(string key, string value) => Store.Write(F, key, value);
        public static void Set(string key, bool value) => Store.Write(F, key, value);
        public static void Set(string key, int value) => Store.Write(F, key, value);
        public static void Set(string key, long value) => Store.Write(F, key, value);
    }

    public static class SecureStorage
    {
        const string F = "securestorage.json";

        /// <summary>
        /// Values are stored as plain JSON text, unlike Xamarin.Essentials, which encrypts them
        /// with the Android keystore.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Read(F, key)?.GetValue<string>());

        public static Task SetAsync(string key, string value)
        {
            Store.Write(F, key, value);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// The action runs at once on the caller's thread while holding UiLock, rather than being
        /// posted to the main thread.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            try
            {
                lock (Application.UiLock)
                {
                    action();
                }
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
