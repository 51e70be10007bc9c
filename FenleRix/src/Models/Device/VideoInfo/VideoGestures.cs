/*
 * Describes video clip data as nested gestures and tasks for XmlSerializer: a Gesture lists Tasks,
 * and each Task may hold a SubGesture, so the two types can nest to any depth. Both keep a numeric
 * id behind an unpadded "0x" hex string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
namespace FenleRix.Models.Device.VideoInfo
{
    [XmlType("gesture")]
    public class Gesture
    {
        [XmlIgnore] // hex string for serialization
        public Int32 Id { get; set; }


        [XmlAttribute("id")]
        public string IdAsHexString
        {
            get => $"0x{Id:x}";
            set
            {
                var realValue = value;
                if (realValue.StartsWith("0x"))
                {
                    realValue = realValue.Substring(2, realValue.Length - 2);
                }

                Id = Int32.Parse(realValue, System.Globalization.NumberStyles.HexNumber);
            }
        }

        /// <summary>
        /// A public field rather than a property; XmlSerializer still writes it as the clip
        /// attribute, and it stays 0 when absent.
        /// </summary>
        [XmlAttribute("clip")] public UInt16 Clip;

        /// <summary>
        /// Task here is this namespace's own type: types in the enclosing namespace take precedence
        /// over the System.Threading.Tasks using directive.
        /// </summary>
        [XmlArray("tasks")] public List<Task> Tasks { get; set; }
    }

    [XmlType("task")]
    public class Task
    {
        [XmlIgnore] // hex string for serialization
        public Int32 Id { get; set; }

        [XmlAttribute("id")]
        public string IdAsHexString
        {
            get => $"0x{Id:x}";
            set
            {
                var realValue = value;
                if (realValue.StartsWith("0x"))
                {
                    realValue = realValue.Substring(2, realValue.Length - 2);
                }

                Id = Int32.Parse(realValue, System.Globalization.NumberStyles.HexNumber);
            }
        }

        [XmlAttribute("clip")]
        public UInt16 Clip;

        /// <summary>
        /// A null SubGesture leaves the element out, which ends the nesting.
        /// </summary>
        [XmlElement("subgesture")]
        public Gesture SubGesture;
    }

}
