/*
 * XML models for a device's video description: version and file information plus lists of clips,
 * markers and gestures. Numeric attributes are converted by XmlSerializer with XML number formats,
 * so "29.97" parses the same on any locale, while marker positions are kept as unparsed text.
 */
namespace FenleRix.Models.Device.VideoInfo
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Encapsulates the VideoInfo xml file for a device.
    /// </summary>
    [XmlType("videoinfo")]
    public class VideoInfo
    {
        /// <summary>
        /// VersionInfo has no XmlType, so its element name comes only from this "versioninfo"
        /// mapping.
        /// </summary>
        [XmlElement("versioninfo")]
        public VersionInfo Version { get; set; }

        [XmlArray("clips")]
        public List<Clip> Clips { get; set; }

        [XmlArray("markers")]
        public List<Marker> Markers { get; set; }

        [XmlArray("gestures")]
        public List<Gesture> Gestures { get; set; }
    }

    public class VersionInfo
    {
        [XmlAttribute("osver")]
        public float OsVersion;

        [XmlAttribute("filename")]
        public string FileName;

        [XmlAttribute("bytesize")]
        public int FileSize;

        [XmlAttribute("fps")]
        public short Framerate;

        /// <summary>
        /// The element's inner text, held apart from its attributes.
        /// </summary>
        [XmlText]
        public string Version;
    }

    [XmlType("clip")]
    public class Clip
    {
        /// <summary>
        /// An unsigned 16-bit id; a value above 65535 or below 0 fails deserialization.
        /// </summary>
        [XmlAttribute("id")]
        public ushort Id;

        [XmlAttribute("begin")]
        public float Begin;

        [XmlAttribute("duration")]
        public float Duration;

        [XmlAttribute("name")]
        public string Name;
    }

    [XmlType("marker")]
    public class Marker
    {
        [XmlAttribute("id")]
        public ushort Id;

        /// <summary>
        /// Start and End are stored as raw strings, so their format is not checked here.
        /// </summary>
        [XmlAttribute("start")]
        public string Start;

        [XmlAttribute("end")]
        public string End;

        [XmlText]
        public string Name;
    }
}
