/*
 * Holds the major and minor spec version from the specVersion element. The properties are bytes,
 * so a value above 255 fails deserialization.
 */
using System;
using System.Xml.Serialization;

namespace SelviVel.Models
{
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:schemas-upnp-org:device-1-0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class SpecVersion
    {
        [XmlElement("major")]
        public byte Major { get; set; }

        [XmlElement("minor")]
        public byte Minor { get; set; }
    }

}
