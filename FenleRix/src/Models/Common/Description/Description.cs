/*
 * XML models for a descriptions file, which maps category, task, gesture, gesture-task and
 * action-group ids to description text. The task, gesture and gesture-task ids are parsed from hex
 * into ints and written back with "0x" and no padding, unlike the padded ids on assignment tasks.
 * Category and action-group ids stay as plain strings.
 */
namespace FenleRix.Models.Common.Description
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    /// The root &lt;descriptions&gt; holds five lists, each under its own wrapper element, named by
    /// the XmlArray attributes.
    /// </summary>
    [XmlRoot("descriptions")]
    public class Descriptions
    {
        [XmlArray("categoryids")]
        public List<CategoryDescription> CategoriDescriptions { get; set; }

        [XmlArray("taskids")]
        public List<TaskDescription> TaskDescriptions { get; set; }

        [XmlArray("gestureids")]
        public List<GestureDescription> GestureDescriptions { get; set; }

        [XmlArray("gesturetaskids")]
        public List<GestureTaskDescription> GestureTaskDescriptions { get; set; }

        [XmlArray("gestureactiongroups")]
        public List<GestureActionGroupDescription> GestureActionGroupDescriptions { get; set; }
    }

    [XmlType("categoryid")]
    public class CategoryDescription
    {
        [XmlAttribute("id")]
        public string Id;

        [XmlElement("description")]
        public string Description;
    }

    [XmlType("task")]
    public class TaskDescription
    {
        [XmlElement("description")]
        public string Description;

        [XmlIgnore]
        public int TaskId { get; set; }

        [XmlAttribute("id")]
        public string TaskIdAsHexString
        {
            get
            {
                // No padding here, so 26 is written as "0x1a", whereas the assignment Task writes
                // "0x001a"; both forms parse back to the same int.
                return string.Format("0x{0:x}", TaskId);
            }
            set
            {
                string tmp = value;
                // Only a lowercase "0x" is removed; any other prefix, or any non-hex text, makes
                // int.Parse throw FormatException during deserialization.
                if (tmp.StartsWith("0x"))
                {
                    tmp = tmp.Substring(2, tmp.Length - 2);
                }
                TaskId = int.Parse(tmp, NumberStyles.HexNumber);
            }
        }
    }

    [XmlType("gesture")]
    public class GestureDescription
    {
        [XmlElement("description")]
        public string Description;

        [XmlIgnore]
        public int GestureId { get; set; }

        [XmlAttribute("id")]
        public string GestureIdAsHexString
        {
            get
            {
                return string.Format("0x{0:x}", GestureId);
            }
            set
            {
                string tmp = value;
                if (tmp.StartsWith("0x"))
                {
                    tmp = tmp.Substring(2, tmp.Length - 2);
                }
                GestureId = int.Parse(tmp, NumberStyles.HexNumber);
            }
        }
    }

    [XmlType("gesturetask")]
    public class GestureTaskDescription
    {
        [XmlElement("description")]
        public string Description;

        [XmlIgnore]
        public int GestureTaskId { get; set; }

        [XmlAttribute("id")]
        public string GestureTaskIdAsHexString
        {
            get
            {
                return string.Format("0x{0:x}", GestureTaskId);
            }
            set
            {
                string tmp = value;
                if (tmp.StartsWith("0x"))
                {
                    tmp = tmp.Substring(2, tmp.Length - 2);
                }
                GestureTaskId = int.Parse(tmp, NumberStyles.HexNumber);
            }
        }
    }

    [XmlType("actiongroup")]
    public class GestureActionGroupDescription
    {
        [XmlElement("description")]
        public string Description;

        /// <summary>
        /// Kept as a raw string and never parsed, so any text is accepted as an action-group id.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}
