/*
 * Maps the XML of DVB-I service list registries and service lists onto plain classes that
 * XmlSerializer fills. ServiceList is the only class marked as a document root, and every other
 * class is reached as a child element of it or of the registry. Each element is matched by both
 * its name and its namespace from Ns, so an element with the right name in another namespace is
 * not read. Where [XmlElement] sits on a List property, repeated sibling elements are collected in
 * document order with no wrapper element around them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TV_Universal.DataModel.DVBI
{
    /// <summary>
    /// XmlSerializer classes for the parts of the DVB-I discovery documents that the app reads
    /// (ETSI TS 103 770, 2019 schemas); each element carries its schema's namespace.
    /// </summary>
    public class ServiceListRegistryEntity
    {
        [XmlElement("Name", Namespace = Ns.Sld)]
        public Name Name { get; set; }
    }

    public class ProviderOffering
    {
        [XmlElement("Provider", Namespace = Ns.Sld)]
        public Provider Provider { get; set; }
        [XmlElement("ServiceListOffering", Namespace = Ns.Sld)]
        public List<ServiceListOffering> ServiceListOffering { get; set; }
    }

    public class Provider
    {
        [XmlElement("Name", Namespace = Ns.Sld)]
        public Name Name { get; set; }
    }

    public class Name
    {
        /// <summary>
        /// [XmlText] takes the element's text content as Text, and any attributes on the element
        /// are not read.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }

    public class ServiceListOffering
    {
        [XmlElement("ServiceListName", Namespace = Ns.Sld)]
        public List<Name> ServiceListName { get; set; }
        /// <summary>
        /// Several URI children can follow one another, and all of them are kept in order; the
        /// DVB-I tests read a list that has two addresses.
        /// </summary>
        [XmlElement("ServiceListURI", Namespace = Ns.Sld)]
        public List<ServiceListURI> ServiceListURI { get; set; }
        /// <summary>
        /// The provider's name, set by the app; not part of the document.
        /// </summary>
        [XmlIgnore]
        public string NameBase { get; set; }
    }

    public class ServiceListURI
    {
        /// <summary>
        /// URI is matched in the service discovery namespace, not in the list discovery namespace
        /// of its parent, so a URI child written in the Sld namespace stays null.
        /// </summary>
        [XmlElement("URI", Namespace = Ns.Dvbisd)]
        public string URI { get; set; }
    }

    [XmlRoot("ServiceList", Namespace = Ns.Dvbisd)]
    public class ServiceList
    {
        [XmlElement("Service", Namespace = Ns.Dvbisd)]
        public List<Service> Service { get; set; }
    }

    public class Service
    {
        [XmlElement("ServiceName", Namespace = Ns.Dvbisd)]
        public string ServiceName { get; set; }
        [XmlElement("ServiceInstance", Namespace = Ns.Dvbisd)]
        public ServiceInstance ServiceInstance { get; set; }
        [XmlElement("RelatedMaterial", Namespace = Ns.Dvbisd)]
        public RelatedMaterial RelatedMaterial { get; set; }
    }

    public class ServiceInstance
    {
        [XmlElement("DASHDeliveryParameters", Namespace = Ns.Dvbisd)]
        public DASHDeliveryParameters DASHDeliveryParameters { get; set; }
    }

    public class DASHDeliveryParameters
    {
        [XmlElement("UriBasedLocation", Namespace = Ns.Dvbisd)]
        public UriBasedLocation UriBasedLocation { get; set; }
    }

    public class UriBasedLocation
    {
        [XmlElement("URI", Namespace = Ns.Dvbisd)]
        public string URI { get; set; }
    }

    public class RelatedMaterial
    {
        /// <summary>
        /// MediaLocator and MediaUri are matched in the TV-Anytime namespace even though they sit
        /// inside service discovery elements.
        /// </summary>
        [XmlElement("MediaLocator", Namespace = Ns.Tva)]
        public MediaLocator MediaLocator { get; set; }
    }

    public class MediaLocator
    {
        [XmlElement("MediaUri", Namespace = Ns.Tva)]
        public MediaUri MediaUri { get; set; }
    }

    public class MediaUri
    {
        [XmlText]
        public string Text { get; set; }
    }

    static class Ns
    {
        /// <summary>
        /// These namespace strings must match the documents exactly, including the year, or none of
        /// the elements are matched.
        /// </summary>
        public const string Sld = "urn:dvb:metadata:servicelistdiscovery:2019";
        public const string Dvbisd = "urn:dvb:metadata:servicediscovery:2019";
        public const string Tva = "urn:tva:metadata:2019";
    }
}
