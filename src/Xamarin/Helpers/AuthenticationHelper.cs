using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace Xamarin.Helpers
{
    /// <summary>
    /// Cloud sign-in through the OAuth 2.0 device authorization grant (RFC 8628): the user enters
    /// the code shown on screen at urlLogin, on another device, before expireTime.
    /// </summary>
    static class AuthenticationHelper
    {
        const string clientId = "CLIENT_ID_PLACEHOLDER";
        const string scope = "Files.ReadWrite offline_access";
        static readonly HttpClient http = new HttpClient();

        public static Activity UiParent { get; set; }
        /// <summary>
        /// Raised once a new code, its address and its expiry are set.
        /// </summary>
        public static event EventHandler StartPlay;
        public static string code;
        public static string urlLogin;
        public static DateTimeOffset expireTime;

        static string Authority => Preferences.Get("urlAuthority", "https://login.microsoftonline.com/consumers/oauth2/v2.0");

        /// <summary>
        /// Asks for a code, then polls for the token at the interval given: the token once the
        /// code is granted, null when it is refused; throws TimeoutException when it expires.
        /// </summary>
        public static async Task<string> AcquireTokenAsync()
        {
            JObject device = await Post("/devicecode", new Dictionary<string, string> { ["client_id"] = clientId, ["scope"] = scope });
            code = device["user_code"].ToString();
            urlLogin = device["verification_uri"].ToString();
            expireTime = DateTimeOffset.UtcNow.AddSeconds((int)device["expires_in"]);
            StartPlay?.Invoke(UiParent, EventArgs.Empty);
            int interval = (int?)device["interval"] ?? 5;
            while (DateTimeOffset.UtcNow < expireTime)
            {
                await Task.Delay(interval * 1000);
                JObject token = await Post("/token", new Dictionary<string, string>
                {
                    ["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code",
                    ["client_id"] = clientId,
                    ["device_code"] = device["device_code"].ToString()
                });
                switch ((string)token["error"])
                {
                    case null:
                        return token["access_token"].ToString();
                    case "authorization_pending":
                        break;
                    case "slow_down":
                        interval += 5;
                        break;
                    case "expired_token":
                        throw new TimeoutException();
                    default:
                        return null;
                }
            }
            throw new TimeoutException();
        }

        static async Task<JObject> Post(string path, Dictionary<string, string> form)
        {
            HttpResponseMessage response = await http.PostAsync(Authority + path, new FormUrlEncodedContent(form));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
