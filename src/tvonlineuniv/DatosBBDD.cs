/*
 * Keeps the app's channel catalogue in a local SQLite file and fills it from several remote
 * sources through one lazily created shared instance. Account calls post a JSON body with the a
 * and b fields, the method name, the app version and the credentials to an endpoint read from
 * preferences. checkStatusAccount stores the server's list date in dateList, which syncInformation
 * then uses to decide whether to download the backup XML and rebuild every table with
 * saveXMLBackup. ActualizarListaPublica tries the stored servers in preference order, merges the
 * first usable public XML and then refreshes the private lists, which ActualizarListaPrivada
 * routes by URL form to the XML, M3U, W3U, OneDrive share, DVB-I or IPTV merge. Each merge matches
 * incoming channels to stored rows by name, inserts new ones, updates changed ones and deletes
 * stored rows it no longer receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using tvonlineuniv.Service;
using TV_Universal;
using TV_Universal.DataModel;
using TV_Universal.DataModel.DVBI;
using TVOnlineSpain;
using Xamarin.DataModel;
using Xamarin.Essentials;
using static Android.Views.ViewGroup;

namespace tvonlineuniv
{
    /// <summary>
    /// Gateway between the screens, the remote services and the SQLite files. Many of its methods
    /// catch every exception and report failure as null, false or an empty list, so callers must
    /// check the result rather than expect an exception.
    /// </summary>
    class DatosBBDD
    {
        /// <summary>
        /// Sent as "v" in every API body, appended as "?v=" to server URLs through getVersion, and
        /// compared with the server's version_movil value by Estadisticas.NuevaVersion.
        /// </summary>
        static String versionapp = "4.0.0.0";
        /// <summary>
        /// Backing field of Instance; null until the first read of Instance creates the object.
        /// </summary>
        private static DatosBBDD item;
        /// <summary>
        /// Sent as the "a" field of every API request; b below is sent as "b".
        /// </summary>
        private const string a = "API_KEY_A_PLACEHOLDER";
        private const string b = "API_KEY_B_PLACEHOLDER";
        /// <summary>
        /// Read from the "urlApi" preference on every use, so changing that preference redirects
        /// the next call without a restart; the default applies only while the preference is unset.
        /// </summary>
        private static string url => Preferences.Get("urlApi", "https://api.tvservice.example/index.php?v");
        private bool errorLogos;
        /// <summary>
        /// Cached connection to canales.sqlite, filled by the first successful getDb and shared by
        /// every table method except the EPG ones, which open EPG.sqlite through getDbEPG.
        /// </summary>
        private SQLiteAsyncConnection _getdb;
        internal CanList canal;
        internal ArchivosVideo video;
        /// <summary>
        /// Server list date, parsed from "dat" of a successful "menu" reply in checkStatusAccount.
        /// It stays 0 until that call succeeds; syncInformation passes it to
        /// Utilidades.ShouldUpdate and saves it to the "update" preference after an import.
        /// </summary>
        internal long dateList;
        /// <summary>
        /// Cache for SearchNeuronal: null before the first load, replaced by
        /// ActualizarListaNeuronal, and reloaded when null or when dateUpdate is more than a day
        /// old.
        /// </summary>
        private List<RowLogic> listaRemota;
        private bool updateIP = true;
        /// <summary>
        /// One client reused for the API posts (trailer, menu, listx, devicesx); the device, list
        /// download and registry calls create their own clients.
        /// </summary>
        private HttpClient http = new HttpClient();
        /// <summary>
        /// Time of the last successful load of listaRemota. Starting at DateTime.MinValue makes the
        /// first SearchNeuronal see the cache as more than a day old.
        /// </summary>
        private DateTime dateUpdate = DateTime.MinValue;
        /// <summary>
        /// Returns the single instance, creating it on the first read; every later read returns
        /// that same object and therefore the same cached connection and caches.
        /// </summary>
        public static DatosBBDD Instance
        {
            get
            {
                if (item == null)
                {
                    item = new DatosBBDD();
                }
                return item;
            }
        }
        static Boolean subirOnedrive = false;
        internal static Boolean bajarOnedrive = true;

        /// <summary>
        /// Asks the API for method "trailer" with empty credentials. The result is the "dat" text
        /// when the reply's status reads "true"; a non-success HTTP code, a false status,
        /// unparsable JSON or a missing field all give null.
        /// </summary>
        public async Task<String> getTrailer()
        {
            try
            {
                StringContent content = new StringContent(new JObject()
                {
                    ["a"] = a,
                    ["b"] = b,
                    ["m"] = "trailer",
                    ["u1"] = "",
                    ["u2"] = "",
                    ["v"] = versionapp
                }.ToString(), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await this.http.PostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                {
                    return null;

                }
                string res = await response.Content.ReadAsStringAsync();
                JObject json = JObject.Parse(res);
                // The status token is turned to text and lower-cased, so a JSON true (text "True")
                // and a string "true" both pass, while any other value reads as failure.
                if (json["status"].ToString().ToLower().Equals("true"))
                {
                    return json["dat"].ToString();
                }
                else
                {
                    return null;
                }
            }catch(Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks an account with the API method "menu". Explicit credentials are used only when
        /// both are given; otherwise the stored "user" and "pass" are read, and a missing one
        /// returns false without any request.
        /// </summary>
        public async Task<bool> checkStatusAccount(String user = null, String pass = null)
        {
            try
            {
                JObject json = new JObject();
                json["a"] = a;
                json["b"] = b;
                json["m"] = "menu";
                json["v"] = versionapp;
                // If only one of user and pass is passed, both are ignored and the stored pair is
                // used instead.
                if (user != null && pass != null)
                {
                    json["u1"] = user;
                    json["u2"] = pass;
                }
                else
                
                {
                    user = await SecureStorage.GetAsync("user");
                    pass = await SecureStorage.GetAsync("pass");
                    if (user == null || pass == null)
                    {
                        return false;
                    }

                    json["u1"] = user;
                    json["u2"] = pass;
                }
                StringContent content = new StringContent(json.ToString(), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await this.http.PostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                {
                    return false;

                }
                string res = await response.Content.ReadAsStringAsync();
                json = JObject.Parse(res);
                if (json["status"].ToString().ToLower().Equals("true"))
                {
                    // long.Parse runs before the assignment, so a "dat" that is not a whole number
                    // throws into the catch, returns false and leaves dateList unchanged.
                    dateList = long.Parse(json["dat"].ToString());
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the full backup ("listx") and imports it with saveXMLBackup. It returns true
        /// with no request when Utilidades.ShouldUpdate(dateList) says nothing changed, so
        /// checkStatusAccount must have set dateList first for the check to see the server's date.
        /// </summary>
        public async Task<bool> syncInformation()
        {
            // With dateList still 0 the decision rests entirely on Utilidades.ShouldUpdate's
            // handling of 0.
            if (!Utilidades.ShouldUpdate(dateList))
            {
                return true;
            }
            try
            {
                JObject json = new JObject();
                json["a"] = a;
                json["b"] = b;
                json["m"] = "listx";
                json["v"] = versionapp;
                json["u1"] = await SecureStorage.GetAsync("user");
                json["u2"] = await SecureStorage.GetAsync("pass");
                StringContent content = new StringContent(json.ToString(), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await this.http.PostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                {
                    return false;

                }
                string res = await response.Content.ReadAsStringAsync();

                // The update date is stored only after the backup import has succeeded, so a failed
                // import is tried again on the next sync.
                if (!await saveXMLBackup(res))
                {
                    return false;
                }
                // The saved date is the one from checkStatusAccount, not anything read from this
                // reply; Estadisticas.setLastUpdateDB is given 0 here, whereas
                // ActualizarListaPublica passes its askShould value.
                Preferences.Set("update", dateList);
                Estadisticas.setLastUpdateDB(0);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the API for the account's devices ("devicesx") and returns the raw reply body,
        /// which ProcesarDevices parses as XML; any failure returns null.
        /// </summary>
        public async Task<string> findDevices()
        {
            try
            {
                JObject json = new JObject();
                json["a"] = a;
                json["b"] = b;
                json["m"] = "devicesx";
                json["v"] = versionapp;
                json["u1"] = await SecureStorage.GetAsync("user");
                json["u2"] = await SecureStorage.GetAsync("pass");
                StringContent content = new StringContent(json.ToString(), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await this.http.PostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                {
                    return null;

                }
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens an async SQLite connection to the named file in the Personal special folder; the
        /// true argument is sqlite-net's storeDateTimeAsTicks flag.
        /// </summary>
        private SQLiteAsyncConnection GetConnection(String archivo)
        {
            return new SQLiteAsyncConnection(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), archivo), true);
        }

        /// <summary>
        /// Returns the cached canales.sqlite connection, opening it on first use.
        /// </summary>
        public SQLiteAsyncConnection getDb()
        {
            if (this._getdb != null)
            {
                return this._getdb;
            }
            else
            {
                SQLiteAsyncConnection db_aux = null;
                try
                {
                    db_aux = this.GetConnection("canales.sqlite");
                }
                catch (Exception e)
                {

                }
                // When opening threw, null is cached, so the next call tries to open again;
                // meanwhile callers receive null and fail on their first database call.
                this._getdb = db_aux;
                return db_aux;
            }
            
        }

        /// <summary>
        /// Rebuilds the channel, list, external EPG and country tables from a backup XML. An empty
        /// string returns false. Public channels that already exist by name keep their saved URL,
        /// alias, category and logo and take the new ID, visibility, country and favourite flag;
        /// private channels are taken whole from the XML. The result is true once channels, lists
        /// and EPG sources are written, even if the country step fails.
        /// </summary>
        public async Task<bool> saveXMLBackup(String datos)
        {
            if (datos.Equals(""))
            {
                return false;
            }

            try
            {
                // Everything up to the drop below only reads, so a failure before it returns false
                // with every table unchanged; a failure after it leaves the tables as far as they
                // had been rebuilt.
                SQLiteAsyncConnection db = this.getDb();
                XDocument xmlpre = XDocument.Parse(datos);
                var publicas = from xml2 
                               in xmlpre.Descendants("canalpublica")
                               select xml2;
                await db.CreateTableAsync<CanList>().ConfigureAwait(false);
                // Saved public rows are read before the table is dropped so their user-edited
                // fields can be carried into lista_final.
                List < CanList > publicasGuardadas = await db.QueryAsync<CanList>("select * from CanList Where Public==1 order by ID asc").ConfigureAwait(false);
                List<CanList> lista_final = new List<CanList>();

                foreach (var element in publicas)
                {
                    // nombre, id and visibilidad are required: a missing element makes Element
                    // return null and .Value throw, and text that Convert cannot read throws too;
                    // either ends the whole import with false.
                    String nombre = element.Element("nombre").Value;
                    String id = element.Element("id").Value;
                    String visibilidad = element.Element("visibilidad").Value;
                    // Optional values start at their defaults; a missing pais keeps "Unknown", and
                    // a missing or non-boolean fav keeps false because each failed read is caught.
                    String pais = "Unknown";
                    Boolean fav = false;
                    try
                    {
                        pais = element.Element("pais").Value;
                    }catch(Exception e)
                    {

                    }
                    try
                    {
                        fav = Convert.ToBoolean(element.Element("fav").Value);
                    }catch (Exception e)
                    {

                    }
                    Boolean isExists = false;
                    // Only the first saved public row with the same name is reused; two XML
                    // entries with one name both reuse that same row.
                    for (int i = 0; i < publicasGuardadas.Count; i++)
                    {
                        if (publicasGuardadas[i].Public == true)
                        {
                            if (publicasGuardadas[i].Nombre.Equals(nombre))
                            {
                                // A reused row takes the new ID, visibility, country and favourite
                                // flag; Alias, Url, Categoria, Imagen and the other fields keep
                                // their saved values.
                                publicasGuardadas[i].ID = Convert.ToInt32(id);
                                publicasGuardadas[i].Visibilidad = Convert.ToBoolean(visibilidad);
                                publicasGuardadas[i].Pais = pais;
                                publicasGuardadas[i].Favorito = fav;
                                lista_final.Add(publicasGuardadas[i]);
                                isExists = true;
                                break;
                            }
                        }
                        
                    }

                    
                    // These optional fields are read for every element but only used when no saved
                    // row matched; EPG defaults to the text "null" and the type to "tv".
                    String categoria = "";
                    String imagen = "";
                    String tipo = "tv";
                    String datosX = "";
                    String epg = "null";
                    String url = "";
                    try
                    {
                        categoria = element.Element("categoria").Value;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        imagen = element.Element("imagen").Value;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        tipo = element.Element("tipo").Value;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        datosX = element.Element("datos").Value;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        epg = element.Element("epg").Value;
                    }
                    catch (Exception e)
                    {


                    }
                    try
                    {
                        url = element.Element("url").Value;
                    }
                    catch (Exception e)
                    {

                    }
                    // A new public row shows its name as alias, starts with list 0 and player 0,
                    // and uses the image for both Imagen and UrlLogo.
                    if (!isExists)
                    {
                        lista_final.Add(new CanList()
                        {
                            ID = Convert.ToInt32(id),
                            Visibilidad = Convert.ToBoolean(visibilidad),
                            Pais = pais,
                            Nombre = nombre,
                            Alias = nombre,
                            Public = true,
                            Categoria = categoria,
                            Datos = datosX,
                            EPG = epg,
                            Favorito = fav,
                            IDLista = 0,
                            Imagen = imagen,
                            Player = 0,
                            Tipo = tipo,
                            Url = url,
                            UrlLogo = imagen
                        });
                    }
                    
                }

                var privadas = from xml2
                               in xmlpre.Descendants("canalprivada")
                               select xml2;

                // Private channels are never matched against saved rows; alias, id, idlista,
                // nombre, url and visibilidad are required, and a missing one fails the whole
                // import before any table is dropped.
                foreach (var element in privadas)
                {
                    CanList can = new CanList();
                    can.Alias = element.Element("alias").Value;
                    can.ID = Convert.ToInt32(element.Element("id").Value);
                    can.IDLista = Convert.ToInt32(element.Element("idlista").Value);
                    can.Nombre = element.Element("nombre").Value;
                    can.Url = element.Element("url").Value;
                    can.Visibilidad = Convert.ToBoolean(element.Element("visibilidad").Value);
                    can.Public = false;
                    try
                    {
                        can.Categoria = element.Element("categoria").Value;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        // A missing fav leaves Favorito at the CanList default, unlike the text
                        // fields below, which get explicit fallbacks.
                        can.Favorito = Convert.ToBoolean(element.Element("fav").Value);
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        can.Imagen = element.Element("imagen").Value;
                    }
                    catch (Exception e){
                        can.Imagen = "";
                    }
                    try
                    {
                        can.Pais = element.Element("pais").Value;
                    }
                    catch (Exception e)
                    {
                        can.Pais = "Unknown";
                    }
                    try
                    {
                        can.Tipo = element.Element("tipo").Value;
                    }
                    catch (Exception e)
                    {
                        can.Tipo = "tv";
                    }
                    try
                    {
                        can.Datos = element.Element("datos").Value;
                    }
                    catch (Exception e)
                    {
                        can.Datos = "";
                    }
                    try
                    {
                        can.EPG = element.Element("epg").Value;
                    }
                    catch (Exception e)
                    {
                        can.EPG = "null";
                    }
                    lista_final.Add(can);
                }
                // Dropping and recreating the table before the bulk insert replaces every stored
                // channel, so a channel absent from this backup disappears.
                await db.DropTableAsync<CanList>().ConfigureAwait(false);
                await db.CreateTableAsync<CanList>().ConfigureAwait(false);
                await db.InsertAllAsync(lista_final);
                // The list table is replaced the same way; each list is inserted with the ID read
                // from the XML.
                await db.DropTableAsync<Listas>().ConfigureAwait(false);
                await db.CreateTableAsync<Listas>().ConfigureAwait(false);
                var listas = from xml2
                               in xmlpre.Descendants("lista")
                               select xml2;
                // Maps each list's position in document order, counted from 1, to the ID the XML
                // gave it. Example: lists with IDs 7 and 12 give {1: 7, 2: 12}, and the loop below
                // moves channels from IDLista 7 to 1 and from 12 to 2.
                Dictionary<int, int> adaptacion = new Dictionary<int, int>();
                foreach (var element in listas)
                {
                    Listas lista = new Listas();
                    lista.ID = Convert.ToInt32(element.Element("id").Value);
                    lista.Nombre =element.Element("nombre").Value;
                    lista.Url = element.Element("url").Value;
                    adaptacion.Add(adaptacion.Count+1, lista.ID);                    
                    await db.InsertAsync(lista).ConfigureAwait(false);
                }
                // Runs after all channels are inserted, rewriting IDLista in place one mapping at
                // a time in ascending position order.
                foreach(KeyValuePair<int, int> keyValuePair in adaptacion)
                {
                    await db.QueryAsync<CanList>("update CanList set IDLista='" + keyValuePair.Key + "' where IDLista='" + keyValuePair.Value + "'").ConfigureAwait(false);
                }
                // External EPG sources live in their own file, EPG.sqlite, and are replaced
                // entirely by the "listasepg" entries, whose nombre and url are required.
                SQLiteAsyncConnection dbepg = this.getDbEPG();

                await dbepg.DropTableAsync<EPGExterno>().ConfigureAwait(false);
                await dbepg.CreateTableAsync<EPGExterno>().ConfigureAwait(false);

                var epgitems = from xml2
                         in xmlpre.Descendants("listasepg")
                         select xml2;
                foreach (var element in epgitems)
                {
                    EPGExterno epgExterno = new EPGExterno();
                    epgExterno.Name = element.Element("nombre").Value;
                    epgExterno.Url = element.Element("url").Value;
                    await dbepg.InsertAsync(epgExterno).ConfigureAwait(false);
                }
                // The country step has its own catch, so a failure here still lets the import
                // report success.
                try
                {
                    await db.CreateTableAsync<Paises>().ConfigureAwait(false);
                    var Lista_paises = await db.QueryAsync<Paises>("select * from Paises order by Pais asc").ConfigureAwait(false);
                    // Listado de paises
                    var paises = from xml2
                         in xmlpre.Descendants("paises")
                         select xml2;
                    List<String> listaPaisesActivo = new List<string>();
                    // Each listed country is made visible: a stored hidden one is updated, and an
                    // unknown one is inserted visible with the default logo.
                    foreach (var element in paises)
                    {
                        String nombrePais = element.Element("pais").Value;
                        listaPaisesActivo.Add(nombrePais);
                        bool isExist = false;
                        foreach (var pais in Lista_paises)
                        {
                            if (pais.Pais.Equals(nombrePais))
                            {
                                if (!pais.Visibilidad)
                                {
                                    pais.Visibilidad = true;
                                    await db.UpdateAsync(pais).ConfigureAwait(false);
                                }
                                isExist = true;
                                break;
                            }
                        }
                        // The check uses the list read before this loop, so a country named twice
                        // in the XML reaches the insert twice.
                        if (!isExist)
                        {
                            try
                            {
                                Paises pa = new Paises();
                                pa.Pais = nombrePais;
                                pa.Visibilidad = true;
                                pa.Logo = @"ms-appdata:///local/spain.png";
                                pa.UrlLogo = "spain.png";
                                await db.InsertAsync(pa).ConfigureAwait(false);
                            }
                            catch (Exception e)
                            {
                                // If the insert throws, an update by name sets that country
                                // visible instead, and its error is ignored as well.
                                try
                                {
                                    await db.QueryAsync<Paises>("update Paises set Visibilidad=1 where Pais=?", nombrePais).ConfigureAwait(false);
                                }catch(Exception ee) { }
                            }
                        }
                    }
                    // Stored countries not named in the backup are hidden, not deleted; countries
                    // inserted above are not in this older list and are left alone.
                    foreach (var pais in Lista_paises)
                    {
                        Boolean find = false;
                        foreach (string paisNombre in listaPaisesActivo)
                        {
                            if (pais.Pais.Equals(paisNombre))
                            {
                                find = true;
                            }
                        }
                        if (!find)
                        {
                            if (pais.Visibilidad)
                            {
                                pais.Visibilidad = false;
                                await db.UpdateAsync(pais);
                            }
                        }
                    }

                }
                catch(Exception e) { }
                // Fin lista paises
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns every stored channel ordered by ID. The table is created first, so on a fresh
        /// database the result is an empty list instead of an error.
        /// </summary>
        public async Task<List<CanList>> getCanListas()
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            return await db.QueryAsync<CanList>("select * from CanList order by ID asc").ConfigureAwait(false);
        }

        /// <summary>
        /// Finds channels whose alias, category or country contains the given text. The values are
        /// bound as parameters; SQLite LIKE ignores ASCII case, % and _ in the text act as
        /// wildcards, and a null name becomes "%%", which matches every non-null value.
        /// </summary>
        public async Task<List<CanList>> getCanListasSearch(String name)
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            return await db.QueryAsync<CanList>("select * from CanList WHERE Alias LIKE ? OR Categoria LIKE ? OR Pais LIKE ? order by ID asc", "%" + name + "%", "%" + name + "%", "%" + name + "%").ConfigureAwait(false);
        }

        /// <summary>
        /// Turns base64 text into a UTF-8 string; input that is not valid base64 throws
        /// FormatException. The public XML stores channel URLs this way.
        /// </summary>
        public String Base64Decode(String base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Renumbers channels to 1..n in their current ID order and rewrites the table only when
        /// some ID changes. Example: IDs 1, 2, 5 become 1, 2, 3, then the table is dropped,
        /// recreated and refilled.
        /// </summary>
        public async Task optimizarPosicionCanales()
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            List<CanList> canales = await db.QueryAsync<CanList>("select * from CanList order by ID asc").ConfigureAwait(false);
            Boolean needReload = false;
            // IDs are compared with positions after sorting, so any gap or duplicate makes
            // needReload true.
            for (int i = 0; i < canales.Count; i++)
            {
                if (canales[i].ID != i + 1)
                {
                    canales[i].ID = i + 1;
                    if (!needReload)
                    {
                        needReload = true;
                    }
                }
            }
            // The rewrite drops the table first, so rows exist only as the in-memory list until
            // InsertAllAsync finishes.
            if (needReload)
            {
                await db.DropTableAsync<CanList>().ConfigureAwait(false);
                await db.CreateTableAsync<CanList>().ConfigureAwait(false);
                await db.InsertAllAsync(canales);
            }
        }

        /// <summary>
        /// Reads the account's devices from findDevices into DevicesForWeb objects. A null or
        /// malformed reply ends in the outer catch and returns null; an empty device list returns
        /// an empty list.
        /// </summary>
        public async Task<List<DevicesForWeb>> ProcesarDevices()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                
                string datos = await this.findDevices();
                
                // A failed findDevices yields null here, which LoadXml rejects, so the method
                // returns null.
                doc.LoadXml(datos);
                XmlNodeList devices = doc.GetElementsByTagName("device");
                List<DevicesForWeb> lista = new List<DevicesForWeb>();
                foreach (XmlElement dv in devices)
                {
                    try
                    {
                        DevicesForWeb device = new DevicesForWeb();
                        device.Name = dv.SelectSingleNode("name").InnerText;
                        device.Ip = dv.SelectSingleNode("ip").InnerText;
                        device.Code = dv.SelectSingleNode("code").InnerText;
                        // A device missing any of name, ip, code or lastDate, or with a lastDate
                        // that is not a whole number, is dropped silently by the inner catch.
                        device.LastDate = long.Parse(dv.SelectSingleNode("lastDate").InnerText);
                        lista.Add(device);
                    }
                    catch (Exception e)
                    {

                    }

                }
                return lista;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the recordings a device serves on port 11003 from its JSON array of items. The
        /// HTTP status is not checked: an error body that is not a JSON array throws and the result
        /// is null.
        /// </summary>
        internal async Task<List<ArchivosVideo>> getRecordsFromDevice(String device)
        {
            try
            {
                HttpClient client = new HttpClient();
                // The device value is put directly into the host part of the address, so it must
                // be a bare host or IP.
                HttpResponseMessage response = await client.GetAsync("http://" + device + ":11003/records/items");
                string res = await response.Content.ReadAsStringAsync();
                JArray json = JArray.Parse(res);
                List<ArchivosVideo> lista = new List<ArchivosVideo>();
                // Each recording's NameFile becomes a full download address: this base plus the
                // item's "File" value.
                String url = "http://" + device + ":11003/records/item/";
                foreach (JToken a in json)
                {
                    ArchivosVideo archivo = new ArchivosVideo();
                    archivo.Alias = a["Alias"].ToString();
                    archivo.NameFile = url + a["File"].ToString();
                    // Both flags compare the token's text with "true", case-sensitive.
                    archivo.isLive = a["IsLive"].ToString().Equals("true");
                    archivo.isPublic = a["IsPublic"].ToString().Equals("true");
                    
                    // Items marked live are left out, so the list holds finished recordings only.
                    if (!archivo.isLive)
                    {
                        lista.Add(archivo);
                    }
                }
                return lista;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Probes a device with the stored user name and reports true only when the reply body
        /// matches the expected marker text exactly; any error, including the timeout, gives false.
        /// </summary>
        internal async Task<bool> getLoginDeviceRemote(String device)
        {
            try
            {
                HttpClient client = new HttpClient();
                // The timeout is 1200 milliseconds, so an unreachable device costs at most about
                // 1.2 seconds per probe.
                client.Timeout = new TimeSpan(0, 0, 0, 0, 1200);
                HttpResponseMessage response = await client.GetAsync("http://" + device + ":11003/test/" + await SecureStorage.GetAsync("user"));
                string res = await response.Content.ReadAsStringAsync();
                // The comparison is exact and case-sensitive; extra whitespace in the reply makes
                // the probe fail.
                if (res.Equals("TV Online Univ"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Gathers recordings from every device seen in the last day that passes
        /// getLoginDeviceRemote. If the device list is null the foreach throws and the list
        /// gathered so far is returned, which is empty at that point.
        /// </summary>
        public async Task<List<ArchivosVideo>> GetRecords()
        {
            List<ArchivosVideo> lista = new List<ArchivosVideo>();
            try
            {
                List<DevicesForWeb> lista_devices = await this.ProcesarDevices();
                // The cutoff is the epoch time of one day ago. Example: if now is 1,000,086,400
                // the cutoff is 1,000,000,000, so a device with lastDate 999,990,000 is skipped.
                long now = Utilidades.ToEpochTime(DateTime.Now.AddDays(-1));
                foreach(DevicesForWeb device in lista_devices)
                {
                    // Devices are tried one after another, so each silent device adds its probe
                    // timeout to the total wait.
                    if (device.LastDate > now)
                    {
                        if (await this.getLoginDeviceRemote(device.Ip))
                        {
                            List<ArchivosVideo> temp = await this.getRecordsFromDevice(device.Ip);
                            if (temp != null)
                            {
                                lista.AddRange(temp);                                
                            }
                        }
                    }
                    
                }
                return lista;
            }
            catch (Exception e)
            {
                return lista;
            }
        }

        /// <summary>
        /// Looks up the cached entry whose Id equals url, reloading the cache first when it is null
        /// or more than a day old. Passing null or "" only refreshes the cache, which is how
        /// ActualizarListaPublica uses it.
        /// </summary>
        internal async Task<RowLogic> SearchNeuronal(String url)
        {
            try
            {
                // A load where every server failed leaves an empty list and an old dateUpdate, so
                // every later call tries to reload again.
                if (listaRemota == null || DateTime.Now.Subtract(dateUpdate).TotalDays > 1)
                {
                    await this.ActualizarListaNeuronal();
                }
                if (listaRemota == null)
                {
                    return null;
                }
                if (url != null && !url.Equals(""))
                {
                    // First throws when no entry has that Id; the catch turns that into null, as
                    // it does for a missing cache.
                    return listaRemota.Where(x => x.Id.Equals(url)).First();
                }
                else
                {
                    return null;
                }
            }
            catch(Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Fills listaRemota from the first server whose engine reply deserializes to a non-null
        /// list, trying servers in preference order.
        /// </summary>
        private async Task ActualizarListaNeuronal()
        {
            // The cache is replaced by an empty list before loading, so after a complete failure
            // it is empty rather than null and searches find nothing.
            listaRemota = new List<RowLogic>();
            if (listaRemota.Count != 0)
            {
                return;
            }
            try
            {
                List<Servidores> lista = await this.getListaServidor();
                // An empty server table is seeded here, and the seeded servers are read again.
                if (lista.Count == 0)
                {
                    await this.InicializarApp();
                    lista = await this.getListaServidor();
                }
                // A server that throws or returns null moves the loop to the next one; dateUpdate
                // changes only on success.
                foreach (Servidores s in lista)
                {
                    var peticion = new Uri(s.Nombre.Replace("http", "https").Replace("/appTV/", "/engine/") + "?v=" + this.getVersion());
                    try
                    {
                        listaRemota = JsonConvert.DeserializeObject<List<RowLogic>>(await Utilidades.WebPostNeuronal(peticion));
                        
                        if (listaRemota != null)
                        {
                            dateUpdate = DateTime.Now;
                            return;
                        }
                    }catch(Exception e) { }
                }
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Opens a new connection to EPG.sqlite on each call, unlike getDb, which caches its
        /// connection; null is returned if opening throws.
        /// </summary>
        public SQLiteAsyncConnection getDbEPG()
        {
            SQLiteAsyncConnection db_aux = null;
            try
            {
                db_aux = this.GetConnection("EPG.sqlite");
            }
            catch (Exception e)
            {

            }
            return db_aux;
        }

        

        /// <summary>
        /// Refreshes the public catalogue and then the private lists. When
        /// Utilidades.ShouldSyncPublic returns -1 only the private lists are refreshed; otherwise
        /// servers are tried in preference order until ActualizarListaPublicaBBDD returns true.
        /// Every path ends with SearchNeuronal(null) so the lookup cache is refreshed too. The
        /// result is true when a public merge succeeded, or when the private-only path finished.
        /// </summary>
        public async Task<Boolean> ActualizarListaPublica()
        {
            try
            {
                this.errorLogos = false;
                Boolean servidorFinal = false;
                // Zero or more means a public sync is due; a positive value is also stored with
                // setLastUpdateDB once a server succeeds.
                long askShould = await Utilidades.ShouldSyncPublic();
                if (askShould != -1)
                {
                    List<Servidores> lista = await this.getListaServidor();
                    if (lista.Count == 0)
                    {
                        await this.InicializarApp();
                        lista = await this.getListaServidor();
                    }
                    // The countries sent with each request are the visible ones from
                    // AskPaisesServidor, joined with "#".
                    foreach (Servidores s in lista)
                    {
                        // Only the request address gets "https"; the image address passed to the
                        // merge below keeps the server's original scheme.
                        var peticion = new Uri(s.Nombre.Replace("http", "https") + "?v=" + this.getVersion());
                        XmlDocument doc = new XmlDocument();
                        try
                        {
                            String web = await Utilidades.WebPost(await this.AskPaisesServidor(), peticion);
                            doc.LoadXml(web);
                            // ActualizarListaPrivada runs after every public attempt that did not
                            // throw, even when the merge returned false, so the private lists may
                            // be refreshed more than once.
                            servidorFinal = await this.ActualizarListaPublicaBBDD(doc, s.Nombre + "?v=" + this.getVersion());
                            await this.ActualizarListaPrivada();
                        }
                        catch (Exception e)
                        {

                        }
                        // A successful server ends the loop; servers further down the list are not
                        // contacted.
                        if (servidorFinal)
                        {
                            if (askShould > 0)
                            {
                                Estadisticas.setLastUpdateDB(askShould);
                            }
                            break;
                        }
                    }
                    if (servidorFinal)
                    {
                        await SearchNeuronal(null);
                        return true;
                    }
                    else
                    {
                        await SearchNeuronal(null);
                        return false;
                    }
                }
                else
                {
                    // The private-only path reports true as soon as ActualizarListaPrivada
                    // returns, since that method catches its own per-list failures.
                    try
                    {
                        await this.ActualizarListaPrivada();
                        await SearchNeuronal(null);
                        return true;
                    }catch(Exception e)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                await SearchNeuronal(null);
                return false;
            }
        }

        /// <summary>
        /// Applies a public server XML to local settings and tables in this order: version check,
        /// server list, EPG settings, countries, EPG listing and channels. It returns false when
        /// there is no "servidor" element or when the channel step throws; a missing version_movil
        /// throws out to the caller.
        /// </summary>
        public async Task<Boolean> ActualizarListaPublicaBBDD(XmlDocument xml, String urlservidorImagen)
        {
            // An empty tag list returns null from its indexer, so a reply without version_movil
            // throws NullReferenceException here, before anything is stored.
            Estadisticas.NuevaVersion(xml.GetElementsByTagName("version_movil")[0].InnerText, versionapp);// Estadisticas de nueva versión
            // Tags are read as flat lists across the whole document and paired by index: the i-th
            // "nombre" belongs to the i-th "servidor". Any other element using one of these tag
            // names shifts every pairing after it.
            XmlNodeList Servidor = xml.GetElementsByTagName("servidor");// Actualizar lista de servidores
            if(Servidor.Count == 0)
            {
                return false;
            }
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<Servidores>().ConfigureAwait(false);            
            List<Servidores> Lista_servidores = await db.QueryAsync<Servidores>("select * from Servidores order by preferencia asc").ConfigureAwait(false);
            Boolean needDelete = false;
            // id is read but the server rows store only the name and the position.
            XmlNodeList nombre = xml.GetElementsByTagName("nombre");
            XmlNodeList id = xml.GetElementsByTagName("id");
            
            
            // The stored servers are rebuilt when any position differs in name or in preference.
            // Example: stored [A(1), B(2)] and XML [A, C] differ at position 2, so the table
            // becomes A=1, C=2.
            for (int i = 0; i < Servidor.Count; i++)
            {
                if (i < Lista_servidores.Count)
                {
                    if (!Lista_servidores[i].Nombre.Equals(nombre[i].InnerText) || Lista_servidores[i].Preferencia != (i+1))
                    {
                        needDelete = true;
                    }
                }
                else
                {
                    //necesitas borrar los datos antiguos
                    needDelete = true;
                }
            }
            // A shorter server list in the XML also forces the rebuild, since the loop above only
            // checks positions the XML has.
            if(Servidor.Count != Lista_servidores.Count)
            {
                needDelete = true;
            }
            // The rebuild drops the table before inserting; an insert that throws is skipped,
            // leaving that server out.
            if (needDelete)
            {
                await db.DropTableAsync<Servidores>().ConfigureAwait(false);
                await db.CreateTableAsync<Servidores>().ConfigureAwait(false);
                for(int i = 0; i < Servidor.Count; i++)
                {
                    Servidores servi = new Servidores();
                    servi.Nombre = nombre[i].InnerText;
                    servi.Preferencia = i + 1;
                    try
                    {
                        await db.InsertAsync(servi).ConfigureAwait(false);
                    }catch(Exception e) { }
                }
            }
            //Fin servidor

            //EPG Servidor
            XmlNodeList ServerEPG = xml.GetElementsByTagName("ServerEPG");
            // The EPG server address is stored only when it is new or changed; a reply without
            // ServerEPG stores null.
            if (ServerEPG.Count > 0)
            {
                if (Estadisticas.leerServerEPG() == null)
                {
                    Estadisticas.updateServerEPG(ServerEPG[0].InnerText);
                }
                else if (!(Estadisticas.leerServerEPG().Equals(ServerEPG[0].InnerText)))
                {
                    Estadisticas.updateServerEPG(ServerEPG[0].InnerText);
                }
            }
            else
            {
                Estadisticas.updateServerEPG(null);
            }   
            
            // Only the exact text "1" grants EPG access; any other text or a missing tag turns it
            // off, and the setting is written only when it changes.
            XmlNodeList epgaccess = xml.GetElementsByTagName("epgaccess");
            if (epgaccess.Count > 0)
            {
                if (epgaccess[0].InnerText.Equals("1"))
                {
                    if (!Estadisticas.getEPGAccess())
                    {
                        Estadisticas.setEPGAccess(true);
                    }
                }
                else
                {
                    if (Estadisticas.getEPGAccess())
                    {
                        Estadisticas.setEPGAccess(false);
                    }
                }
            }
            else
            {
                if (Estadisticas.getEPGAccess())
                {
                    Estadisticas.setEPGAccess(false);
                }
            }


            // The EPG notice interval comes from the first notificacionesepg element.
            XmlNodeList notificacionesepg = xml.GetElementsByTagName("notificacionesepg");
            if (notificacionesepg.Count > 0)
            {
                try
                {
                    // Example: text "10" stores 10 when it differs from the stored value.
                    var dia = Int32.Parse(notificacionesepg[0].InnerText);
                    if (dia != Estadisticas.leerContAvisoEPGdias())
                    {
                        Estadisticas.updateContAvisoEPGdias(dia);
                    }
                }catch(Exception e)
                {
                    // Text that is not an integer stores 20.
                    Estadisticas.updateContAvisoEPGdias(20);
                }
            }
            else
            {
                // A reply without notificacionesepg stores 15.
                Estadisticas.updateContAvisoEPGdias(15);
            }
            //FIN EPG SERVIDOR
            
            // PAISES
            XmlNodeList paises = xml.GetElementsByTagName("Paises");
            // Country entries are paired by index: the i-th "Paises" goes with the i-th "Pais" and
            // "PaisLogo", and the count of "Paises" drives the loop.
            XmlNodeList pais = xml.GetElementsByTagName("Pais");
            XmlNodeList paislogo = xml.GetElementsByTagName("PaisLogo");
            await db.CreateTableAsync<Paises>();
            List<Paises> lista_Paises = await db.QueryAsync<Paises>("select * from Paises order by Pais asc").ConfigureAwait(false);
            List<Paises> listaSubirPais = new List<Paises>();
            // Each country is matched by exact name against the stored rows read just above.
            for (int i = 0; i < paises.Count; i++)
            {
                Paises aa = null;
                for(int a = 0; a < lista_Paises.Count; a++)
                {
                    if (pais[i].InnerText.Equals(lista_Paises[a].Pais))
                    {
                        aa = lista_Paises[a];
                        break;
                    }
                }
                // A new country starts hidden, and its Logo is a full image-service address built
                // from the logo name and the server address.
                if (aa == null)
                {
                    aa = new Paises();
                    aa.Pais = pais[i].InnerText;
                    aa.UrlLogo = paislogo[i].InnerText;
                    aa.Logo = this.PeticionesImageners2(aa.UrlLogo, urlservidorImagen);
                    aa.Visibilidad = false;
                    listaSubirPais.Add(aa);
                }else
                {
                    // When the logo name changed, both the name and the built address are written.
                    if (!aa.UrlLogo.Equals(paislogo[i].InnerText))
                    {
                        aa.UrlLogo = paislogo[i].InnerText;
                        aa.Logo = this.PeticionesImageners2(aa.UrlLogo, urlservidorImagen);
                        try
                        {
                            await db.QueryAsync<Paises>("update Paises set Logo=?, UrlLogo=? where Pais=?", aa.Logo, aa.UrlLogo, aa.Pais).ConfigureAwait(false);
                        }
                        catch (Exception e) { }
                    }else if (aa.Logo.Equals(aa.UrlLogo))
                    {
                        // When Logo still equals the bare logo name, it was never turned into a
                        // service address, so it is built now.
                        aa.Logo = this.PeticionesImageners2(aa.UrlLogo, urlservidorImagen);
                        try
                        {
                            await db.QueryAsync<Paises>("update Paises set Logo=? where Pais=?", aa.Logo, aa.Pais).ConfigureAwait(false);
                        }
                        catch (Exception e) { }
                    }

                }
            }
            try
            {
                // New countries are inserted in one transaction; if that throws, none of them are
                // stored.
                if (listaSubirPais.Count != 0)
                {
                    await db.InsertAllAsync(listaSubirPais, true).ConfigureAwait(false);
                }
            }
            catch (Exception e) { }
            // Stored countries missing from the XML are deleted together with every channel whose
            // Pais names them.
            for (int i = 0; i < lista_Paises.Count; i++)
            {
                Paises aa = null;
                for (int a = 0; a < pais.Count; a++)
                {
                    if (lista_Paises[i].Pais.Equals(pais[a].InnerText))
                    {
                        aa = lista_Paises[i];
                        break;
                    }
                }
                // The channel rows go first, then the country row; an error in either is ignored.
                if(aa == null)
                {
                    try
                    {
                        await db.QueryAsync<CanList>("delete from CanList where Pais=?", lista_Paises[i].Pais).ConfigureAwait(false);
                        await db.QueryAsync<Paises>("delete from Paises where Pais=?", lista_Paises[i].Pais).ConfigureAwait(false);
                    }catch(Exception e) { }
                }
            }
            //FIN PAISES


            //EPG Paises
            XmlNodeList EPGpaises = xml.GetElementsByTagName("EPGPaises");
            // EPG listing entries are paired by index across "EPGPaises", "EPGPais" and
            // "EPGCanal"; an entry is identified by its channel and country together.
            XmlNodeList EPGPais = xml.GetElementsByTagName("EPGPais");
            XmlNodeList EPGCanal = xml.GetElementsByTagName("EPGCanal");
            await db.CreateTableAsync<EPGListado>().ConfigureAwait(false);
            List<EPGListado> lista_EPGListado = await db.QueryAsync<EPGListado>("select * from EPGListado order by Pais asc").ConfigureAwait(false);
            List<EPGListado> listaSubirEPGListado = new List<EPGListado>();
            // Only missing channel and country pairs are added; existing rows are never changed
            // here.
            for (int i = 0; i < EPGpaises.Count; i++)
            {
                EPGListado aa = null;
                for (int a = 0; a < lista_EPGListado.Count; a++)
                {
                    if (EPGCanal[i].InnerText.Equals(lista_EPGListado[a].Canal) && EPGPais[i].InnerText.Equals(lista_EPGListado[a].Pais))
                    {
                        aa = lista_EPGListado[a];
                        break;
                    }
                }
                if (aa == null)
                {
                    aa = new EPGListado();
                    aa.Pais = EPGPais[i].InnerText;
                    aa.Canal = EPGCanal[i].InnerText;
                    // A fresh GUID string is the identifier of each new listing row.
                    aa.id = Guid.NewGuid().ToString();
                    listaSubirEPGListado.Add(aa);
                }
            }
            try
            {
                if (listaSubirEPGListado.Count != 0)
                {
                    await db.InsertAllAsync(listaSubirEPGListado, true).ConfigureAwait(false);
                }
            }
            catch (Exception e) { }
            // Deletion checks the country only: a stored row stays while any entry names its
            // country, even if its channel no longer appears.
            for (int i = 0; i < lista_EPGListado.Count; i++)
            {
                EPGListado aa = null;
                for (int a = 0; a < EPGpaises.Count; a++)
                {
                    if (lista_EPGListado[i].Pais.Equals(EPGPais[a].InnerText))
                    {
                        aa = lista_EPGListado[i];
                        break;
                    }
                }
                if (aa == null)
                {
                    try
                    {
                        await db.DeleteAsync(lista_EPGListado[i]);
                    }
                    catch (Exception e) { }
                }
            }
            //FIN EPG

            // Canales
            XmlNodeList canal = xml.GetElementsByTagName("canal");
            // Channel data is paired by index across these tags, so the i-th "titulo", "url",
            // "logo" and the rest all describe the i-th "canal".
            XmlNodeList titulo = xml.GetElementsByTagName("titulo");
            XmlNodeList logo = xml.GetElementsByTagName("logo");
            XmlNodeList url = xml.GetElementsByTagName("url");
            XmlNodeList epg = xml.GetElementsByTagName("epg");
            XmlNodeList player = xml.GetElementsByTagName("player");
            XmlNodeList datosExtra = xml.GetElementsByTagName("datos");
            XmlNodeList catpais = xml.GetElementsByTagName("catpais");
            XmlNodeList cat = xml.GetElementsByTagName("cat");
            XmlNodeList tipo = xml.GetElementsByTagName("tipo");
            List<CanList> Lista_canales = new List<CanList>();
            try
            {
                // Lista_canales holds every row with Public = 1, whichever list it came from; rows
                // still in it after the loop are deleted.
                Lista_canales = await this.getCanPublicas();
                List<CanList> listaSubirPublicas = new List<CanList>();
                List<String> taskLogos = new List<string>();
                Estadisticas.leerVisibilidadAutomaticaPublicos();
                
                // j counts the XML entries already handled; it grows by one on every path through
                // the loop, so it equals i at the start of each pass.
                int j = 0;
                for (int i = 0; i < canal.Count; i++)
                {
                    CanList aa = null;
                    // The scan keeps the last row with the same name unless it meets one whose
                    // player is 1, 2 or 3, or 0 with a URL containing "youtube" or "vimeo", where
                    // it stops. Example: saved rows "X" with player 5 and then player 2 pick the
                    // second.
                    for (int a = 0; a < Lista_canales.Count; a++)
                    {
                        if (titulo[i].InnerText.Equals(Lista_canales[a].Nombre))
                        {
                            aa = Lista_canales[a];
                            if(aa.Datos == null)
                            {
                                aa.Datos = "";
                            }
                            // A matched row with a null Datos gets "" so the comparisons below do
                            // not fail on it.
                            if (aa.Player == 2 || aa.Player == 3 || aa.Player == 1 || (aa.Player == 0 && (aa.Url.Contains("youtube") || aa.Url.Contains("vimeo"))))
                            {
                                break;
                            }
                        }

                    }
                    // New channel: the URL arrives base64 encoded and is decoded before storing.
                    if (aa == null)
                    {
                        aa = new CanList();
                        aa.Nombre = titulo[i].InnerText;
                        aa.Alias = aa.Nombre;
                        aa.Url = url[i].InnerText;
                        aa.Url = this.Base64Decode(aa.Url);
                        aa.UrlLogo = logo[i].InnerText;
                        aa.EPG = epg[i].InnerText;
                        aa.Pais = catpais[i].InnerText;
                        aa.Player = Int16.Parse(player[i].InnerText);
                        aa.Datos = datosExtra[i].InnerText;
                        aa.Categoria = cat[i].InnerText;
                        aa.Tipo = tipo[i].InnerText;
                        aa.Imagen = aa.UrlLogo;
                        aa.Public = true;
                        // Lista_canales shrinks by one for each matched entry. Example: 10 saved
                        // rows with entries 0 and 1 matched leaves 8, so new entry 2 gets ID 8 + 2
                        // = 10.
                        aa.ID = Lista_canales.Count + j;
                        aa.Visibilidad = true;
                        // Only channels with player 1, 2 or 3, or player 0 with a URL containing
                        // "youtube" or "vimeo", are stored; others in the XML are not saved.
                        if (aa.Player == 2 || aa.Player == 3 || aa.Player == 1 || (aa.Player == 0 && (aa.Url.Contains("youtube") || aa.Url.Contains("vimeo"))))
                        {
                            try
                            {
                                listaSubirPublicas.Add(aa);
                            }
                            catch (Exception e) { }
                        }

                    }
                    else
                    {
                        // A null EPG is read as the text "null", the value stored for a channel
                        // without a guide.
                        if (aa.EPG == null)
                        {
                            aa.EPG = "null";
                        }
                        // When every field and the player match, the row is kept as it is and only
                        // removed from the deletion list.
                        if (titulo[i].InnerText.Equals(aa.Nombre) && this.Base64Decode(url[i].InnerText).Equals(aa.Url) && logo[i].InnerText.Equals(aa.UrlLogo) && epg[i].InnerText.Equals(aa.EPG) && catpais[i].InnerText.Equals(aa.Pais)
                            && cat[i].InnerText.Equals(aa.Categoria) && tipo[i].InnerText.Equals(aa.Tipo) && datosExtra[i].InnerText.Equals(aa.Datos))
                        {
                            if (player[i].InnerText.Equals(aa.Player.ToString()))
                            {
                                // A logo whose Imagen still equals UrlLogo is queued in taskLogos;
                                // this happens in both the unchanged and the changed paths.
                                if(aa.UrlLogo == aa.Imagen)
                                {
                                    taskLogos.Add(aa.UrlLogo);
                                }
                                Lista_canales.Remove(aa);
                                j = j + 1;
                                continue;
                            }

                        }
                        // Each differing field gets its own UPDATE by ID; Alias, Visibilidad and
                        // Favorito are never touched, so the user's choices survive.
                        if (!logo[i].InnerText.Equals(aa.UrlLogo))
                        {
                            aa.UrlLogo = logo[i].InnerText;
                            aa.Imagen = aa.UrlLogo;
                            taskLogos.Add(aa.UrlLogo);
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set imagen=?, urlLogo=? where ID='" + aa.ID + "'", aa.Imagen, aa.UrlLogo).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        // The stored URL is compared with the decoded XML value, because rows keep
                        // URLs decoded.
                        if (!this.Base64Decode(url[i].InnerText).Equals(aa.Url))
                        {
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set url=? where ID='" + aa.ID + "'", this.Base64Decode(url[i].InnerText)).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        if (!epg[i].InnerText.Equals(aa.EPG))
                        {
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set EPG=? where ID='" + aa.ID + "'", epg[i].InnerText).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        if (!player[i].InnerText.Equals(aa.Player))
                        {
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set Player=? where ID='" + aa.ID + "'", player[i].InnerText).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        if (!catpais[i].InnerText.Equals(aa.Pais))
                        {
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set Pais=? where ID='" + aa.ID + "'", catpais[i].InnerText).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        if (!datosExtra[i].InnerText.Equals(aa.Datos))
                        {
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set Datos=? where ID='" + aa.ID + "'", datosExtra[i].InnerText).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        if (!cat[i].InnerText.Equals(aa.Categoria))
                        {
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set Categoria=? where ID='" + aa.ID + "'", cat[i].InnerText).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        if (!tipo[i].InnerText.Equals(aa.Tipo))
                        {
                            try
                            {
                                await db.QueryAsync<CanList>("update CanList set Tipo=? where ID='" + aa.ID + "'", tipo[i].InnerText).ConfigureAwait(false);
                            }
                            catch (Exception e) { }
                        }
                        if (aa.UrlLogo == aa.Imagen)
                        {
                            taskLogos.Add(aa.UrlLogo);
                        }
                        // Removing the matched row here means the rows left in Lista_canales after
                        // the loop are those the server no longer lists.
                        Lista_canales.Remove(aa);
                    }
                    // Reached by new and changed entries; unchanged ones incremented j before
                    // their continue.
                    j = j + 1;
                    aa = null;
                    

                }

                // New channels are inserted in one transaction after the loop; if it throws, none
                // are stored.
                try
                {
                    if (listaSubirPublicas.Count != 0)
                    {
                        await db.InsertAllAsync(listaSubirPublicas, true).ConfigureAwait(false);
                    }
                }
                catch (Exception e) { }
                // Remaining saved public rows are deleted one by one by ID, each error ignored.
                for(int i = 0; i < Lista_canales.Count; i++)
                {
                    try
                    {
                        await db.QueryAsync<CanList>("delete from CanList where ID='" + Lista_canales[i].ID+"'").ConfigureAwait(false);
                    }catch(Exception e) { }
                }
                return true;

            }
            catch (Exception e)
            {
                return false;
            }
            
        }
        
        /// <summary>
        /// Refreshes every saved list according to its URL. "file" lists are skipped, public IPTV
        /// lists go to SyncListaIPTV, OneDrive share links, "DVBI#provider#list" entries and plain
        /// URLs each go to their own merge. Each list's failure is caught so the next list still
        /// runs.
        /// </summary>
        public async Task ActualizarListaPrivada()
        {
            List<ServiceListOffering> listDVBI = null;
            List<Listas> lista = await this.getListas();
            
            foreach (Listas privada in lista)
            {
                // A list whose Url is exactly "file" has no remote source and is left unchanged.
                if (privada.Url.Equals("file"))
                {
                    continue;
                }
                // Lists added through AddPublicIPTVlist carry IsPublic and are synced with server
                // metadata instead.
                if (privada.IsPublic == true)
                {
                    await this.SyncListaIPTV(privada);
                    continue;
                }
                try
                {
                    // A share link is downloaded, parsed by saveXMLBackupShare and merged; a null
                    // download or an empty parse leaves that list unchanged.
                    if (privada.Url.Contains("api.onedrive.com"))
                    {
                        
                        String data = await Utilidades.WebShareOneDrive(privada.Url);
                        if(data == null)
                        {
                            continue;
                        }
                        List<CanList> saveBackup = this.saveXMLBackupShare(data);
                        if (saveBackup == null || saveBackup.Count == 0)
                        {
                            continue;
                        }
                        await this.ActualizarListaShareOneDriveBBDD(saveBackup, privada.ID);
                    }else if (privada.Url.Contains("DVBI#"))
                    {
                        // The registry is read at most once per call, on the first DVB-I list;
                        // without a configured registry server listDVBI stays empty and no DVB-I
                        // list matches.
                        if (listDVBI == null)
                        {
                            listDVBI = new List<ServiceListOffering>();
                            String servidorDVBIRegistro = Estadisticas.getServerDVBI();
                            if (servidorDVBIRegistro != null && !servidorDVBIRegistro.Equals(""))
                            {
                                // Every service list of every provider is flattened into listDVBI,
                                // each stamped with its provider's name so the list URL can name
                                // both.
                                var pro = await ServiceDVBI.Instance.GetRegistry(servidorDVBIRegistro);
                                foreach (ProviderOffering proo in pro.ProviderOffering)
                                {
                                    foreach(ServiceListOffering slo in proo.ServiceListOffering)
                                    {
                                        slo.NameBase = proo.Provider.Name.Text;
                                        listDVBI.Add(slo);
                                    }
                                }
                            }
                        }
                        if (listDVBI != null)
                        {
                            // Example: "DVBI#ProvA#Main" gives ["ProvA", "Main"], the provider
                            // name and the service list name. A URL without a second part throws
                            // and the outer catch skips the list.
                            String[] datos_cadena = privada.Url.Replace("DVBI#", "").Split('#');
                            ServiceListOffering disponible = null;
                            foreach(ServiceListOffering dvbi in listDVBI)
                            {
                                // The service list name compared is the first name the offering
                                // gives.
                                if (datos_cadena[1].Equals(dvbi.ServiceListName.First().Text) && datos_cadena[0].Equals(dvbi.NameBase))
                                {
                                    disponible = dvbi;
                                    break;
                                }
                            }
                            if (disponible != null)
                            {
                                ServiceList m3uServices = null;
                                // The list's URIs are tried in order until one returns channels.
                                foreach (ServiceListURI listaUri in disponible.ServiceListURI)
                                {
                                    m3uServices = await ServiceDVBI.Instance.GetChannelsFromListDVBI(listaUri.URI);
                                    if (m3uServices != null)
                                    {
                                        break;
                                    }
                                }
                                if(m3uServices == null)
                                {
                                    continue;
                                }
                                // A list with no service carrying DASH delivery parameters is
                                // skipped, leaving its stored channels untouched.
                                if (m3uServices.Service.Count(x => x.ServiceInstance.DASHDeliveryParameters != null) == 0)
                                {
                                    continue;
                                }
                                try
                                {
                                    
                                    await ActualizarListaDVBIBBDD(m3uServices.Service, privada.ID);// BBDD
                                }
                                catch (Exception e) { }
                                
                            }
                        }

                    }
                    else
                    {
                        // Other URLs are tried as XML first, then as M3U, then as W3U JSON.
                        var peticion = new Uri(privada.Url);
                        XmlDocument xml = new XmlDocument();
                        try
                        {
                            // If the download, the XML parse or the merge throws, xml becomes null
                            // and the M3U path below runs.
                            StreamReader content_xml = new StreamReader(await new HttpClient().GetStreamAsync(peticion));
                            xml.LoadXml(content_xml.ReadToEnd());
                            await ActualizarListaPrivadaBBDD(xml, privada.ID);// BBDD
                        }
                        catch (Exception e)
                        {
                            // The null is the only signal the M3U attempt checks.
                            xml = null;
                        }
                        try
                        {
                            // The M3U attempt downloads the URL again, independently of the XML
                            // attempt.
                            if (xml == null)
                            {
                                // The download and parse run on the thread pool but are awaited,
                                // so lists are still handled one at a time.
                                await Task.Run(async () =>
                                {
                                    Stream content_m3u = new MemoryStream(await new HttpClient().GetByteArrayAsync(peticion));
                                    StreamReader reader = new StreamReader(content_m3u);
                                    try
                                    {
                                        // ParseadorM3U throws FormatException when no M3U header
                                        // is found, which sends control to the W3U attempt.
                                        List<M3U> datos2 = await this.ParseadorM3U(reader);
                                        await ActualizarListaPrivadaM3UBBDD(datos2, privada.ID);// BBDD
                                    }
                                    catch (Exception e)
                                    {
                                        //convertir w3u
                                        try
                                        {
                                            // After M3U parsing fails, the download is read again
                                            // from its start.
                                            content_m3u.Position = 0;
                                            reader.DiscardBufferedData();
                                            // The whole download is parsed as a W3U JSON object
                                            // and turned into the same M3U entries for the same
                                            // merge.
                                            JObject aa = JObject.Parse(await reader.ReadToEndAsync());
                                            ParseW3u parse = new ParseW3u();
                                            parse.readAll(aa);
                                            List<M3U> datos3 = parse.getLista();
                                            await this.ActualizarListaPrivadaM3UBBDD(datos3, privada.ID);// BBDD
                                        }
                                        catch (Exception ee)
                                        {
                                        }
                                    }
                                });
                            }
                        }catch(Exception e) { }
                    }
                }
                catch (Exception ee) { }

            }
        }

        /// <summary>
        /// Merges a private XML list into the channels stored for one list ID. Names pair the rows;
        /// a new name is inserted with private defaults, an existing one only gets its URL updated,
        /// and a stored name missing from the XML is deleted.
        /// </summary>
        public async Task ActualizarListaPrivadaBBDD(XmlDocument xml, int idlista)
        {
            SQLiteAsyncConnection db = this.getDb();
            // "canal", "titulo" and "url" are paired by index across the whole document.
            XmlNodeList canal = xml.GetElementsByTagName("canal");
            XmlNodeList titulo = xml.GetElementsByTagName("titulo");
            XmlNodeList url = xml.GetElementsByTagName("url");
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            // Only the rows of this list are loaded, so names are matched within a single list.
            List<CanList> Lista_canales = await db.QueryAsync<CanList>("select * from CanList where IDLista ='" + idlista.ToString() + "' order by ID asc").ConfigureAwait(false);
            
            List<CanList> subirListaPrivados = new List<CanList>();
            for (int i = 0; i < canal.Count; i++)
            {
                CanList aa = null;
                for (int a = 0; a < Lista_canales.Count; a++)
                {
                    if (titulo[i].InnerText.Equals(Lista_canales[a].Nombre))
                    {
                        aa = Lista_canales[a];
                        break;
                    }
                }
                // A new private channel gets category "Private", the generic private logo, EPG
                // "null", empty data and type "tv".
                if (aa == null)
                {
                    aa = new CanList();
                    aa.Nombre = titulo[i].InnerText;
                    aa.Alias = titulo[i].InnerText;
                    aa.Visibilidad = true;
                    aa.Url = url[i].InnerText;
                    aa.IDLista = idlista;
                    aa.Categoria = "Private";
                    aa.Imagen = "/logos/privadas.png";
                    aa.Public = false;
                    aa.EPG = "null";
                    aa.Datos = "";
                    aa.Tipo = "tv";
                    subirListaPrivados.Add(aa);
                } else
                {
                    // Rows reach here by a name match; the URL is updated when it differs.
                    if (!url[i].InnerText.Equals(aa.Url))
                    {
                        try
                        {
                            await db.QueryAsync<CanList>("update CanList set Url=? where ID='" + aa.ID + "'", url[i].InnerText).ConfigureAwait(false);
                        }
                        catch (Exception e) { }
                    }
                    // Matched rows leave the deletion list; every row still there after the loop
                    // is deleted.
                    Lista_canales.Remove(aa);
                }
                aa = null;
            }

            try
            {
                if(subirListaPrivados.Count != 0)
                {
                    await db.InsertAllAsync(subirListaPrivados, true).ConfigureAwait(false);
                }
            }
            catch(Exception e) { }
            // Each leftover row is deleted by ID, with its error ignored.
            for (int i = 0; i < Lista_canales.Count; i++)
            {
                try
                {
                    await db.QueryAsync<CanList>("delete from CanList where ID='" + Lista_canales[i].ID + "'").ConfigureAwait(false);
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Merges parsed M3U entries into the channels of one list. Entries are matched by title;
        /// new ones are inserted, changed ones are rewritten whole with UpdateAsync, and stored
        /// rows no entry matched are deleted.
        /// </summary>
        public async Task ActualizarListaPrivadaM3UBBDD(List<M3U> datos, int idlista)
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            List<CanList> Lista_canales = await db.QueryAsync<CanList>("select * from CanList where IDLista ='" + idlista.ToString() + "' order by ID asc").ConfigureAwait(false);

            List<CanList> subirListaPrivados = new List<CanList>();
            for (int i = 0; i < datos.Count; i++)
            {

                // rtmp streams are skipped unless the user setting read by leerAddRtmp allows
                // them.
                if (datos[i].getUrl().Contains("rtmp:") && Estadisticas.leerAddRtmp() == false)
                {
                    continue;
                }  
                // Entries whose URL is empty, a single tab or contains a space are skipped;
                // skipped entries also fall to the deletion step if they were stored before.
                if (datos[i].getUrl().Equals("") || datos[i].getUrl().Equals("\t") || datos[i].getUrl().Contains(" "))
                {
                    continue;
                }
                CanList aa = null;
                for (int a = 0; a < Lista_canales.Count; a++)
                {
                    if (datos[i].getTitulo().Equals(Lista_canales[a].Nombre))
                    {
                        aa = Lista_canales[a];
                        break;
                    }
                }
                // A new entry's request headers go into Datos, and its country is "Unknown".
                if (aa == null)
                {
                    aa = new CanList();
                    aa.Nombre = datos[i].getTitulo();
                    aa.Alias = datos[i].getTitulo();
                    aa.Visibilidad = true;
                    aa.Url = datos[i].getUrl();
                    aa.IDLista = idlista;
                    aa.Categoria = datos[i].getCategoria();
                    aa.Imagen = datos[i].getImagen();
                    aa.Public = false;
                    aa.Pais = "Unknown";
                    // Datos holds the JSON header array built by ParseadorM3U, or whatever
                    // getHeaders returns for an entry without headers.
                    aa.Datos = datos[i].getHeaders();
                    aa.EPG = datos[i].getEPG();
                    aa.Tipo = "tv";
                    subirListaPrivados.Add(aa);
                }
                else
                {
                    // The stored row is rewritten when any listed field differs.
                    if (!datos[i].getTitulo().Equals(aa.Nombre) || !datos[i].getCategoria().Equals(aa.Categoria) ||
                        !datos[i].getImagen().Equals(aa.Imagen) || !datos[i].getHeaders().Equals(aa.Datos) || !datos[i].getEPG().Equals(aa.EPG) ||
                            !datos[i].getUrl().Equals(aa.Url))
                    {
                        try
                        {
                            aa.Url = datos[i].getUrl();
                            aa.Categoria = datos[i].getCategoria();
                            aa.Datos = datos[i].getHeaders();
                            aa.EPG = datos[i].getEPG();
                            aa.Imagen = datos[i].getImagen();
                            aa.UrlLogo = datos[i].getImagen();
                            // UpdateAsync writes every column of the row, including the Alias and
                            // Visibilidad it already had.
                            await db.UpdateAsync(aa).ConfigureAwait(false);
                        }
                        catch (Exception e) { }
                    }
                    // Whether or not it changed, the matched row is kept out of the deletion
                    // below.
                    Lista_canales.Remove(aa);
                }
                aa = null;
            }

            try
            {
                if (subirListaPrivados.Count != 0)
                {
                    await db.InsertAllAsync(subirListaPrivados, true).ConfigureAwait(false);
                }
            }
            catch (Exception e) { }
            // Stored rows of this list no entry matched are deleted by ID.
            for (int i = 0; i < Lista_canales.Count; i++)
            {
                try
                {
                    await db.QueryAsync<CanList>("delete from CanList where ID='" + Lista_canales[i].ID + "'").ConfigureAwait(false);
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Merges channels parsed from a shared backup into one local list. An empty input returns
        /// at once and leaves the list untouched; otherwise names pair the rows, new ones are
        /// inserted, changed ones updated and unmatched stored rows deleted.
        /// </summary>
        public async Task ActualizarListaShareOneDriveBBDD(List<CanList> datos, int idlista)
        {
            if (datos.Count == 0)
            {
                return;
            }
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            List<CanList> Lista_canales = await db.QueryAsync<CanList>("select * from CanList where IDLista ='" + idlista.ToString() + "' order by ID asc").ConfigureAwait(false);

            List<CanList> subirListaPrivados = new List<CanList>();
            for (int i = 0; i < datos.Count; i++)
            {
                CanList aa = null;
                for (int a = 0; a < Lista_canales.Count; a++)
                {
                    // Names are compared with Equals on the incoming value, so a channel with a
                    // null name throws out of the method.
                    if (datos[i].Nombre.Equals(Lista_canales[a].Nombre))
                    {
                        aa = Lista_canales[a];
                        break;
                    }
                }
                // A new channel is inserted as parsed, with only its list ID replaced by the local
                // one.
                if (aa == null)
                {
                    datos[i].IDLista = idlista;
                    subirListaPrivados.Add(datos[i]);
                }
                else
                {
                    // A shared channel is rewritten when any of these fields differs; a share leaves
                    // some of them unset, so they are compared null-safe.
                    if (!String.Equals(datos[i].Nombre, aa.Nombre) || !String.Equals(datos[i].Categoria, aa.Categoria) ||
                        !String.Equals(datos[i].Datos, aa.Datos) || !String.Equals(datos[i].EPG, aa.EPG) || !String.Equals(datos[i].UrlLogo, aa.UrlLogo)
                        || !String.Equals(datos[i].Pais, aa.Pais) || !datos[i].Player.Equals(aa.Player) || !String.Equals(datos[i].Tipo, aa.Tipo) || !String.Equals(datos[i].Url, aa.Url))
                    {
                        try
                        {
                            aa.Url=  datos[i].Url;
                            aa.Categoria = datos[i].Categoria;
                            aa.Datos = datos[i].Datos;
                            aa.EPG = datos[i].EPG;
                            if (!String.Equals(aa.UrlLogo, datos[i].UrlLogo))
                            {
                                aa.UrlLogo = datos[i].UrlLogo;
                            }
                            aa.Pais = datos[i].Pais;
                            aa.Player =datos[i].Player;
                            aa.Tipo = datos[i].Tipo;
                            // The whole stored row is written, with the alias and visibility it
                            // already had.
                            await db.UpdateAsync(aa).ConfigureAwait(false);
                        }
                        catch (Exception e) { }
                    }
                    Lista_canales.Remove(aa);
                }
                aa = null;
            }

            try
            {
                if (subirListaPrivados.Count != 0)
                {
                    await db.InsertAllAsync(subirListaPrivados, true).ConfigureAwait(false);
                }
            }
            catch (Exception e) {  }
            // Leftover rows are deleted through DeleteAsync, which uses the row's primary key.
            for (int i = 0; i < Lista_canales.Count; i++)
            {
                try
                {
                    await db.DeleteAsync(Lista_canales[i]).ConfigureAwait(false);
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Merges DVB-I services into the channels of one list. An empty input returns at once;
        /// otherwise services pair with rows by ServiceName, new ones become public rows with
        /// player 6, and stored rows whose service is gone are deleted.
        /// </summary>
        public async Task ActualizarListaDVBIBBDD(List<TV_Universal.DataModel.DVBI.Service> datos, int idlista)
        {
            if (datos.Count == 0)
            {
                return;
            }
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            List<CanList> Lista_canales = await db.QueryAsync<CanList>("select * from CanList where IDLista ='" + idlista.ToString() + "' order by ID asc").ConfigureAwait(false);

            List<CanList> subirListaPrivados = new List<CanList>();
            List<String> urlLogos = new List<string>();
            for (int i = 0; i < datos.Count; i++)
            {
                CanList aa = null;
                for (int a = 0; a < Lista_canales.Count; a++)
                {
                    if (datos[i].ServiceName.Equals(Lista_canales[a].Nombre))
                    {
                        aa = Lista_canales[a];
                        break;
                    }
                }
                // Only new services with a DASH URI are added; the continue below skips the rest,
                // so a service without one is never inserted.
                if (aa == null)
                {
                    aa = new CanList();
                    aa.IDLista = idlista;
                    aa.Nombre = datos[i].ServiceName;
                    aa.Alias = datos[i].ServiceName;
                    aa.Visibilidad = true;
                    if(datos[i].ServiceInstance != null && datos[i].ServiceInstance.DASHDeliveryParameters != null
                        && datos[i].ServiceInstance.DASHDeliveryParameters.UriBasedLocation != null && datos[i].ServiceInstance.DASHDeliveryParameters.UriBasedLocation.URI != null) {
                        aa.Url = datos[i].ServiceInstance.DASHDeliveryParameters.UriBasedLocation.URI;
                    }
                    else
                    {
                        aa.Url = "";
                        // The continue skips the insert; aa is left unused.
                        continue;
                    }
                    // The logo comes from RelatedMaterial's MediaUri when every step of that chain
                    // is present, otherwise the generic private logo with an empty UrlLogo.
                    if (datos[i].RelatedMaterial != null && datos[i].RelatedMaterial.MediaLocator != null
                        && datos[i].RelatedMaterial.MediaLocator.MediaUri != null && datos[i].RelatedMaterial.MediaLocator.MediaUri.Text != null)
                    {
                        aa.Imagen = datos[i].RelatedMaterial.MediaLocator.MediaUri.Text;
                        aa.UrlLogo = datos[i].RelatedMaterial.MediaLocator.MediaUri.Text;
                        urlLogos.Add(aa.UrlLogo);
                    }
                    else
                    {
                        aa.Imagen = "/logos/privadas.png";
                        aa.UrlLogo = "";
                    }
                    aa.Public = true;
                    aa.Pais = "Unknown";
                    aa.Categoria = "Unknown";
                    aa.EPG = "null";
                    aa.Datos = "";
                    aa.Tipo = "tv";
                    // Player 6 is the value every DVB-I row gets.
                    aa.Player = 6;
                    subirListaPrivados.Add(aa);
                }
                else
                {
                    String imagen = null;
                    String urlLogo = null;
                    String urlCanal = null;
                    if (datos[i].RelatedMaterial != null && datos[i].RelatedMaterial.MediaLocator != null
                        && datos[i].RelatedMaterial.MediaLocator.MediaUri != null && datos[i].RelatedMaterial.MediaLocator.MediaUri.Text != null)
                    {
                        imagen = datos[i].RelatedMaterial.MediaLocator.MediaUri.Text;
                        urlLogo = datos[i].RelatedMaterial.MediaLocator.MediaUri.Text;
                    }else
                    {
                        imagen = "/logos/privadas.png";
                        urlLogo = "";
                    }
                    if (datos[i].ServiceInstance != null && datos[i].ServiceInstance.DASHDeliveryParameters != null
                        && datos[i].ServiceInstance.DASHDeliveryParameters.UriBasedLocation != null && datos[i].ServiceInstance.DASHDeliveryParameters.UriBasedLocation.URI != null)
                    {
                        urlCanal = datos[i].ServiceInstance.DASHDeliveryParameters.UriBasedLocation.URI;
                    }else
                    {
                        urlCanal = "";
                    }
                    // && binds tighter than ||, so the update runs when the name differs, when the
                    // stored Imagen equals the new image and the logo URL differs, or when the URL
                    // differs.
                    if (!(datos[i].ServiceName.Equals(aa.Nombre)) || (imagen.Equals(aa.Imagen) && !urlLogo.Equals(aa.UrlLogo) || !urlCanal.Equals(aa.Url)))
                    {
                        try
                        {
                           
                            aa.Url = urlCanal;
                            // The URL is always rewritten, so an existing service that lost its
                            // DASH address is stored with an empty Url; the logo fields change
                            // only when the logo URL differs.
                            if (!aa.UrlLogo.Equals(urlLogo))
                            {
                                aa.Imagen = imagen;
                                aa.UrlLogo = urlLogo;
                                urlLogos.Add(urlLogo);
                            }
                            await db.UpdateAsync(aa).ConfigureAwait(false);
                        }
                        catch (Exception e) { }
                    }
                    // Matched rows are kept out of the deletion below, whether or not they
                    // changed.
                    Lista_canales.Remove(aa);
                }
                aa = null;
            }

            try
            {
                if (subirListaPrivados.Count != 0)
                {
                    await db.InsertAllAsync(subirListaPrivados, true).ConfigureAwait(false);
                }
            }
            catch (Exception e) { }
            for (int i = 0; i < Lista_canales.Count; i++)
            {
                try
                {
                    await db.DeleteAsync(Lista_canales[i]).ConfigureAwait(false);
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Parses M3U text into entries. Each "#EXTINF:" line starts an entry and the next plain
        /// line supplies its URL, with optional headers after a '|'. An entry that never got a URL
        /// is replaced by the next "#EXTINF:" entry.
        /// </summary>
        public async Task<List<M3U>> ParseadorM3U(StreamReader reader)
        {
            List<String[]> listaEPG = new List<string[]>();
            List<M3U> lista = new List<M3U>();
            string linea = "";
            // Lines before the header are ignored. A file without "#EXTM3U" or "#M3U" is not an
            // M3U list and throws.
            while(linea != null && (!linea.Contains("#EXTM3U") && !linea.Contains("#M3U")))
            {
                linea = await reader.ReadLineAsync();
            }
            if (linea != null && (linea.Contains("#EXTM3U") || linea.Contains("#M3U")))
            {
                
                // Reading starts on the line after the header.
                while ((linea = await reader.ReadLineAsync()) != null)
                {
                    if (linea == "")
                    {
                        continue;
                    }
                    // Any line containing "##" is skipped, wherever the "##" appears in it.
                    if (linea.Contains("##"))
                    {
                        continue;
                    }
                    // Example: #EXTINF:-1 tvg-logo="l.png" group-title="News",Channel One gives
                    // title "Channel One", logo "l.png" and category "News".
                    if (linea.Contains("#EXTINF:"))
                    {
                        // The title is the text after the last comma, so a title that itself
                        // contains a comma keeps only its final part.
                        String[] partes = linea.Split(',');
                        M3U entrada = new M3U();
                        String titulo = partes[partes.Length - 1];
                        // Straight quotes and acute accents are removed from the title before it
                        // is stored.
                        titulo = titulo.Replace("'", "").Replace("´", "");
                        // Titles of one character or less are dropped together with their URL
                        // line, which then finds no entry waiting for it.
                        if (titulo.Equals("") || titulo.Equals(" ") || titulo.Length <= 1)
                        {
                            continue;
                        }
                        entrada.setTitulo(titulo);
                        String logo = this.BuscarURLLogo(linea);
                        if (logo != null)
                        {
                            entrada.setImagen(logo);
                        }
                        // The category falls back to tvg-name when there is no group-title.
                        this.getCategoriaM3U(ref entrada, linea);
                        listaEPG.Add(new string[] {entrada.getTitulo(), linea });
                        this.cleanBadData(ref entrada);
                        // An earlier entry that never got a URL is overwritten instead of kept.
                        if (lista.Count != 0)
                        {
                            if (lista[lista.Count - 1].getUrl().Equals(""))
                            {
                                lista[lista.Count - 1] = entrada;
                            }
                            else
                            {
                                lista.Add(entrada);
                            }
                        }
                        else
                        {
                            lista.Add(entrada);
                        }
                        continue;
                    }
                    else if (!linea.Contains("#EXTM3U") && !linea.Contains("#M3U"))
                    {
                        try
                        {
                            // Example: stream.m3u8|User-Agent=X&Referer=Y gives the URL
                            // stream.m3u8 and the headers
                            // [{"k":"User-Agent","v":"X"},{"k":"Referer","v":"Y"}]. Only the text
                            // before the first space becomes the URL.
                            String[] partes = linea.Split('|');
                            String[] partesUrl = partes[0].Split(' ');
                            // A URL line before any entry indexes -1 and throws, and the catch
                            // ignores that line; a URL line after an entry that already has one is
                            // ignored too.
                            if (lista[lista.Count - 1].getUrl().Equals(""))
                            {
                                lista[lista.Count - 1].setUrl(partesUrl[0]);
                                // The URL is already set when headers are parsed, so a pair
                                // without '=' aborts only the headers and keeps the URL.
                                if (partes.Length > 1)
                                {
                                    JArray headers_lista = new JArray();
                                    foreach (string header in partes[1].Split('&'))
                                    {
                                        var kv = header.Split('=');
                                        JObject headers = new JObject();
                                        headers.Add("k", kv[0]);
                                        headers.Add("v", kv[1]);
                                        headers_lista.Add(headers);
                                    }
                                    // Headers are stored as a JSON text array of objects with "k"
                                    // and "v" keys.
                                    lista[lista.Count - 1].setHeaders(headers_lista.ToString());
                                }
                            }
                        }
                        catch (Exception e) { }
                    }
                }
            }
            else
            {
                // Reached when the whole stream ends without a header line; callers use this
                // exception to try other formats.
                throw new FormatException("No M3U header");
            }
            return lista;
        }

        /// <summary>
        /// Returns public channels ordered by ID, or, with ask set, only those whose IDLista is -1.
        /// </summary>
        public async Task<List<CanList>> getCanPublicas(Boolean ask=false)
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            List<CanList> canales = null;
            // This query includes every row with Public = 1, which covers IPTV and DVB-I rows
            // stored as public as well as server channels.
            if (!ask)
            {
                canales = await db.QueryAsync<CanList>("select * from CanList Where Public = 1 order by ID asc").ConfigureAwait(false);
            }
            else
            {
                canales = await db.QueryAsync<CanList>("select * from CanList Where Public = 1  AND IDLista = -1 order by ID asc").ConfigureAwait(false);
            }
            return canales;
        }

        /// <summary>
        /// Returns the stored servers in preference order; when the query throws, the table is
        /// created and the query is run once more.
        /// </summary>
        public async Task<List<Servidores>> getListaServidor()
        {
            SQLiteAsyncConnection db = this.getDb();
            List<Servidores> canales = null;
            try
            {
                canales = await db.QueryAsync<Servidores>("select * from Servidores order by preferencia asc").ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The retry is not caught, so an error on it reaches the caller.
                await db.CreateTableAsync<Servidores>().ConfigureAwait(false);
                canales = await db.QueryAsync<Servidores>("select * from Servidores order by preferencia asc").ConfigureAwait(false);
            }
            return canales;
        }

        /// <summary>
        /// Returns every saved list ordered by ID, creating the table first so a fresh database
        /// gives an empty list.
        /// </summary>
        public async Task<List<Listas>> getListas()
        {
           SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<Listas>().ConfigureAwait(false);
            return await db.QueryAsync<Listas>("select * from Listas order by ID asc").ConfigureAwait(false);
        }
        /// <summary>
        /// Seeds the two default servers with preferences 1 and 2, creates the country and channel
        /// tables and calls Estadisticas.addDiasEPG(2). Callers in this class run it only when the
        /// server table is empty.
        /// </summary>
        public async Task InicializarApp()
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<Servidores>().ConfigureAwait(false);
            Servidores servi = new Servidores();
            // The first server comes from the "urlServer" preference, so it can be changed without
            // changing the code.
            servi.Nombre = Preferences.Get("urlServer", "http://www.tvservice.example/appTV/");
            servi.Preferencia = 1;
            await db.InsertAsync(servi).ConfigureAwait(false);
            servi = new Servidores();
            servi.Nombre = "http://backup.tvservice.example/appTV/";
            servi.Preferencia = 2;
            await db.InsertAsync(servi).ConfigureAwait(false);

            await db.CreateTableAsync<Paises>().ConfigureAwait(false);

            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            
            // Estadisticas.addDiasEPG receives 2 on every seeding.
            Estadisticas.addDiasEPG(2);
        }

        public String getVersion()
        {
            return versionapp;
        }

        /// <summary>
        /// Joins the names of visible countries with "#", in name order. With no stored countries,
        /// getPaises supplies a visible "Spain", so the result is "Spain".
        /// </summary>
        public async Task<String> AskPaisesServidor()
        {
            var lista = await this.getPaises();
            
            String cadena = "";
            // The separator is added whenever any later row exists, visible or not. Example: [A
            // visible, B hidden, C visible] gives "A#C", and [A visible, B hidden] gives "A#".
            for (int i = 0; i < lista.Count; i++)
            {
                if (lista[i].Visibilidad)
                {
                    cadena = cadena + lista[i].Pais;
                    if (i + 1 < lista.Count)
                    {
                        cadena = cadena + "#";
                    }
                }
            }
            return cadena;

        }

        /// <summary>
        /// Returns the stored countries ordered by name.
        /// </summary>
        public async Task<List<Paises>> getPaises()
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<Paises>().ConfigureAwait(false);
            List<Paises> canales = await db.QueryAsync<Paises>("select * from Paises order by Pais asc").ConfigureAwait(false);
            // An empty table yields one visible "Spain" entry that is returned but not stored.
            if(canales.Count == 0)
            {
                canales.Add(new Paises(){ Pais = "Spain", Visibilidad = true, UrlLogo = "/logos/privadas.png", Logo= "/logos/privadas.png" });
            }
            return canales;
        }

        /// <summary>
        /// Replaces the whole country table with the given list, inserted in one transaction.
        /// </summary>
        public async Task updatePaises(List<Paises> lista)
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<Paises>().ConfigureAwait(false);
            // Creating before dropping means the drop never fails on a missing table.
            await db.DropTableAsync<Paises>().ConfigureAwait(false);
            await db.CreateTableAsync<Paises>().ConfigureAwait(false);
            await db.InsertAllAsync(lista, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a logo address on the image service: the server URL with "http:" turned into
        /// "https:", then "&amp;Q=" with the logo name and a fixed Q3 parameter. It expects the
        /// server URL to carry a query already, as the "?v=" address from ActualizarListaPublica
        /// does.
        /// </summary>
        public string PeticionesImageners2(String urlimagen, String urlservidor)
        {
            return urlservidor.Replace("http:", "https:") + "&Q=" + urlimagen + "&Q3=IMAGE_SERVICE_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Points every channel whose UrlLogo equals urlimagen at a service address built with
        /// "https" turned into "http".
        /// </summary>
        public async Task PeticionesImageners2(String urlimagen, String urlservidor, SQLiteAsyncConnection db)
        {
            String ruta = urlservidor.Replace("https", "http") + "&Q=" + urlimagen;
            try
            {
                Boolean askLock = true;
                while (askLock)
                {
                    try
                    {
                        // One UPDATE covers every channel that shares this logo.
                        await db.QueryAsync<CanList>("update CanList set imagen=? where UrlLogo=?", ruta, urlimagen).ConfigureAwait(false);
                        askLock = false;
                    }catch(Exception e)
                    {
                        // An error whose text mentions "locked" repeats the update at once with no
                        // delay or limit; any other error ends the loop.
                        if (e.ToString().Contains("locked"))
                        {
                            askLock = true;
                        }else
                        {
                            askLock = false;
                        }
                    }
                }
                
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Parses a shared backup into private CanList objects without touching the database. Empty
        /// text or any failure, including a missing required field, returns null.
        /// </summary>
        public List<CanList> saveXMLBackupShare(String datos)
        {
            try
            {
                if (datos.Equals(""))
                {
                    return null;
                }
                XmlDocument doc = new XmlDocument();

                doc.LoadXml(datos);
                // Only "canalprivada" children of the first "privadas" element are read; a
                // document without "privadas" throws and the result is null.
                XmlNodeList canalesPrivados = doc.GetElementsByTagName("privadas")[0].SelectNodes("canalprivada");
                List<CanList> lista = new List<CanList>();
                foreach (XmlElement aa in canalesPrivados)
                {
                    CanList can = new CanList();
                    can.Alias = aa.GetElementsByTagName("alias")[0].InnerText;
                    // alias, id, idlista, nombre, url and visibilidad are required; the other
                    // fields are optional with the same defaults as saveXMLBackup, and Player is
                    // not read.
                    can.ID = Convert.ToInt32(aa.GetElementsByTagName("id")[0].InnerText);
                    can.IDLista = Convert.ToInt32(aa.GetElementsByTagName("idlista")[0].InnerText);
                    can.Nombre = aa.GetElementsByTagName("nombre")[0].InnerText;
                    can.Url = aa.GetElementsByTagName("url")[0].InnerText;
                    can.Visibilidad = Convert.ToBoolean(aa.GetElementsByTagName("visibilidad")[0].InnerText);
                    can.Public = false;
                    try
                    {
                        can.Categoria = aa.GetElementsByTagName("categoria")[0].InnerText;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        can.Imagen = aa.GetElementsByTagName("imagen")[0].InnerText;
                    }
                    catch (Exception e)
                    {
                        can.Imagen = "";
                    }
                    try
                    {
                        can.Pais = aa.GetElementsByTagName("pais")[0].InnerText;
                    }
                    catch (Exception e)
                    {
                        can.Pais = "Unknown";
                    }
                    try
                    {
                        can.Tipo = aa.GetElementsByTagName("tipo")[0].InnerText;
                    }
                    catch (Exception e)
                    {
                        can.Tipo = "tv";
                    }
                    try
                    {
                        can.Datos = aa.GetElementsByTagName("datos")[0].InnerText;
                    }
                    catch (Exception e)
                    {
                        can.Datos = "";
                    }
                    try
                    {
                        can.EPG = aa.GetElementsByTagName("epg")[0].InnerText;
                    }
                    catch (Exception e)
                    {
                        can.EPG = "null";
                    }
                    lista.Add(can);

                }
                return lista;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Returns the quoted value of tvg-logo, or else of any logo attribute, from an #EXTINF
        /// line; null when neither appears.
        /// </summary>
        public String BuscarURLLogo(String line)
        {
            try
            {
                var regex = new Regex("tvg-logo=\"([^\"]*)\"");
                if (regex.IsMatch(line))
                {
                    return regex.Matches(line)[0].Groups[1].Value;
                }
                // This looser pattern also matches names that end in "logo", such as tvg-logo; it
                // is reached only when the first pattern found nothing.
                var regex2 = new Regex("logo=\"([^\"]*)\"");
                if (regex2.IsMatch(line))
                {
                    return regex2.Matches(line)[0].Groups[1].Value;
                }
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Sets the entry's category from group-title, or else from tvg-name; when neither is
        /// present the category is left as it was.
        /// </summary>
        private void getCategoriaM3U(ref M3U a, String line)
        {
            try
            {
                var regex = new Regex("group-title=\"([^\"]*)\"");
                if (regex.IsMatch(line))
                {
                    a.setCategoria(regex.Matches(line)[0].Groups[1].Value);
                }
                else
                {

                    // With no group-title, the channel's tvg-name serves as its category.
                    var regex2 = new Regex("tvg-name=\"([^\"]*)\"");
                    if (regex2.IsMatch(line))
                    {
                        a.setCategoria(regex2.Matches(line)[0].Groups[1].Value);
                    }

                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Removes accents and non-ASCII characters from the category, EPG and title of an entry.
        /// </summary>
        private void cleanBadData(ref M3U data)
        {
            // FormD splits accented letters into base letter and mark, and the pattern drops
            // everything outside U+0020 to U+007F. Example: "Añejo" becomes "Anejo", and
            // characters with no ASCII base disappear.
            data.setCategoria(Regex.Replace(data.getCategoria().Normalize(NormalizationForm.FormD), @"[^\u0020-\u007F]", ""));
            data.setEPG(Regex.Replace(data.getEPG().Normalize(NormalizationForm.FormD), @"[^\u0020-\u007F]", ""));
            data.setTitulo(Regex.Replace(data.getTitulo().Normalize(NormalizationForm.FormD), @"[^\u0020-\u007F]", ""));
        }

        /// <summary>
        /// Saves an IPTV list marked IsPublic; its Nombre is later posted to the servers by
        /// SyncListaIPTV to fetch channel metadata.
        /// </summary>
        public async Task AddPublicIPTVlist(String url, String nombre)
        {
            SQLiteAsyncConnection db = this.getDb();
            Listas laLista = new Listas();
            laLista.Url = url;
            laLista.IsPublic = true;
            laLista.Nombre = nombre;
            await db.CreateTableAsync<Listas>().ConfigureAwait(false);
            await db.InsertAsync(laLista).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads an IPTV M3U list, overlays server metadata matched by channel name and merges
        /// the result into the list's stored channels. Any failure leaves the list unchanged.
        /// </summary>
        private async Task SyncListaIPTV(Listas lista)
        {
            try
            {
                // The download goes through WebRequest rather than the shared HttpClient.
                var request = WebRequest.Create(lista.Url);
                var response = await request.GetResponseAsync();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                List<M3U> datos2 = await this.ParseadorM3U(reader);
                List<canList> datosFromServer = null;
                // Server metadata is requested only when the list has a name; the name is posted
                // as the request body.
                if (lista.Nombre != null)
                {
                    List<Servidores> lista_servidores = await this.getListaServidor();
                    if (lista_servidores.Count == 0)
                    {
                        await this.InicializarApp();
                        lista_servidores = await this.getListaServidor();
                    }

                    foreach (Servidores s in lista_servidores)
                    {
                        // Servers are tried in preference order; the first reply that parses as
                        // XML is used, even when it holds no channels.
                        var peticion = new Uri(s.Nombre.Replace("http", "https") + "?v=" + this.getVersion());
                        XmlDocument doc = new XmlDocument();
                        try
                        {
                            doc.LoadXml(await Utilidades.WebPost(lista.Nombre, peticion));
                            // Datos returns the channels it read before any error, so a partial
                            // reply still yields metadata.
                            datosFromServer = Datos(doc);
                            break;
                        }
                        catch (Exception e3)
                        {

                        }
                    }
                }
                // Without server data every entry keeps only what the M3U gave it, with a null
                // country and type.
                if (datosFromServer == null)
                {
                    datosFromServer = new List<canList>();
                }
                var lista_aux = new List<canList>();
                foreach(M3U m3u in datos2)
                {
                    var ee = new canList();
                    ee.Url = m3u.getUrl();
                    ee.Nombre = m3u.getTitulo();
                    ee.Categoria = m3u.getCategoria();
                    ee.Datos = m3u.getHeaders();
                    ee.EPG = m3u.getEPG();
                    ee.Imagen = m3u.getImagen();
                    // Metadata is matched by exact name; entries with no match keep their M3U
                    // values.
                    var can = datosFromServer.Find(o => o.Nombre == ee.Nombre);
                    if (can != null)
                    {
                        if (can.Categoria != null)
                        {
                            ee.Categoria = can.Categoria;
                        }
                        if (can.Datos != null)
                        {
                            ee.Datos = can.Datos;
                        }
                        if(can.EPG != null)
                        {
                            ee.EPG = can.EPG;
                        }
                        if(can.Imagen != null)
                        {
                            ee.Imagen = can.Imagen;
                        }
                        // Player is copied even when the server left it unset, so it takes the
                        // value Datos left in place.
                        ee.Player = can.Player;
                        if (can.Pais != null)
                        {
                            ee.Pais = can.Pais;
                        }
                        else
                        {
                            ee.Pais = "Unknown";
                        }
                        if(can.Tipo != null)
                        {
                            ee.Tipo = can.Tipo;
                        }
                        else
                        {
                            ee.Tipo = "tv";
                        }
                    }
                    lista_aux.Add(ee);
                }
                await this.ActualizarListaIPTVBBDD(lista_aux, lista.ID);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Reads channel metadata from a server XML, one entry per "canal" element. titulo is
        /// required: a missing one throws to the outer catch, which returns the channels read so
        /// far.
        /// </summary>
        private static List<canList> Datos(XmlDocument xml)
        {
            List<canList> aux = new List<canList>();
            try
            {
                XmlNodeList canales = xml.GetElementsByTagName("canal");
                for (int i = 0; i < canales.Count; i++)
                {
                    canList can = new canList();
                    // Fields are read from children of each channel element, so, unlike
                    // ActualizarListaPublicaBBDD, tags elsewhere in the document do not shift the
                    // pairing.
                    can.Nombre = canales[i].SelectSingleNode("titulo").InnerText;
                    try
                    {
                        can.EPG = canales[i].SelectSingleNode("epg").InnerText;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        can.Imagen = canales[i].SelectSingleNode("logo").InnerText;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        // A player value that is not a 16-bit integer leaves Player unset.
                        can.Player = Convert.ToInt16(canales[i].SelectSingleNode("player").InnerText);
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        can.Datos = canales[i].SelectSingleNode("datos").InnerText;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        can.Pais = canales[i].SelectSingleNode("catpais").InnerText;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        can.Categoria = canales[i].SelectSingleNode("cat").InnerText;
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        can.Tipo = canales[i].SelectSingleNode("tipo").InnerText;
                    }
                    catch (Exception e)
                    {

                    }
                    aux.Add(can);
                }

            }
            catch (Exception e)
            {

            }
            return aux;
        }

        /// <summary>
        /// Merges IPTV entries into the channels of one list. An empty input returns at once.
        /// Changed rows are written together with UpdateAllAsync, new ones inserted, and stored
        /// rows no entry matched deleted, in that order.
        /// </summary>
        public async Task ActualizarListaIPTVBBDD(List<canList> datos, int idlista)
        {
            if (datos.Count == 0)
            {
                return;
            }
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanList>().ConfigureAwait(false);
            List<CanList> Lista_canales = await db.QueryAsync<CanList>("select * from CanList where IDLista ='" + idlista.ToString() + "' order by ID asc").ConfigureAwait(false);

            List<CanList> subirListaPrivados = new List<CanList>();
            List<CanList> subirListaModificar = new List<CanList>();
            List<String> urlLogos = new List<string>();
            // Entries pair with stored rows of this list by exact name.
            for (int i = 0; i < datos.Count; i++)
            {
                CanList aa2 = null;
                for (int a = 0; a < Lista_canales.Count; a++)
                {
                    if (datos[i].Nombre.Equals(Lista_canales[a].Nombre))
                    {
                        aa2 = Lista_canales[a];
                        break;
                    }
                }
                if (aa2 == null)
                {
                    aa2 = new CanList();
                    aa2.Nombre = datos[i].Nombre;
                    aa2.Alias = datos[i].Nombre;
                    aa2.Visibilidad = true;
                    aa2.Url = datos[i].Url;
                    aa2.IDLista = idlista;
                    aa2.Categoria = datos[i].Categoria;
                    aa2.Imagen = datos[i].Imagen;
                    aa2.UrlLogo = datos[i].Imagen;
                    aa2.Public = true;
                    aa2.Pais = datos[i].Pais;
                    aa2.Datos = datos[i].Datos;
                    aa2.EPG = datos[i].EPG;
                    aa2.Tipo = datos[i].Tipo;
                    aa2.Player = datos[i].Player;
                    subirListaPrivados.Add(aa2);
                    urlLogos.Add(aa2.UrlLogo);
                }
                else
                {
                    // A logo is queued when it differs from the stored one or when Imagen still
                    // equals UrlLogo.
                    if (!datos[i].Imagen.Equals(aa2.UrlLogo) || aa2.UrlLogo == aa2.Imagen)
                    {
                        urlLogos.Add(datos[i].Imagen);
                    }
                    // The row is changed when any of the listed fields differs, player, data and
                    // type included; channels without server metadata have no country or type,
                    // so the text fields are compared null-safe.
                    if (!String.Equals(datos[i].Url, aa2.Url) || !String.Equals(datos[i].Categoria, aa2.Categoria) ||
                        !String.Equals(datos[i].Imagen, aa2.UrlLogo) || !String.Equals(datos[i].Pais, aa2.Pais) || !String.Equals(datos[i].EPG, aa2.EPG)
                        || !datos[i].Player.Equals(aa2.Player) || !String.Equals(datos[i].Datos, aa2.Datos) ||
                            !String.Equals(datos[i].Tipo, aa2.Tipo))
                    {
                        // The image fields change only when the logo differs; the other fields are
                        // overwritten from the entry.
                        if (!datos[i].Imagen.Equals(aa2.UrlLogo))
                        {
                            aa2.Imagen = datos[i].Imagen;
                            aa2.UrlLogo = datos[i].Imagen;
                        }
                        aa2.Datos = datos[i].Datos;
                        aa2.Url = datos[i].Url;
                        aa2.Categoria = datos[i].Categoria;
                        aa2.Pais = datos[i].Pais;
                        aa2.EPG = datos[i].EPG;
                        aa2.Player = datos[i].Player;
                        aa2.Tipo = datos[i].Tipo;
                        subirListaModificar.Add(aa2);
                    }
                    Lista_canales.Remove(aa2);

                }
                aa2 = null;
            }
            // All changed rows are written in one transaction; if it throws, none of the changes
            // are stored.
            try
            {
                if (subirListaModificar.Count != 0)
                {
                    await db.UpdateAllAsync(subirListaModificar, true).ConfigureAwait(false);
                }
            }
            catch (Exception e) { }
            try
            {
                if (subirListaPrivados.Count != 0)
                {
                    await db.InsertAllAsync(subirListaPrivados, true).ConfigureAwait(false);
                }
            }
            catch (Exception e) { }
            // The bound j is fixed before the loop, so it is the number of leftover rows to delete
            // by ID.
            for (int i = 0, j = Lista_canales.Count; i < j; i++)
            {
                try
                {
                    await db.QueryAsync<CanList>("delete from CanList where ID='" + Lista_canales[i].ID + "'").ConfigureAwait(false);
                }
                catch (Exception e) { }
            }
            return;
        }

        /// <summary>
        /// Extracts the image files of a zip into the private icon folder and records each under
        /// the pack name. Files that already exist are skipped, and one notice is shown after the
        /// loop if any were; when OneDrive is enabled all icons are then uploaded.
        /// </summary>
        internal async Task SaveNewPackageFotos(System.IO.Compression.ZipArchive zip, String name)
        {
            Boolean ask = true;
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);
                foreach(var fileZip in zip.Entries)
                {
                    String nameLower = fileZip.Name.ToLower();
                    // The extension check is a case-insensitive substring test, so the extension
                    // may appear anywhere in the entry name.
                    if (nameLower.Contains(".png") || nameLower.Contains(".jpg") || nameLower.Contains(".jpeg") || nameLower.Contains(".bmp"))
                    {
                        try
                        {
                            // Only the entry's file name is used, so equal names from different
                            // zip folders map to the same icon file.
                            String rutaFile = File_Android.Instance.rutaIconPrivado(fileZip.Name);
                            // An existing file is neither overwritten nor recorded again; ask
                            // going false triggers the notice after the loop.
                            if (File.Exists(rutaFile))
                            {
                                ask = false;
                                continue;
                            }
                            using var fis = fileZip.Open();
                            using var fos = File.Create(rutaFile);
                            await fis.CopyToAsync(fos);
                            // The explicit Dispose calls close both files before the row is
                            // inserted; the using declarations dispose them again at the end of
                            // the iteration.
                            fos.Dispose();
                            fis.Dispose();
                            await db.InsertAsync(new LogoPaquete()
                            {
                                IDPaquete = name,
                                isLocal = true,
                                isOnedrive = false,
                                NameFile = fileZip.Name
                            }).ConfigureAwait(false);
                        }catch(Exception ee)
                        {

                        }
                    }

                }
                // The duplicate notice is shown once, however many files were skipped.
                if (!ask)
                {
                    await Utilidades.ShowDialog(Resource.String.iconsrepeated);
                }
                // subimos todo a la nube si tiene acceso, aquí tenemos que recoger los que no tienen id de la nube
                if(Estadisticas.leerOneDrive())
                {
                    // Uploading happens after every local file has been written, so failures of
                    // single files do not stop it.
                    nube nube_ = new nube();
                    await nube_.UploadIcons();
                }
            }
            catch (Exception e)
            {
                await Utilidades.ShowDialog(Resource.String.iconfilererror);
            }
        }

        /// <summary>
        /// Stores one picked image as an icon of the named pack and records it. An existing file
        /// shows the duplicate notice and returns before any upload; a name without an image
        /// extension stores nothing but still reaches the upload step.
        /// </summary>
        internal async Task SaveNewFotos(FileResult fileZip, String name)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);

                String nameLower = fileZip.FileName.ToLower();
                if (nameLower.Contains(".png") || nameLower.Contains(".jpg") || nameLower.Contains(".jpeg") || nameLower.Contains(".bmp"))
                {
                    try
                    {
                        String rutaFile = File_Android.Instance.rutaIconPrivado(fileZip.FileName);
                        // This check is what keeps File.OpenWrite below from writing over an
                        // existing icon.
                        if (File.Exists(rutaFile))
                        {
                            await Utilidades.ShowDialog(Resource.String.iconsrepeated);
                            return;
                        }
                        var fis = await fileZip.OpenReadAsync();
                        // Flush then Dispose makes sure the whole copy is on disk before the row
                        // is inserted.
                        var fos = File.OpenWrite(rutaFile);
                        await fis.CopyToAsync(fos);
                        fos.Flush();
                        fos.Dispose();
                        fis.Dispose();
                        await db.InsertAsync(new LogoPaquete()
                        {
                            IDPaquete = name,
                            isLocal = true,
                            isOnedrive = false,
                            NameFile = fileZip.FileName
                        }).ConfigureAwait(false);
                    }
                    catch (Exception ee)
                    {

                    }
                }

                // subimos todo a la nube si tiene acceso, aquí tenemos que recoger los que no tienen id de la nube
                if (Estadisticas.leerOneDrive())
                {
                    nube nube_ = new nube();
                    await nube_.UploadIcons();
                }
            }
            catch (Exception e)
            {
                await Utilidades.ShowDialog(Resource.String.iconfilererror);
            }
        }

        /// <summary>
        /// Inserts an already built icon row; an error shows the icon file error notice instead of
        /// throwing.
        /// </summary>
        internal async Task SaveNewFotos(LogoPaquete icon)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);
                await db.InsertAsync(icon).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                await Utilidades.ShowDialog(Resource.String.iconfilererror);
            }
        }

        /// <summary>
        /// Returns each distinct pack name once, or an empty list on any error.
        /// </summary>
        internal async Task<List<LogoPaqueteFiltro>> ReadPacksFotos()
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);
                // Only IDPaquete is selected, so the rows fill that single property of
                // LogoPaqueteFiltro.
                return await db.QueryAsync<LogoPaqueteFiltro>("Select distinct IDPaquete from LogoPaquete").ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return new List<LogoPaqueteFiltro>();
            }
        }

        /// <summary>
        /// Returns every icon row of one pack, or an empty list on error.
        /// </summary>
        internal async Task<List<LogoPaquete>> ReadFotosFromPack(String id)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);
                return await db.QueryAsync<LogoPaquete>("Select * from LogoPaquete where IDPaquete = ?", id).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return new List<LogoPaquete>();
            }
        }

        /// <summary>
        /// Deletes a whole icon pack: its local files, then its rows, then the cloud copies when
        /// OneDrive is enabled. The result is true once all steps finish, false on the first error.
        /// </summary>
        internal async Task<Boolean> DeleteFotosFromPack(String id)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);
                String sqlq = "Select * from LogoPaquete where IDPaquete = ?";
                var logosExistentes = await db.QueryAsync<LogoPaquete>(sqlq, id).ConfigureAwait(false);
                foreach (var logo in logosExistentes)
                {
                    String rutaFile = File_Android.Instance.rutaIconPrivado(logo.NameFile);
                    if (File.Exists(rutaFile))
                    {
                        File.Delete(rutaFile);
                    }
                }
                // The rows read above stay in memory, so the cloud deletion below still knows each
                // file after the table rows are gone.
                sqlq = "delete from LogoPaquete where IDPaquete = ?";
                await db.ExecuteAsync(sqlq, id).ConfigureAwait(false);
                // Cloud copies are removed one icon at a time in the order they were read.
                if (Estadisticas.leerOneDrive())
                {
                    nube nube_ = new nube();
                    foreach (var logo in logosExistentes)
                    {
                        await nube_.DeleteIcons(logo);
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as DeleteFotosFromPack but for every row with the given file name, whichever pack
        /// it belongs to.
        /// </summary>
        internal async Task<Boolean> DeleteFotoFromPack(String id)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);
                String sqlq = "Select * from LogoPaquete where NameFile = ?";
                var logosExistentes = await db.QueryAsync<LogoPaquete>(sqlq, id).ConfigureAwait(false);
                foreach (var logo in logosExistentes)
                {
                    String rutaFile = File_Android.Instance.rutaIconPrivado(logo.NameFile);
                    if (File.Exists(rutaFile))
                    {
                        File.Delete(rutaFile);
                    }
                }
                sqlq = "delete from LogoPaquete where NameFile = ?";
                await db.ExecuteAsync(sqlq, id).ConfigureAwait(false);
                if (Estadisticas.leerOneDrive())
                {
                    nube nube_ = new nube();
                    foreach (var logo in logosExistentes)
                    {
                        await nube_.DeleteIcons(logo);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the whole icon row by its primary key; there is no CreateTable first, so a
        /// missing table returns false.
        /// </summary>
        internal async Task<Boolean> UpdateFotoFromPack(LogoPaquete item)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                
                await db.UpdateAsync(item).ConfigureAwait(false);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the icons of a pack whose isOnedrive flag is 0, or an empty list on error.
        /// </summary>
        internal async Task<List<LogoPaquete>> ReadFotosFromPackPendingUpload(String id)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                await db.CreateTableAsync<LogoPaquete>().ConfigureAwait(false);
                return await db.QueryAsync<LogoPaquete>("Select * from LogoPaquete where IDPaquete = ? AND isOnedrive = 0", id).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return new List<LogoPaquete>();
            }
        }

        /// <summary>
        /// Returns three identical channel entries built in code, not read from the database, all
        /// with ID 1 and player 2.
        /// </summary>
        internal List<CanList> getRecomendations()
        {
            return new List<CanList>()
            {
                new CanList()
                {
                    Alias = "nombre",
                    Categoria = "cat",
                    EPG = "cat",
                    ID = 1,
                    IDLista = 1,
                    Nombre = "nombre",
                    Url = "https://tvservice.example/anuncio.mp4",
                    Visibilidad = true,
                    Datos = "",
                    Favorito = true,
                    Imagen = "https://tvservice.example",
                    Pais = "spain",
                    Player = 2,
                    Public = true,
                    Tipo = "tv",
                    UrlLogo = "https://tvservice.example"
                },
                new CanList()
                {
                    Alias = "nombre",
                    Categoria = "cat",
                    EPG = "cat",
                    ID = 1,
                    IDLista = 1,
                    Nombre = "nombre",
                    Url = "https://tvservice.example/anuncio.mp4",
                    Visibilidad = true,
                    Datos = "",
                    Favorito = true,
                    Imagen = "https://tvservice.example",
                    Pais = "spain",
                    Player = 2,
                    Public = true,
                    Tipo = "tv",
                    UrlLogo = "https://tvservice.example"
                },
                new CanList()
                {
                    Alias = "nombre",
                    Categoria = "cat",
                    EPG = "cat",
                    ID = 1,
                    IDLista = 1,
                    Nombre = "nombre",
                    Url = "https://tvservice.example/anuncio.mp4",
                    Visibilidad = true,
                    Datos = "",
                    Favorito = true,
                    Imagen = "https://tvservice.example",
                    Pais = "spain",
                    Player = 2,
                    Public = true,
                    Tipo = "tv",
                    UrlLogo = "https://tvservice.example"
                }
            };
        }

        /// <summary>
        /// Returns eight identical non-live video entries built in code.
        /// </summary>
        internal List<ArchivosVideo> getRecomendationsVideos()
        {
            return new List<ArchivosVideo>()
            {
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                },
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                },
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                },
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                },
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                },
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                },
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                },
                new ArchivosVideo()
                {
                    Alias = "nombre",
                    NameFile = "https://tvservice.example/anuncio.mp4",
                    isLive = false,
                    isPausa = false,
                    isPublic = true
                }
            };
        }

        /// <summary>
        /// Returns the recently watched channels, most recent first.
        /// </summary>
        public async Task<List<CanListRecently>> getCanRecientes()
        {
            SQLiteAsyncConnection db = this.getDb();
            await db.CreateTableAsync<CanListRecently>().ConfigureAwait(false);
            return await db.QueryAsync<CanListRecently>("select * from CanListRecently order by Tiempo desc").ConfigureAwait(false);
        }

        /// <summary>
        /// Records that a channel was watched, keyed by its name: an existing row only gets a new
        /// time, otherwise a copy of the channel is inserted. Any error is ignored.
        /// </summary>
        public async Task updateRecientes(CanList item)
        {
            try
            {
                SQLiteAsyncConnection db = this.getDb();
                // Tiempo is the current epoch time minus a fixed constant, converted to int; a
                // result outside the int range throws into the catch and nothing is recorded.
                int tiempo = Convert.ToInt32(Utilidades.ToEpochTime(DateTime.Now) - 1612012011);
                await db.CreateTableAsync<CanListRecently>().ConfigureAwait(false);
                List<CanListRecently> recientes = await db.QueryAsync<CanListRecently>("select * from CanListRecently order by Tiempo asc").ConfigureAwait(false);
                // The first stored row with the same name is updated and the method ends, so the
                // list size does not change.
                foreach(CanListRecently guardado in recientes)
                {
                    if (guardado.Nombre.Equals(item.Nombre))
                    {
                        guardado.Tiempo = tiempo;
                        await db.UpdateAsync(guardado);
                        return;
                    }
                }
                CanListRecently nuevo = new CanListRecently()
                {
                    Alias = item.Alias,
                    Categoria = item.Categoria,
                    Datos = item.Datos,
                    EPG = item.EPG,
                    Favorito = item.Favorito,
                    ID = item.ID,
                    IDLista = item.IDLista,
                    Imagen = item.Imagen,
                    Nombre = item.Nombre,
                    Pais = item.Pais,
                    Player = item.Player,
                    Public = item.Public,
                    Tipo = item.Tipo,
                    Url = item.Url,
                    UrlLogo = item.UrlLogo,
                    Visibilidad = item.Visibilidad
                };
                nuevo.Tiempo = tiempo;
                await db.InsertAsync(nuevo);
                // The count is taken before the insert, so the oldest row goes only when four or
                // more rows existed. Example: 3 stored become 4 with no deletion; 4 stored become
                // 5, then recientes[0], the oldest, is deleted, leaving 4.
                if(recientes.Count > 3)
                {
                    await db.DeleteAsync(recientes[0]);
                }
            }catch(Exception e) { }
            return;
        }
    }
}
