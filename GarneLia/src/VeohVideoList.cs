/*
 * Holds a videoList element for XmlSerializer: two integer attributes, plus one VideoVeoh for each
 * repeated video child, and each VideoVeoh reads all its fields from XML attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarneLia
{
    public class VeohVideoList
    {
        /// <summary>
        /// The XML attribute names differ from the property names, so XmlSerializer matches on the
        /// names given in these attributes: items fills Total and numItems fills PerPage.
        /// </summary>
        [XmlAttribute("items")]
        public int Total { get; set; }

        [XmlAttribute("numItems")]
        public int PerPage { get; set; }

        /// <summary>
        /// XmlElement on a list maps each video child directly, with no wrapping element around the
        /// collection.
        /// </summary>
        [XmlElement("video")]
        public List<VideoVeoh> Videos { get; set; }
    }

    public class VideoVeoh
    {
        [XmlAttribute("permalinkId")]
        public string PermalinkID { get; set; }

        [XmlAttribute("medResImage")]
        public string Thumb { get; set; }

        [XmlAttribute("username")]
        public string Uploader { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }
    }
}
