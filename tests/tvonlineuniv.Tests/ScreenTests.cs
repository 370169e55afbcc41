using System.Xml.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using TV_Universal;
using tvonlineuniv.UI;
using Xamarin.DataModel;
using Xamarin.Essentials;
using Xamarin.Helpers;
using R = tvonlineuniv.Resource.Id;

namespace tvonlineuniv.Tests
{
    public class ScreenTests : AppTest, IDisposable
    {
        public ScreenTests() => AuthenticationHelper.code = null;

        public void Dispose()
        {
            while (Application.CurrentActivity is Activity a) a.Finish();
        }

        static string S(string name) => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources/values/strings.xml")).Root.Elements().First(e => (string)e.Attribute("name") == name).Value;
        static T V<T>(int id) where T : View => Application.CurrentActivity.FindViewById<T>(id);
        static string Text(int id) => V<TextView>(id).Text;
        static ViewStates Box => V<View>(R.llInfoLogin).Visibility;
        static IEnumerable<string> Toasts(int n) => Application.Messages.Skip(n);
        static Activity Start<T>() => Application.Start(typeof(T));

        static async Task<string> Synced()
        {
            await Until(() => Application.CurrentActivity is Syncing && Text(R.txtSyncStatus) != S("sync_running"), 60);
            return Text(R.txtSyncStatus);
        }

        async Task ShowCode()
        {
            Start<Login>();
            Application.Click("btLogin");
            await Until(() => Box == ViewStates.Visible);
            Assert.Equal(Preferences.Get("urlAuthority", "") + "/approve", Text(R.infoLoginURL));
        }

        static async Task Answer(string approve) =>
            Assert.True((await new HttpClient().GetAsync($"{Text(R.infoLoginURL)}?user_code={Text(R.infoLoginCode)}&approve={approve}")).IsSuccessStatusCode);

        /// <summary>The launcher activity is Login with its two buttons and the code box gone.</summary>
        [Fact]
        public void LauncherShowsLoginScreen()
        {
            Assert.IsType<Login>(Application.StartMainLauncher(typeof(Login).Assembly));
            Assert.Equal(S("login_account"), Text(R.btLogin));
            Assert.Equal(S("login_anonymous"), Text(R.btAnonymous));
            Assert.Equal(ViewStates.Gone, Box);
        }

        /// <summary>The btAnonymous button stores login and loginAnonymous and opens Syncing, leaving no Login behind.</summary>
        [Fact]
        public async Task AnonymousStoresLoginAndOpensSyncing()
        {
            Start<Login>();
            Application.Click("btAnonymous");
            Assert.True(Preferences.Get("login", false) && Preferences.Get("loginAnonymous", false));
            await Synced();
            Application.CurrentActivity.Finish();
            Assert.False(Application.CurrentActivity is Login);
        }

        /// <summary>The btLogin button shows the code and its URL, and approving the code shown stores login and opens Syncing.</summary>
        [Fact]
        public async Task GrantedCodeSignsIn()
        {
            await ShowCode();
            await Answer("true");
            await Synced();
            Assert.True(Preferences.Get("login", false) && Estadisticas.leerOneDrive());
            Assert.False(Preferences.Get("loginAnonymous", false));
        }

        /// <summary>A refused code toasts login_fail and stores no login.</summary>
        [Fact]
        public async Task RefusedCodeToastsLoginFail()
        {
            int n = Application.Messages.Length;
            await ShowCode();
            await Answer("false");
            await Until(() => Toasts(n).Contains("toast: " + S("login_fail")));
            Assert.False(Preferences.Get("login", false));
            Assert.IsType<Login>(Application.CurrentActivity);
        }

        /// <summary>A new Login shows the unexpired code again; at expiry the box hides with login_timeout only, and a later Login does not show it.</summary>
        [Fact]
        public async Task CodeIsShownAgainUntilItExpires()
        {
            await ShowCode();
            var shown = (Text(R.infoLoginURL), Text(R.infoLoginCode));
            Start<Login>();
            Assert.Equal((shown, ViewStates.Visible), ((Text(R.infoLoginURL), Text(R.infoLoginCode)), Box));
            int n = Application.Messages.Length;
            await ShowCode();
            await Until(() => Toasts(n).Any());
            Assert.Equal(["toast: " + S("login_timeout")], Toasts(n));
            Assert.Equal(ViewStates.Gone, Box);
            Start<Login>();
            Assert.Equal(ViewStates.Gone, Box);
            Assert.False(Preferences.Get("login", false));
        }

        /// <summary>Clicks on boxes 3, 7 and 7 store organization 7 and leave only box 7 ticked, also on a new screen.</summary>
        [Fact]
        public void PersonalizationKeepsOneBoxTicked()
        {
            int[] Ticked() => Enumerable.Range(0, 10).Where(i => V<CheckBox>(R.checkBox0 + i).Checked).ToArray();
            Start<PersonalizacionSettings>();
            foreach (var box in new[] { "checkBox3", "checkBox7", "checkBox7" }) Application.Click(box);
            Assert.Equal([7], Ticked());
            Assert.Equal(7, Estadisticas.leerOrganizacion());
            Start<PersonalizacionSettings>();
            Assert.Equal([7], Ticked());
        }

        /// <summary>A new anonymous user gets Spain's public channels, the countries with working logo addresses, the EPG settings and the server list.</summary>
        [Fact]
        public async Task AnonymousSyncGetsPublicChannelsCountriesEpgAndServers()
        {
            Start<Syncing>();
            Assert.Equal(S("sync_done"), await Synced());
            var ch = await Datos.getCanListas();
            Assert.Equal(["La Uno", "Canal Dos"], ch.Select(c => c.Nombre));
            Assert.Equivalent(new { Url = "http://127.0.0.1/live/launo.m3u8", Pais = "Spain", Categoria = "General", EPG = "launo", Player = (short)1, Public = true, Visibilidad = true }, ch[0]);
            var paises = await Datos.getPaises();
            Assert.Equal([("Portugal", false), ("Spain", false)], paises.Select(p => (p.Pais, p.Visibilidad)));
            var http = new HttpClient();
            foreach (var p in paises)
                Assert.Equal(File.ReadAllBytes(Path.Combine(Data, p.UrlLogo.TrimStart('/'))), await http.GetByteArrayAsync(p.Logo));
            Assert.Equal((DataUrl("epg/"), true, 10), (Estadisticas.leerServerEPG(), Estadisticas.getEPGAccess(), Estadisticas.leerContAvisoEPGdias()));
            Assert.Equal((1, Server.Settings["urlServer"]), (await Datos.getListaServidor()).Select(s => (s.Preferencia, s.Nombre)).Single());
            Assert.NotEqual(0, Estadisticas.getLastUpdateDB());
        }

        /// <summary>An account's sync imports its backup (channels, lists, EPG sources, visible countries), then the public channels of its countries;
        /// a backup that fails to import shows sync_failed and is not marked updated, so the next sync imports it.</summary>
        [Fact]
        public async Task AccountSyncImportsBackupThenPublicChannels()
        {
            await SignIn("demo", "demo1234");
            Assert.Equal(S("sync_failed"), await With("accounts/demo/backup.xml", s => s.Remove(s.Length / 2), () => { Start<Syncing>(); return Synced(); }));
            Assert.Equal(0L, Preferences.Get("update", 0L));
            Start<Syncing>();
            Assert.Equal(S("sync_done"), await Synced());
            Assert.Equal([("La Uno", true, true, 0), ("Home Cam", false, false, 1), ("Canal Dos", true, false, 0), ("Canal Norte", true, false, 0), ("Canal Sul", true, false, 0), ("Garden Cam", false, false, 1)],
                (await Datos.getCanListas()).Select(c => (c.Nombre, c.Public, c.Favorito, c.IDLista)));
            Assert.Equal(("Home list", DataUrl("lists/home.m3u")), (await Datos.getListas()).Select(l => (l.Nombre, l.Url)).Single());
            Assert.Equal(("Sample guide", DataUrl("epg/guide.xml")), (await Datos.getDbEPG().Table<EPGExterno>().ToListAsync()).Select(e => (e.Name, e.Url)).Single());
            Assert.Equal([("Portugal", true), ("Spain", true)], (await Datos.getPaises()).Select(p => (p.Pais, p.Visibilidad)));
            Assert.Equal(Datos.dateList, Preferences.Get("update", 0L));
        }

        /// <summary>With the API and the server unreachable the screen shows sync_failed and nothing is stored or marked updated.</summary>
        [Fact]
        public async Task UnreachableServerShowsSyncFailed()
        {
            await SignIn("demo", "demo1234");
            Preferences.Set("urlApi", "http://127.0.0.1:1/api/index.php?v");
            Preferences.Set("urlServer", "http://127.0.0.1:1/appTV/");
            Start<Syncing>();
            Assert.Equal(S("sync_failed"), await Synced());
            Assert.Empty(await Datos.getCanListas());
            Assert.Equal(0, Estadisticas.getLastUpdateDB());
        }
    }
}
