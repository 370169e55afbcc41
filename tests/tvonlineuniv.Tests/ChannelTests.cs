/*
 * Tests channel storage in Datos and the update rules in Utilidades, with each test starting from
 * the state AppTest sets up. Seed creates the CanList table and inserts the rows in the order
 * given, and the tests rely on that order producing IDs 1, 2, 3 and so on. Rows are identified by
 * Alias, which C also copies into Nombre.
 */
using TV_Universal;
using tvonlineuniv.Service;
using Xamarin.DataModel;
using Xamarin.Essentials;

namespace tvonlineuniv.Tests
{
    public class ChannelTests : AppTest
    {
        static CanList C(string alias, string cat = "", string pais = "", bool pub = false, int lista = 0) =>
            new CanList { Nombre = alias, Alias = alias, Categoria = cat, Pais = pais, Public = pub, IDLista = lista };

        async Task Seed(params CanList[] rows)
        {
            await Datos.getDb().CreateTableAsync<CanList>();
            await Datos.getDb().InsertAllAsync(rows);
        }

        static string[] Aliases(IEnumerable<CanList> l) => l.Select(c => c.Alias).ToArray();

        /// <summary>getCanListas gives every channel in ID order; the search matches alias, category or country.</summary>
        [Fact]
        public async Task ChannelsComeInIdOrderAndSearchMatchesAliasCategoryOrCountry()
        {
            await Seed(C("Uno", "News", "Spain"), C("Dos", "Sports", "France"), C("Tres", "Kids", "Portugal"), C("Cuatro", "Music", "Italy"));
            var all = await Datos.getCanListas();
            Assert.Equal(["Uno", "Dos", "Tres", "Cuatro"], Aliases(all));
            Assert.Equal([1, 2, 3, 4], all.Select(c => c.ID));
            // "port" matches Dos through its category "Sports" and Tres through its country
            // "Portugal". The second match shows that the search ignores case, and "uatr" shows
            // that it also matches inside a word.
            Assert.Equal(["Dos", "Tres"], Aliases(await Datos.getCanListasSearch("port")));
            Assert.Equal(["Cuatro"], Aliases(await Datos.getCanListasSearch("uatr")));
            Assert.Empty(await Datos.getCanListasSearch("zz"));
        }

        /// <summary>getCanPublicas gives the public channels, and with ask only those of list -1.</summary>
        [Fact]
        public async Task PublicChannelsAndWithAskOnlyThoseOfListMinusOne()
        {
            await Seed(C("Mine", lista: -1), C("Pub", pub: true, lista: -1), C("Shared", pub: true, lista: 3));
            // Mine is left out because it is not public. With ask set, Shared drops out too,
            // because it belongs to list 3 and not to list -1.
            Assert.Equal(["Pub", "Shared"], Aliases(await Datos.getCanPublicas()));
            Assert.Equal(["Pub"], Aliases(await Datos.getCanPublicas(ask: true)));
        }

        /// <summary>optimizarPosicionCanales renumbers the channels 1..n in their order, closing gaps.</summary>
        [Fact]
        public async Task OptimizarPosicionCanalesClosesIdGaps()
        {
            await Seed(C("A"), C("B"), C("C", "News", "Spain", true, 2), C("D"), C("E"));
            // This deletes A and D, which leaves IDs 2, 3 and 5. Renumbering gives B, C and E the
            // IDs 1, 2 and 3, and the last assertion checks that C's other fields moved with it.
            await Datos.getDb().DeleteAsync<CanList>(1);
            await Datos.getDb().DeleteAsync<CanList>(4);
            await Datos.optimizarPosicionCanales();
            var all = await Datos.getCanListas();
            Assert.Equal(["B", "C", "E"], Aliases(all));
            Assert.Equal([1, 2, 3], all.Select(c => c.ID));
            Assert.Equivalent(new { Nombre = "C", Categoria = "News", Pais = "Spain", Public = true, IDLista = 2 }, all[1]);
        }

        /// <summary>getPaises gives an unsaved Spain while the table is empty; updatePaises replaces the table; AskPaisesServidor joins the visible ones.</summary>
        [Fact]
        public async Task PaisesDefaultReplaceAndAskJoinsVisible()
        {
            Assert.Equal("Spain", Assert.Single(await Datos.getPaises()).Pais);
            // The Spain entry from getPaises was only returned, and no row was written to the
            // table.
            Assert.Equal(0, await Datos.getDb().Table<Paises>().CountAsync());
            await Datos.updatePaises([new Paises { Pais = "Spain", Visibilidad = true }, new Paises { Pais = "Chile", Visibilidad = true }]);
            // The second call replaces the first entirely, so Spain and Chile are gone. Italy
            // keeps the default Visibilidad of false, so it is listed by getPaises but left out of
            // the '#' joined string. Both results come in alphabetical order.
            await Datos.updatePaises([new Paises { Pais = "Portugal", Visibilidad = true }, new Paises { Pais = "Italy" }, new Paises { Pais = "France", Visibilidad = true }]);
            Assert.Equal(["France", "Italy", "Portugal"], (await Datos.getPaises()).Select(p => p.Pais));
            Assert.Equal("France#Portugal", await Datos.AskPaisesServidor());
        }

        /// <summary>updateRecientes keeps the four newest, newest first; a channel seen before only gets a new time.</summary>
        [Fact]
        public async Task RecientesKeepFourNewestAndRefreshASeenChannel()
        {
            await Datos.getDb().CreateTableAsync<CanListRecently>();
            // These are four rows with Tiempo values 1 to 4. Adding n pushes out r1, the oldest,
            // and the list is ordered newest first.
            await Datos.getDb().InsertAllAsync(Enumerable.Range(1, 4).Select(i => new CanListRecently { Nombre = "r" + i, Alias = "r" + i, Tiempo = i }));
            await Datos.updateRecientes(C("n", "News", "Spain", true, -1));
            var rec = await Datos.getCanRecientes();
            Assert.Equal(["n", "r4", "r3", "r2"], Aliases(rec));
            Assert.Equivalent(new { Nombre = "n", Categoria = "News", Pais = "Spain", Public = true, IDLista = -1 }, rec[0]);
            // The pause makes r3's refreshed time later than n's even if times are kept in whole
            // seconds, so r3 moves to the front without adding a fifth row.
            await Task.Delay(1100);
            await Datos.updateRecientes(C("r3"));
            Assert.Equal(["r3", "n", "r4", "r2"], Aliases(await Datos.getCanRecientes()));
        }

        /// <summary>ShouldUpdate holds while the list date differs from the stored one; ShouldSyncPublic gives -1 under a day since the last update, else now.</summary>
        [Fact]
        public async Task UpdateRulesOnEachSide()
        {
            // With no "update" preference stored, any list date counts as new. Once 5 is stored, 5
            // no longer counts as new, but 6 does.
            Assert.True(Utilidades.ShouldUpdate(5));
            Preferences.Set("update", 5L);
            Assert.False(Utilidades.ShouldUpdate(5));
            Assert.True(Utilidades.ShouldUpdate(6));
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // 86390 seconds is ten seconds short of a day (86400), so -1 is expected. At exactly
            // 86400 the current time is returned, and the two-second range allows for the clock
            // moving during the call.
            Estadisticas.setLastUpdateDB(now - 86390);
            Assert.Equal(-1, await Utilidades.ShouldSyncPublic());
            Estadisticas.setLastUpdateDB(now - 86400);
            Assert.InRange(await Utilidades.ShouldSyncPublic(), now, now + 2);
        }
    }
}
