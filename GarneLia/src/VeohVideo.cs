/*
 * Maps the root rsp element of an XML response for XmlSerializer, keeping its stat attribute and
 * nested videoList element.
 */
using System.Xml.Serialization;

namespace GarneLia
{
    [XmlRoot("rsp")]
    public class VeohVideo
    {
        [XmlAttribute("stat")]
        public string Status { get; set; }

        [XmlElement("videoList")]
        public VeohVideoList VideoList { get; set; }
    }
}
