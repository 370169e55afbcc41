/*
 * Reads and writes the app's settings through Xamarin.Essentials Preferences, with one fixed key
 * per setting. A key that was never written gives the default passed to Get, such as 0, false, 15,
 * true or null. The typed Get and Set overloads keep each value as an int, bool, long or string.
 */
using System;
using Xamarin.Essentials;

namespace TV_Universal
{
    /// <summary>
    /// The app's settings, each kept in Preferences under its own key; a value never set gives
    /// its default.
    /// </summary>
    static class Estadisticas
    {
        public static int leerOrganizacion() => Preferences.Get("organizacion", 0);
        public static void updateOrganizacion(int organizacion) => Preferences.Set("organizacion", organizacion);

        public static bool leerAddRtmp() => Preferences.Get("addRtmp", false);

        public static bool leerOneDrive() => Preferences.Get("oneDrive", false);
        public static void updateOneDrive(bool oneDrive) => Preferences.Set("oneDrive", oneDrive);

        /// <summary>
        /// The default is null, so callers get null until a server address has been stored.
        /// </summary>
        public static string getServerDVBI() => Preferences.Get("serverDVBI", (string)null);

        public static string leerServerEPG() => Preferences.Get("serverEPG", (string)null);
        public static void updateServerEPG(string server) => Preferences.Set("serverEPG", server);

        public static bool getEPGAccess() => Preferences.Get("epgAccess", false);
        public static void setEPGAccess(bool access) => Preferences.Set("epgAccess", access);

        /// <summary>
        /// This gives 15 until updateContAvisoEPGdias stores another count.
        /// </summary>
        public static int leerContAvisoEPGdias() => Preferences.Get("contAvisoEPGdias", 15);
        public static void updateContAvisoEPGdias(int dias) => Preferences.Set("contAvisoEPGdias", dias);

        public static void addDiasEPG(int dias) => Preferences.Set("diasEPG", dias);

        public static long getLastUpdateDB() => Preferences.Get("lastUpdateDB", 0L);
        public static void setLastUpdateDB(long date) => Preferences.Set("lastUpdateDB", date);

        public static bool leerVisibilidadAutomaticaPublicos() => Preferences.Get("visibilidadAutomaticaPublicos", true);

        /// <summary>
        /// Records whether the servers offer a newer version than the running one.
        /// </summary>
        public static void NuevaVersion(string versionServidor, string versionApp)
        {
            // The stored value is true only when the server string parses and is the greater
            // version. An unparsable or null server string stores false, while an invalid
            // versionApp makes Version.Parse throw. Because components compare as numbers, "1.10"
            // beats "1.9", since 10 > 9.
            Preferences.Set("nuevaVersion", Version.TryParse(versionServidor, out Version servidor) && servidor > Version.Parse(versionApp));
        }
    }
}
