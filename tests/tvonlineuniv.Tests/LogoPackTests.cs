/*
 * Tests icon packs stored through Datos. Pictures come from zip archives or single picked files,
 * and each is written as a file in File_Android's private icon folder with a row tied to its pack
 * id. The tests cover repeated names, unreadable archives, and uploading to and deleting from the
 * OneDrive test drive after a real sign-in. Shown reads the stub's message log, which keeps
 * earlier tests' messages, so the tests compare only the messages added after a count taken at the
 * start.
 */
using System.IO.Compression;
using TV_Universal;
using TVOnlineSpain;
using Xamarin.Essentials;
using Xamarin.Helpers;

namespace tvonlineuniv.Tests
{
    public class LogoPackTests : AppTest
    {
        const string Repeated = "dialog: Some icons already exist and were skipped";
        const string FileError = "dialog: The icon file could not be read";

        static ZipArchive Zip(params (string Name, string Text)[] files)
        {
            // The archive is written into a MemoryStream that leaveOpen keeps alive. The stream is
            // then rewound and reopened in read mode, which is the form Datos receives.
            var ms = new MemoryStream();
            using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var (name, text) in files)
                    using (var w = new StreamWriter(z.CreateEntry(name).Open())) w.Write(text);
            ms.Position = 0;
            return new ZipArchive(ms);
        }

        static FileResult Picked(string name, string text)
        {
            // Each picked file gets its own new temp folder, so the same name can be picked again
            // without overwriting an earlier pick.
            var f = Path.Combine(Directory.CreateTempSubdirectory("picked").FullName, name);
            File.WriteAllText(f, text);
            return new FileResult(f);
        }

        static string Icon(string name) => File_Android.Instance.rutaIconPrivado(name);
        static string Drive(string name) => Path.Combine(Data, "drive", "icons", name);
        static string Read(Func<string, string> path, params string[] names) => string.Concat(names.Select(n => File.ReadAllText(path(n))));
        static string[] Shown => Android.App.Application.Messages;
        async Task<string[]> Packs() => (await Datos.ReadPacksFotos()).Select(p => p.IDPaquete).Order().ToArray();
        async Task<string[]> Names(string pack) => (await Datos.ReadFotosFromPack(pack)).Select(l => l.NameFile).Order().ToArray();
        async Task<string[]> Pending(string pack) => (await Datos.ReadFotosFromPackPendingUpload(pack)).Select(l => l.NameFile).Order().ToArray();

        /// <summary>Offline, a zip's pictures and a picked file become icon files and rows that are listed, marked and deleted.</summary>
        [Fact]
        public async Task PacksAreImportedListedMarkedAndDeleted()
        {
            // notes.txt is not a picture, so it produces neither a file nor a row, while .png,
            // .jpg and .bmp are all accepted.
            await Datos.SaveNewPackageFotos(Zip(("a.png", "A"), ("b.jpg", "B"), ("notes.txt", "T")), "pack");
            await Datos.SaveNewFotos(Picked("c.bmp", "C"), "pack");
            await Datos.SaveNewFotos(Picked("o.png", "O"), "other");
            Assert.StartsWith(Personal, Icon("a.png"));
            Assert.Equal("ABCO", Read(Icon, "a.png", "b.jpg", "c.bmp", "o.png"));
            Assert.False(File.Exists(Icon("notes.txt")));
            Assert.Equal(new[] { "other", "pack" }, await Packs());
            Assert.Equal(new[] { "a.png", "b.jpg", "c.bmp" }, await Names("pack"));
            var a = (await Datos.ReadFotosFromPack("pack")).Single(l => l.NameFile == "a.png");
            // A freshly imported icon is local and not yet on OneDrive. Marking a as uploaded
            // leaves b and c as the pending ones.
            Assert.True(a.isLocal && !a.isOnedrive);
            a.isOnedrive = true;
            Assert.True(await Datos.UpdateFotoFromPack(a));
            Assert.Equal(new[] { "b.jpg", "c.bmp" }, await Pending("pack"));
            Assert.True(await Datos.DeleteFotoFromPack("b.jpg"));
            Assert.False(File.Exists(Icon("b.jpg")));
            Assert.Equal(new[] { "a.png", "c.bmp" }, await Names("pack"));
            Assert.True(await Datos.DeleteFotosFromPack("pack"));
            Assert.Equal(new[] { "other" }, await Packs());
            // Deleting the pack removed its remaining files, so only the icon from the other pack
            // is left in the folder.
            Assert.Equal(new[] { Icon("o.png") }, Directory.GetFiles(Path.GetDirectoryName(Icon("o.png"))));
        }

        /// <summary>Icons whose file exists are kept and not added again, with the iconsrepeated dialog; an unreadable zip shows iconfilererror.</summary>
        [Fact]
        public async Task RepeatedIconsAreKeptAndReported()
        {
            // Messages logged before this count are skipped in the check at 816.
            int n = Shown.Length;
            await Datos.SaveNewPackageFotos(Zip(("a.png", "old")), "first");
            // a.png already exists, so it is skipped and keeps "old", while d.png is added. The
            // picked a.png at 812 is skipped in the same way, and its pack "third" gets no row at
            // all. The disposed archive at 814 cannot be read, which shows the file error and
            // leaves no "fourth" pack.
            await Datos.SaveNewPackageFotos(Zip(("a.png", "new"), ("d.png", "D")), "second");
            await Datos.SaveNewFotos(Picked("a.png", "picked"), "third");
            var z = Zip(("e.png", "E"));
            z.Dispose();
            await Datos.SaveNewPackageFotos(z, "fourth");
            Assert.Equal(new[] { Repeated, Repeated, FileError }, Shown.Skip(n));
            Assert.Equal("old", File.ReadAllText(Icon("a.png")));
            Assert.Equal(new[] { "first", "second" }, await Packs());
            Assert.Equal(new[] { "a.png" }, await Names("first"));
            Assert.Equal(new[] { "d.png" }, await Names("second"));
        }

        /// <summary>After a real sign-in, imported icons go to the drive and are marked, a refused upload stays pending until the next, and deletes remove them there.</summary>
        [Fact]
        public async Task SignedInIconsAreUploadedAndDeletedOnDrive()
        {
            Assert.False(Estadisticas.leerOneDrive());
            // Clearing these values makes Until wait for this sign-in's login URL rather than one
            // left over from an earlier test.
            AuthenticationHelper.code = AuthenticationHelper.urlLogin = null;
            var login = nube.login();
            await Until(() => AuthenticationHelper.urlLogin != null);
            // The test posts the user code with approval, as a user approving the sign-in would.
            // The login task then completes with true and turns the OneDrive setting on.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["user_code"] = AuthenticationHelper.code, ["approve"] = "true" });
            Assert.True((await new HttpClient().PostAsync(AuthenticationHelper.urlLogin, form)).IsSuccessStatusCode);
            Assert.True(await login);
            Assert.True(Estadisticas.leerOneDrive());
            var token = await SecureStorage.GetAsync("tokenOneDrive");
            // With the token replaced, the upload fails, so lp-c.png stays pending and never
            // reaches the drive.
            await SecureStorage.SetAsync("tokenOneDrive", "revoked");
            await Datos.SaveNewFotos(Picked("lp-c.png", "C"), "cloud");
            Assert.Equal(new[] { "lp-c.png" }, await Pending("cloud"));
            Assert.False(File.Exists(Drive("lp-c.png")));
            await SecureStorage.SetAsync("tokenOneDrive", token);
            // With the token restored, this import uploads the two new icons and also the pending
            // lp-c.png, which gives "ABC" on the drive.
            await Datos.SaveNewPackageFotos(Zip(("lp-a.png", "A"), ("lp-b.png", "B")), "cloud");
            Assert.Empty(await Pending("cloud"));
            Assert.Equal("ABC", Read(Drive, "lp-a.png", "lp-b.png", "lp-c.png"));
            Assert.True(await Datos.DeleteFotoFromPack("lp-a.png"));
            Assert.False(File.Exists(Drive("lp-a.png")));
            Assert.True(File.Exists(Drive("lp-b.png")));
            Assert.True(await Datos.DeleteFotosFromPack("cloud"));
            Assert.False(File.Exists(Drive("lp-b.png")) || File.Exists(Drive("lp-c.png")));
        }
    }
}
