// Stand-in for the app's service (API), its channel servers (appTV, engine), the sign-in authority
// (OAuth 2.0 device authorization grant, RFC 8628), the drive (OneDrive-like) and a recording
// device. Loopback only; every answer is computed from the request and a data folder:
//   config.txt                  key=value lines: apiKeyA, apiKeyB (the API keys), trailer (its
//                               address), defaultCountry (when no country is posted), codeExpires,
//                               codeInterval (device code seconds), deviceUser, deviceName, deviceCode
//                               (the device the stand-in runs: its account, name and code)
//   accounts/<user>/password    the account's password
//   accounts/<user>/backup.xml  its backup (m=listx); its last write time, epoch seconds, is the
//                               backup date (m=menu)
//   accounts/<user>/devices.xml its other devices: <devices><device><name/><ip/><code/><lastDate/>
//   channels.xml                what appTV answers for countries: version_movil, ServerEPG, epgaccess,
//                               notificacionesepg, Paises (Pais, PaisLogo), EPGPaises (EPGPais,
//                               EPGCanal), canal (titulo, logo, url in Base64, epg, player, datos,
//                               catpais, cat, tipo); per request the stand-in puts itself first as
//                               <servidor><nombre> and drops the canal of countries not asked
//   iptv/<list name>.xml        metadata of a public IPTV list: <canales><canal>...
//   engine.json                 rows [{"id","url","pl","datos"}] (engine)
//   device/records.json         [{"Alias","File","IsLive","IsPublic"}]; device/records/<File>
//   drive/                      the drive's files (PUT root:/icons/x.png:/content -> drive/icons/x.png)
//   anything else               served at its own path: lists, DVB-I, shares, logos
// The text ":PORT" in config.txt values and in every .xml read or served becomes ":<HTTP port>".
// Endpoints (Settings holds the addresses), on the same ports at every start so that stored addresses
// still answer: HTTP 127.0.0.1:httpPort and HTTPS localhost:httpsPort (self-signed, trusted):
//   POST /api/index.php (m = menu, listx, devicesx, trailer); POST /appTV/ (countries or an IPTV list
//   name), GET /appTV/?Q=<path> (a logo file); POST /engine/; POST /authority/devicecode,
//   /authority/token, GET|POST /authority/approve[?user_code=&approve=true|false];
//   GET|PUT|DELETE /drive/root:/<path>[:/content]; any other GET: the data file at that path.
//   Device on 127.0.0.1:devicePort: /test/{user}, /records/items, /records/item/{file}.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace StandIn
{
    public sealed class StandInServer : IAsyncDisposable
    {
        const string Subject = "CN=localhost, O=tvonlineuniv stand-in";
        readonly string dir;
        readonly long started = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        readonly ConcurrentDictionary<string, Code> codes = new();
        readonly ConcurrentDictionary<string, bool> tokens = new();
        readonly FileExtensionContentTypeProvider types = new();
        WebApplication app;
        public int HttpPort { get; private set; }
        public int HttpsPort { get; private set; }
        internal int DevicePort { get; private set; }
        public IReadOnlyDictionary<string, string> Settings { get; private set; }

        sealed class Code { public string User; public DateTime Expires; public bool? Ok; public string Token; }

        StandInServer(string dataFolder) => dir = Path.GetFullPath(dataFolder);

        public static async Task<StandInServer> StartAsync(string dataFolder, int httpPort = 11001, int httpsPort = 11002, int devicePort = 11003)
        {
            var s = new StandInServer(dataFolder) { HttpPort = httpPort, HttpsPort = httpsPort, DevicePort = devicePort };
            var cert = Certificate();
            var b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = s.dir });
            b.Logging.ClearProviders();
            b.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, httpPort);
                k.Listen(IPAddress.Loopback, httpsPort, o => o.UseHttps(cert));
                k.Listen(IPAddress.Loopback, devicePort);
            });
            s.app = b.Build();
            s.app.Run(s.Handle);
            await s.app.StartAsync();
            var h = $"http://127.0.0.1:{s.HttpPort}";
            s.Settings = new Dictionary<string, string>
            {
                ["urlApi"] = h + "/api/index.php?v",
                ["urlServer"] = $"http://localhost:{s.HttpsPort}/appTV/",
                ["urlAuthority"] = h + "/authority",
                ["urlDrive"] = h + "/drive",
                ["serverDVBI"] = h + "/dvbi/registry.xml",
            };
            return s;
        }

        public async ValueTask DisposeAsync() => await app.DisposeAsync();

        // A self-signed localhost certificate kept in CurrentUser My and trusted through CurrentUser Root.
        static X509Certificate2 Certificate()
        {
            using var my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadWrite);
            var c = my.Certificates.FirstOrDefault(x => x.Subject == Subject && x.HasPrivateKey && x.NotAfter > DateTime.Now.AddDays(1));
            if (c == null)
            {
                using var rsa = RSA.Create(2048);
                var r = new CertificateRequest(Subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddDnsName("localhost");
                san.AddIpAddress(IPAddress.Loopback);
                r.CertificateExtensions.Add(san.Build());
                r.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                r.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                r.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using var made = r.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
                c = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                my.Add(c);
            }
            using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            if (!root.Certificates.Any(x => x.Thumbprint == c.Thumbprint))
                root.Add(X509CertificateLoader.LoadCertificate(c.RawData));
            return X509CertificateLoader.LoadPkcs12(c.Export(X509ContentType.Pfx), null);
        }

        string Port(string s) => s.Replace(":PORT", ":" + HttpPort);
        string Xml(string f) => Port(File.ReadAllText(f));
        string D(params string[] p) => Path.Combine([dir, .. p]);
        string Cfg(string key) => Port(File.ReadLines(D("config.txt")).Select(l => l.Split('=', 2))
            .FirstOrDefault(kv => kv.Length == 2 && kv[0].Trim() == key)?[1].Trim() ?? "");

        static Task Send(HttpContext c, string body, string type = "text/plain", int status = 200)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = type + "; charset=utf-8";
            return c.Response.WriteAsync(body);
        }
        static Task Json(HttpContext c, object o, int status = 200) => Send(c, JsonSerializer.Serialize(o), "application/json", status);

        async Task SendFile(HttpContext c, string f)
        {
            if (!File.Exists(f)) { c.Response.StatusCode = 404; return; }
            c.Response.ContentType = types.TryGetContentType(f, out var t) ? t : "application/octet-stream";
            if (f.EndsWith(".xml")) await c.Response.WriteAsync(Xml(f));
            else await c.Response.SendFileAsync(f);
        }

        async Task Handle(HttpContext c)
        {
            var p = c.Request.Path.Value ?? "/";
            var post = HttpMethods.IsPost(c.Request.Method);
            if (c.Connection.LocalPort == DevicePort) await Device(c, p);
            else if (post && p == "/api/index.php") await Api(c);
            else if (post && p == "/appTV/") await AppTV(c);
            else if (p == "/appTV/" && c.Request.Query.ContainsKey("Q")) await SendFile(c, D(c.Request.Query["Q"].ToString().TrimStart('/')));
            else if (post && p == "/engine/") await SendFile(c, D("engine.json"));
            else if (p.StartsWith("/authority/")) await Authority(c, p[11..]);
            else if (p.StartsWith("/drive/root:/")) await Drive(c, p[13..]);
            else await SendFile(c, D(p.TrimStart('/')));
        }

        // The app's API: JSON {a,b,m,u1,u2,v}.
        async Task Api(HttpContext c)
        {
            var j = (await JsonDocument.ParseAsync(c.Request.Body)).RootElement;
            string S(string k) => j.TryGetProperty(k, out var v) ? v.ToString() : "";
            var acc = D("accounts", S("u1"));
            var ok = S("u1") != "" && File.Exists(Path.Combine(acc, "password")) && File.ReadAllText(Path.Combine(acc, "password")).Trim() == S("u2");
            var backup = Path.Combine(acc, "backup.xml");
            object r = new { status = "false" };
            if (S("a") == Cfg("apiKeyA") && S("b") == Cfg("apiKeyB"))
                switch (S("m"))
                {
                    case "trailer": r = new { status = "true", dat = Cfg("trailer") }; break;
                    case "menu" when ok:
                        r = new { status = "true", dat = new DateTimeOffset(File.GetLastWriteTimeUtc(backup)).ToUnixTimeSeconds().ToString() };
                        break;
                    case "listx" when ok: await Send(c, Xml(backup), "application/xml"); return;
                    case "devicesx" when ok:
                        var f = Path.Combine(acc, "devices.xml");
                        var x = File.Exists(f) ? XElement.Parse(Xml(f)) : new XElement("devices");
                        if (Cfg("deviceUser") == S("u1"))
                            x.Add(new XElement("device", new XElement("name", Cfg("deviceName")), new XElement("ip", "127.0.0.1"),
                                new XElement("code", Cfg("deviceCode")), new XElement("lastDate", started)));
                        await Send(c, x.ToString(), "application/xml");
                        return;
                }
            await Json(c, r);
        }

        // A channel server: the body names a public IPTV list, or the visible countries joined with '#'.
        async Task AppTV(HttpContext c)
        {
            var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
            var meta = D("iptv", body + ".xml");
            if (body != "" && File.Exists(meta)) { await Send(c, Xml(meta), "application/xml"); return; }
            var asked = body.Split('#', StringSplitOptions.RemoveEmptyEntries);
            if (asked.Length == 0) asked = [Cfg("defaultCountry")];
            var x = XElement.Parse(Xml(D("channels.xml")));
            x.Descendants("canal").Where(e => !asked.Contains((string)e.Element("catpais"))).Remove();
            x.AddFirst(new XElement("servidor", new XElement("nombre", Settings["urlServer"])));
            await Send(c, x.ToString(), "application/xml");
        }

        // RFC 8628: devicecode, token, and the page where a user code is approved or refused.
        async Task Authority(HttpContext c, string what)
        {
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            string P(string k) => c.Request.Query.TryGetValue(k, out var v) ? v.ToString() : form?[k].ToString() ?? "";
            if (what == "devicecode")
            {
                var k = new Code { User = new string(Enumerable.Range(0, 8).Select(_ => (char)('A' + Random.Shared.Next(26))).ToArray()) };
                int exp = int.Parse(Cfg("codeExpires"));
                k.Expires = DateTime.UtcNow.AddSeconds(exp);
                var id = Guid.NewGuid().ToString("N");
                codes[id] = k;
                var uri = Settings["urlAuthority"] + "/approve";
                await Json(c, new
                {
                    device_code = id, user_code = k.User, verification_uri = uri, expires_in = exp, interval = int.Parse(Cfg("codeInterval")),
                    message = $"To sign in, open {uri} and enter the code {k.User}.",
                });
            }
            else if (what == "token")
            {
                codes.TryGetValue(P("device_code"), out var k);
                string err = k == null ? "invalid_grant" : DateTime.UtcNow > k.Expires ? "expired_token"
                    : k.Ok == false ? "access_denied" : k.Ok == null ? "authorization_pending" : null;
                if (err != null) { await Json(c, new { error = err }, 400); return; }
                k.Token ??= Guid.NewGuid().ToString("N");
                tokens[k.Token] = true;
                await Json(c, new { token_type = "Bearer", access_token = k.Token, expires_in = 3600 });
            }
            else if (what == "approve" && P("user_code") != "" && P("approve") != "")
            {
                var k = codes.Values.FirstOrDefault(x => x.User == P("user_code").Trim().ToUpperInvariant() && x.Expires > DateTime.UtcNow);
                if (k == null) { await Send(c, "Unknown or expired code.", status: 404); return; }
                k.Ok = P("approve") == "true";
                await Send(c, k.Ok == true ? "Approved." : "Refused.");
            }
            else if (what == "approve")
                await Send(c, "<!DOCTYPE html><title>Sign in</title><form method=post>Code: <input name=user_code> " +
                    "<button name=approve value=true>Approve</button> <button name=approve value=false>Refuse</button></form>", "text/html");
            else c.Response.StatusCode = 404;
        }

        // The drive: GET any file; PUT and DELETE only with the token of a granted code.
        async Task Drive(HttpContext c, string rel)
        {
            if (rel.EndsWith(":/content")) rel = rel[..^9];
            var f = D("drive", rel);
            var auth = c.Request.Headers.Authorization.ToString();
            var granted = auth.StartsWith("Bearer ") && tokens.ContainsKey(auth[7..].Trim());
            if (HttpMethods.IsGet(c.Request.Method)) await SendFile(c, f);
            else if (!granted) c.Response.StatusCode = 401;
            else if (HttpMethods.IsPut(c.Request.Method))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(f));
                await using (var o = File.Create(f)) await c.Request.Body.CopyToAsync(o);
                await Json(c, new { name = Path.GetFileName(f), size = new FileInfo(f).Length }, 201);
            }
            else if (HttpMethods.IsDelete(c.Request.Method) && File.Exists(f)) { File.Delete(f); c.Response.StatusCode = 204; }
            else c.Response.StatusCode = 404;
        }

        // The recording device on 127.0.0.1:devicePort.
        async Task Device(HttpContext c, string p)
        {
            if (p.StartsWith("/test/")) await Send(c, p[6..] == Cfg("deviceUser") ? "TV Online Univ" : "Unknown user");
            else if (p == "/records/items")
            {
                var a = JsonNode.Parse(File.ReadAllText(D("device", "records.json"))).AsArray();
                foreach (var o in a)
                    foreach (var k in new[] { "IsLive", "IsPublic" }) o[k] = o[k]?.ToString().ToLowerInvariant();
                await Send(c, a.ToJsonString(), "application/json");
            }
            else if (p.StartsWith("/records/item/")) await SendFile(c, D("device", "records", p[14..]));
            else c.Response.StatusCode = 404;
        }
    }
}
