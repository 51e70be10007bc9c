/*
 * Maps an ImgData XML element onto public fields through XmlSerializer: the device id, version and
 * scale factors come from attributes, and the ImageRefs and Placements element lists become lists.
 */
using System.Xml.Serialization;


namespace FenleRix.Models.Device.ImgData
{
	[XmlType("ImgData")]
	public class ImgData
	{
		[XmlAttribute("deviceid")]
		public string DeviceId;

		[XmlAttribute("version")]
		public string Version;

		/// <summary>
		/// If the attribute is absent, this field and the other scale fields stay at 0.
		/// </summary>
		[XmlAttribute("scale")]
		public double ImgScale;

		[XmlAttribute("scale2")]
		public double ImgScale2;

        [XmlAttribute("scale3")]
        public double ImgScale3;

        [XmlAttribute("scale4")]
        public double ImgScale4;

        [XmlAttribute("scale7")]
        public double ImgScale7;


        [XmlArray("ImageRefs")]
		public System.Collections.Generic.List<ImageRef> ImageRefs;

		[XmlArray("Placements")]
		public System.Collections.Generic.List<ImgPlacement> Placements;
	}

    [XmlType("ImageRef")]
    public class ImageRef
    {
        [XmlAttribute("key")]
        public string Key;

        /// <summary>
        /// The element's text content becomes Filename, and its key attribute becomes Key.
        /// </summary>
        [XmlText]
        public string Filename;       
    }
}
