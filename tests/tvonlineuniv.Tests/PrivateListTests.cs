/*
 * Tests private-list syncing. Each test writes a list file under Data, registers its DataUrl
 * address as a Listas row through Add, then calls Sync. Sync runs Datos.ActualizarListaPrivada and
 * reads back that list's CanList rows. Rewriting the same file and syncing again checks that rows
 * are updated or removed rather than appended.
 */
using Newtonsoft.Json.Linq;
using Xamarin.DataModel;
using Xamarin.Essentials;

namespace tvonlineuniv.Tests
{
    public class PrivateListTests : AppTest
    {
        /// <summary>
        /// Overwrites any earlier content, so a second Write to the same path changes what the next
        /// Sync reads.
        /// </summary>
        static void Write(string path, string text) => File.WriteAllText(Path.Combine(Data, path), text);

        async Task<int> Add(string url)
        {
            var l = new Listas { Nombre = "L", Url = url };
            // Creating the table first lets the insert succeed on a fresh database.
            await Datos.getDb().CreateTableAsync<Listas>();
            await Datos.getDb().InsertAsync(l);
            // ID is read from l after the insert, so it must hold the key the database assigned;
            // callers filter CanList rows by it.
            return l.ID;
        }

        async Task<List<CanList>> Sync(int id)
        {
            await Datos.ActualizarListaPrivada();
            // Ordering by ID gives the stable order that Names and the r[0] checks depend on.
            return await Datos.getDb().Table<CanList>().Where(c => c.IDLista == id).OrderBy(c => c.ID).ToListAsync();
        }

        /// <summary>
        /// Compares order and count, so an extra, missing or reordered channel fails.
        /// </summary>
        static void Names(List<CanList> rows, params string[] names) => Assert.Equal(names, rows.Select(c => c.Nombre));

        /// <summary>An XML list adds its channels; the next sync applies a changed URL and drops a removed channel.</summary>
        [Fact]
        public async Task XmlListSyncsChannels()
        {
            // X always holds Cam A at address u; more appends further channel markup.
            static string X(string u, string more) => $"<canales><canal><titulo>Cam A</titulo><url>{u}</url></canal>{more}</canales>";
            Write("lists/pl.xml", X("http://h/a", "<canal><titulo>Cam B</titulo><url>http://h/b</url></canal>"));
            int id = await Add(DataUrl("lists/pl.xml"));
            var r = await Sync(id);
            Names(r, "Cam A", "Cam B");
            Assert.Equal(("http://h/a", "Private"), (r[0].Url, r[0].Categoria));
            // An empty more removes Cam B, so this sync must delete it and move Cam A to a2,
            // leaving one row.
            Write("lists/pl.xml", X("http://h/a2", ""));
            Assert.Equal("http://h/a2", Assert.Single(await Sync(id)).Url);
        }

        /// <summary>An M3U list gives title, logo, category and headers, drops one-letter titles and rtmp unless allowed; changes apply.</summary>
        [Fact]
        public async Task M3uListSyncsChannels()
        {
            // The fixed part holds Alpha with headers after a pipe, R (a one-letter title) and
            // Radio on an rtmp address; more appends further entries.
            static string M(string u, string more) => "#EXTM3U\n#EXTINF:-1 tvg-logo=\"http://h/a.png\" group-title=\"News\" tvg-id=\"x,y\",Alpha\n" + u +
                "|User-Agent=UA&Referer=http://r/\n#EXTINF:-1,R\nhttp://h/r\n#EXTINF:-1,Radio\nrtmp://h/radio\n" + more;
            Write("lists/pl.m3u", M("http://h/a", "#EXTINF:-1,Beta\nhttp://h/b\n"));
            int id = await Add(DataUrl("lists/pl.m3u"));
            var r = await Sync(id);
            Names(r, "Alpha", "Beta");
            Assert.Equal(("http://h/a", "http://h/a.png", "News"), (r[0].Url, r[0].Imagen, r[0].Categoria));
            // Headers are stored in Datos as a JSON array of k/v objects, and joining them with &
            // must rebuild the text after the pipe.
            Assert.Equal("User-Agent=UA&Referer=http://r/", string.Join("&", JArray.Parse(r[0].Datos).Select(h => h["k"] + "=" + h["v"])));
            Write("lists/pl.m3u", M("http://h/a2", ""));
            // With addRtmp set, Radio is now kept, while Beta, absent from the rewritten file, is
            // dropped, giving Alpha then Radio.
            Preferences.Set("addRtmp", true);
            r = await Sync(id);
            Names(r, "Alpha", "Radio");
            Assert.Equal("http://h/a2", r[0].Url);
        }

        /// <summary>A W3U list's stations in nested groups are added with their group; a blocked host is left out.</summary>
        [Fact]
        public async Task W3uListAddsStationsOfNestedGroups()
        {
            // Kids has no stations of its own, only the nested Toons group, so Toon takes its
            // innermost group, Toons, as its category.
            Write("lists/pl.w3u", "{\"name\":\"W\",\"groups\":[{\"name\":\"Films\",\"stations\":[{\"name\":\"Film\",\"url\":\"http://h/f\",\"image\":\"\"}," +
                "{\"name\":\"Bad\",\"url\":\"http://vk.com/x\",\"image\":\"\"}]},{\"name\":\"Kids\",\"groups\":[{\"name\":\"Toons\",\"stations\":[{\"name\":\"Toon\",\"url\":\"http://h/t\",\"image\":\"\"}]}]}]}");
            var r = await Sync(await Add(DataUrl("lists/pl.w3u")));
            Assert.Equal(["Film|Films|http://h/f", "Toon|Toons|http://h/t"], r.Select(c => $"{c.Nombre}|{c.Categoria}|{c.Url}"));
        }

        /// <summary>A OneDrive share's channels join the local list; the next sync applies a changed address.</summary>
        [Fact]
        public async Task OneDriveShareSyncsChannels()
        {
            const string share = "api.onedrive.com/v1.0/shares/demo/root/pl";
            // The shared channel's id and idlista differ from the local list, yet Sync finds it
            // under the local ID, so it is stored under that list.
            static string S(string u) => $"<backup><privadas><canalprivada><alias>S</alias><id>3</id><idlista>5</idlista><nombre>Shared</nombre><url>{u}</url><visibilidad>true</visibilidad><categoria>C</categoria></canalprivada></privadas></backup>";
            Write(share, S("http://h/s"));
            int id = await Add(DataUrl(share));
            var c = Assert.Single(await Sync(id));
            Assert.Equal(("Shared", "http://h/s", "C"), (c.Nombre, c.Url, c.Categoria));
            Write(share, S("http://h/s2"));
            Assert.Equal("http://h/s2", Assert.Single(await Sync(id)).Url);
        }

        /// <summary>DVB-I lists give their DASH services with logos, from the first list address that answers.</summary>
        [Fact]
        public async Task DvbiListsGiveDashServices()
        {
            // Only tv is synced, yet radio's row is checked too, so one sync fills every DVBI
            // list.
            int tv = await Add("DVBI#North Provider#North Channels"), radio = await Add("DVBI#North Provider#North Radio");
            var r = await Sync(tv);
            // North Two has no logo of its own and falls back to /logos/privadas.png.
            Assert.Equal([$"North One|{DataUrl("dash/one/manifest.mpd")}|{DataUrl("logos/one.png")}", $"North Two|{DataUrl("dash/two/manifest.mpd")}|/logos/privadas.png"],
                r.Select(c => $"{c.Nombre}|{c.Url}|{c.Imagen}"));
            Assert.Equal("North FM", Assert.Single(await Datos.getDb().Table<CanList>().Where(c => c.IDLista == radio).ToListAsync()).Nombre);
        }

        /// <summary>A public IPTV list on a fresh database is merged with the seeded servers' metadata; a changed address applies.</summary>
        [Fact]
        public async Task PublicIptvListMergesServerMetadata()
        {
            static string M(string u) => $"#EXTM3U\n#EXTINF:-1 tvg-logo=\"http://h/n.png\" group-title=\"Info\",Open News\n{u}\n#EXTINF:-1 group-title=\"Music\",Open Music\nhttp://h/m\n";
            Write("lists/pl_open.m3u", M("http://h/n"));
            await Datos.AddPublicIPTVlist(DataUrl("lists/pl_open.m3u"), "OpenTV");
            // Sync(1) relies on the public list getting ID 1 on the fresh database.
            var r = await Sync(1);
            // Open News takes the server's category News over the file's Info, along with EPG,
            // logo, country and player 1. Open Music has no match and keeps its group, a null EPG,
            // the default logo and player 0.
            Assert.Equal(["Open News|News|opennews|/logos/opennews.png|Spain|1|http://h/n", "Open Music|Music|null|/logos/privadas.png||0|http://h/m"],
                r.Select(c => $"{c.Nombre}|{c.Categoria}|{c.EPG}|{c.Imagen}|{c.Pais}|{c.Player}|{c.Url}"));
            Write("lists/pl_open.m3u", M("http://h/n2"));
            Assert.Equal("http://h/n2", (await Sync(1))[0].Url);
        }

        /// <summary>Setting canList.Imagen raises PropertyChanged named "Imagen".</summary>
        [Fact]
        public void CanListImagenRaisesImagen()
        {
            var c = new canList();
            string n = null;
            c.PropertyChanged += (_, e) => n = e.PropertyName;
            c.Imagen = "x";
            Assert.Equal("Imagen", n);
        }
    }
}
