using TV_Universal.DataModel;

namespace tvonlineuniv.Tests
{
    public class ServiceTests : AppTest
    {
        static Task<T> WithDevice<T>(string ip, long seen, Func<Task<T>> run) => With("accounts/demo/devices.xml",
            s => s.Replace("</devices>", $"<device><name>N</name><ip>{ip}</ip><code>C</code><lastDate>{seen}</lastDate></device></devices>"), run);

        /// <summary>The stored account is checked; only the right password passes and gives the backup date.</summary>
        [Fact]
        public async Task CheckStatusAccountAcceptsOnlyTheRightPassword()
        {
            Assert.False(await Datos.checkStatusAccount());
            await SignIn("demo", "demo1234");
            Assert.True(await Datos.checkStatusAccount());
            Assert.Equal(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(Data, "accounts/demo/backup.xml"))).ToUnixTimeSeconds(), Datos.dateList);
            await SignIn("demo", "wrong");
            Assert.False(await Datos.checkStatusAccount());
        }

        /// <summary>Finished recordings come from devices seen today that know the user; old devices are not asked.</summary>
        [Fact]
        public async Task GetRecordsGivesFinishedRecordingsOfDevicesSeenToday()
        {
            await SignIn("demo", "demo1234");
            List<ArchivosVideo> r = await WithDevice("localhost", 1600000000, Datos.GetRecords);
            Assert.Equal("Morning news", Assert.Single(r).Alias);
            Assert.Equal("http://127.0.0.1:11003/records/item/news.ts", r[0].NameFile);
            r = await With("config.txt", s => s.Replace("deviceUser=demo", "deviceUser=other"),
                () => WithDevice("127.0.0.1", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Datos.GetRecords));
            Assert.Empty(r);
        }

        /// <summary>The trailer address comes from the service; refused keys give null.</summary>
        [Fact]
        public async Task GetTrailerGivesAddressOrNullWhenKeysRefused()
        {
            Assert.Equal(DataUrl("media/trailer.mp4"), await Datos.getTrailer());
            Assert.Null(await With("config.txt", s => s.Replace("apiKeyB=", "apiKeyB=x"), Datos.getTrailer));
        }

        /// <summary>On a fresh database the seeded server's engine rows are searched by id.</summary>
        [Fact]
        public async Task SearchNeuronalFindsEngineRowById()
        {
            var row = await Datos.SearchNeuronal("http://127.0.0.1/live/launo.m3u8");
            Assert.Equal(("http://127.0.0.1/live/launo-hd.m3u8", 2), (row.Url, row.Pl));
            Assert.Null(await Datos.SearchNeuronal("http://127.0.0.1/none"));
        }
    }
}
