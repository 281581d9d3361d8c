/*
 * Models a UPnP device description document for XmlSerializer. The root element, in the
 * urn:schemas-upnp-org:device-1-0 namespace, holds a device element and a specVersion element.
 * XmlElement attributes fix the element names, so property names can differ, as ApiUrl does for
 * api. Besides the standard UPnP fields, the device element carries webSocket, api and cameraApi
 * endpoints as strings.
 */
using System;
using System.Xml.Serialization;

namespace SelviVel.Models
{
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:schemas-upnp-org:device-1-0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "urn:schemas-upnp-org:device-1-0", IsNullable = false, ElementName = "root")]
    public class DeviceInfo
    {
        [XmlElement("device")]
        public DeviceProperties Device { get; set; }

        [XmlElement("specVersion")]
        public SpecVersion SpecVersion { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:schemas-upnp-org:device-1-0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class DeviceProperties
    {
        [XmlElement("deviceType")]
        public string DeviceType { get; set; }

        [XmlElement("friendlyName")]
        public string FriendlyName { get; set; }

        [XmlElement("manufacturer")]
        public string Manufacturer { get; set; }

        [XmlElement("manufacturerURL")]
        public string ManufacturerURL { get; set; }

        [XmlElement("modelDescription")]
        public string ModelDescription { get; set; }

        [XmlElement("modelName")]
        public string ModelName { get; set; }

        [XmlElement("modelNumber")]
        public string ModelNumber { get; set; }

        /// <summary>
        /// SerialNumber is typed uint, so a non-numeric or negative value makes deserialization
        /// throw.
        /// </summary>
        [XmlElement("serialNumber")]
        public uint SerialNumber { get; set; }

        [XmlElement("UDN")]
        public string UDN { get; set; }

        /// <summary>
        /// Drops the first five characters, the "uuid:" prefix of a UPnP UDN, and parses the rest
        /// as a GUID. A null UDN or unparsable text gives Guid.Empty. A UDN shorter than five
        /// characters makes Substring throw.
        /// </summary>
        public Guid ParsedUDN => Guid.TryParse(UDN?.Substring(5), out Guid udn) ? udn : default(Guid);

        [XmlElement("presentationURL")]
        public string PresentationURL { get; set; }

        [XmlElement("webSocket")]
        public string WebSocket { get; set; }

        [XmlElement("api")]
        public string ApiUrl { get; set; }

        [XmlElement("cameraApi")]
        public string CameraApiUrl { get; set; }

    }
}
