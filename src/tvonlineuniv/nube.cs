using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TV_Universal;
using TVOnlineSpain;
using Xamarin.DataModel;
using Xamarin.Essentials;
using Xamarin.Helpers;

namespace tvonlineuniv
{
    /// <summary>
    /// The user's cloud drive: sign-in, and the copies of the private icons kept there.
    /// </summary>
    class nube
    {
        static readonly HttpClient http = new HttpClient();

        static string Drive => Preferences.Get("urlDrive", "https://graph.microsoft.com/v1.0/me/drive");

        /// <summary>
        /// True once the user grants the code; the token is kept and the drive is turned on.
        /// </summary>
        public static async Task<bool> login()
        {
            string token = await AuthenticationHelper.AcquireTokenAsync();
            if (token == null)
            {
                return false;
            }
            await SecureStorage.SetAsync("tokenOneDrive", token);
            Estadisticas.updateOneDrive(true);
            return true;
        }

        /// <summary>
        /// Sends each icon not yet uploaded to the drive, then marks its row.
        /// </summary>
        public async Task UploadIcons()
        {
            foreach (LogoPaqueteFiltro pack in await DatosBBDD.Instance.ReadPacksFotos())
            {
                foreach (LogoPaquete icon in await DatosBBDD.Instance.ReadFotosFromPackPendingUpload(pack.IDPaquete))
                {
                    var content = new ByteArrayContent(File.ReadAllBytes(File_Android.Instance.rutaIconPrivado(icon.NameFile)));
                    if ((await Send(HttpMethod.Put, icon, ":/content", content)).IsSuccessStatusCode)
                    {
                        icon.isOnedrive = true;
                        await DatosBBDD.Instance.UpdateFotoFromPack(icon);
                    }
                }
            }
        }

        public async Task DeleteIcons(LogoPaquete logo)
        {
            await Send(HttpMethod.Delete, logo, "", null);
        }

        static async Task<HttpResponseMessage> Send(HttpMethod method, LogoPaquete logo, string suffix, HttpContent content)
        {
            var request = new HttpRequestMessage(method, Drive + "/root:/icons/" + Uri.EscapeDataString(logo.NameFile) + suffix) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await SecureStorage.GetAsync("tokenOneDrive"));
            return await http.SendAsync(request);
        }
    }
}
