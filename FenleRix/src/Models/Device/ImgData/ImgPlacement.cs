/*
 * Holds the attributes of one image placement element that XmlSerializer reads or writes, each
 * kept as an unparsed string.
 */
using System.Xml.Serialization;

namespace FenleRix.Models.Device.ImgData
{
    /// <summary>
    /// Each field maps to the named XML attribute, and an attribute missing from the input leaves
    /// its field null.
    /// </summary>
    [XmlType("ImgPlacement")]
    public class ImgPlacement
    {
        [XmlAttribute("src")]
        public string Source;
        [XmlAttribute("type")]
        public string Type;
        [XmlAttribute("width")]
        public string Width;
        [XmlAttribute("height")]
        public string Height;
        [XmlAttribute("halign")]
        public string HorAlign;
        [XmlAttribute("valign")]
        public string VerAlign;
        [XmlAttribute("margin")]
        public string Margin;
        [XmlAttribute("radius")]
        public string Radius;
        [XmlAttribute("tag")]
        public string Tag;
        [XmlAttribute("index")]
        public string Index;
    }
}
