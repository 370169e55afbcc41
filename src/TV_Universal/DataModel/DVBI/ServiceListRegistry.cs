/*
 * Fetches DVB-I XML documents over HTTP and turns them into objects with XmlSerializer.
 * ServiceListEntryPoints is the shape of a registry reply, and ServiceDVBI is a lazily created
 * single instance whose one HttpClient serves both fetch methods. Each method downloads the body
 * as text, parses it through a reader that refuses DTDs and external resolution, and casts the
 * result. Any exception along the way, from network to parsing, comes back as null instead of
 * propagating, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace TV_Universal.DataModel.DVBI

{
    /// <summary>
    /// The root must be ServiceListEntryPoints in this namespace; a different root makes
    /// Deserialize throw, which GetRegistry turns into null.
    /// </summary>
    [XmlRoot("ServiceListEntryPoints", Namespace = "urn:dvb:metadata:servicelistdiscovery:2019")]
    public class ServiceListEntryPoints
    {
        [XmlElement("ServiceListRegistryEntity", Namespace = "urn:dvb:metadata:servicelistdiscovery:2019")]
        public ServiceListRegistryEntity ServiceListRegistryEntity { get; set; }
        /// <summary>
        /// Every repeated ProviderOffering element is collected into this list in document order.
        /// </summary>
        [XmlElement("ProviderOffering", Namespace = "urn:dvb:metadata:servicelistdiscovery:2019")]
        public List<ProviderOffering> ProviderOffering { get; set; }
        [XmlAttribute("sld", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Sld { get; set; }
        [XmlAttribute("dvbisd", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Dvbisd { get; set; }
        [XmlAttribute("mpeg7", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Mpeg7 { get; set; }
        [XmlAttribute("xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }
        [XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation { get; set; }
    }


    class ServiceDVBI
    {
        static ServiceDVBI item;
        /// <summary>
        /// Both fetches share this client for the lifetime of the single instance; it is not
        /// created per call.
        /// </summary>
        HttpClient http = new HttpClient();
        string urlbase = "https://stage.sofiadigital.fi/dvb/dvb-i-reference-application/backend/servicelist_registry.php";
        static internal ServiceDVBI Instance
        {
            get
            {
                if (item == null)
                {
                    item = new ServiceDVBI();
                }
                return item;
            }
        }


        /// <summary>
        /// A null url falls back to the fixed registry address. The HTTP status is not checked, so
        /// an error page body reaches the parser and, not being a matching document, ends as null.
        /// </summary>
        internal async Task<ServiceListEntryPoints> GetRegistry(string url=null)
        {
            if (url == null)
            {
                url = urlbase;
            }
            try
            {
                var response = await http.GetAsync(url);
                // The body is read whole as a string before parsing.
                var xml = await response.Content.ReadAsStringAsync();
                var ser = new XmlSerializer(typeof(ServiceListEntryPoints));
                var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                return (ServiceListEntryPoints)ser.Deserialize(reader);
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        internal async Task<ServiceList> GetChannelsFromListDVBI(string url)
        {
            if (url == null)
            {
                url = urlbase;
            }
            try
            {
                var response = await http.GetAsync(url);
                var xml = await response.Content.ReadAsStringAsync();

                var ser = new XmlSerializer(typeof(ServiceList));
                var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                return (ServiceList)ser.Deserialize(reader);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

    }
}
