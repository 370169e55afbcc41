using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using TV_Universal;
using Xamarin.Essentials;

namespace tvonlineuniv.Service
{
    /// <summary>
    /// Shared helpers: update rules, epoch time, the HTTP calls to the servers and the dialog.
    /// </summary>
    static class Utilidades
    {
        /// <summary>
        /// Set when a setting changes what the main screen shows, so it rebuilds on its next check.
        /// </summary>
        public static bool UpdateMain;
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// True while the account's list date differs from the one last imported.
        /// </summary>
        public static bool ShouldUpdate(long dateList)
        {
            return Preferences.Get("update", 0L) != dateList;
        }

        /// <summary>
        /// -1 while the last public update is under a day old, else the time now, which the caller
        /// stores once the update succeeds.
        /// </summary>
        public static Task<long> ShouldSyncPublic()
        {
            long now = ToEpochTime(DateTime.Now);
            return Task.FromResult(now - Estadisticas.getLastUpdateDB() < 86400 ? -1 : now);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToEpochTime(DateTime date)
        {
            return new DateTimeOffset(date).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Posts the text to a server and gives its answer; a failed request throws.
        /// </summary>
        public static async Task<String> WebPost(String datos, Uri peticion)
        {
            HttpResponseMessage response = await http.PostAsync(peticion, new StringContent(datos, Encoding.UTF8, "text/plain"));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public static Task<String> WebPostNeuronal(Uri peticion)
        {
            return WebPost("", peticion);
        }

        /// <summary>
        /// Downloads a shared file; null when it can't be had.
        /// </summary>
        public static async Task<String> WebShareOneDrive(String url)
        {
            try
            {
                return await http.GetStringAsync(url);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static Task ShowDialog(int resId)
        {
            return MainThread.InvokeOnMainThreadAsync(() => new AlertDialog.Builder(Application.Context).SetMessage(resId).Show());
        }
    }
}
