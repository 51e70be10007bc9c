/*
 * Maps a device feature description from XML onto objects for XmlSerializer. A Feature holds
 * capabilities, a configuration, parameters, controls, gestures and events, each as a nested
 * serializable type. Numeric ids live in Int32 properties marked XmlIgnore and reach the XML
 * through string proxy properties that write "0x" plus at least four lowercase hex digits and
 * parse hex text back. Attributes with no mapped member collect in OptionalAttributes arrays,
 * which the Optional* helper types read and write by name. The lookup methods on Feature take a
 * semicolon-separated id list and return the entry matching the first listed id that has a match.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using FenleRix.Models.Assignments;
using FenleRix.Models.Types;
namespace FenleRix.Models.Device.Features
{
    [XmlType("feature")]
    public class Feature
    {
        /// <summary>
        /// Holds the parsed numeric id; only FeatureIdAsHexString is written to the XML.
        /// </summary>
        [XmlIgnore] // hex string for serialization
        public Int32 FeatureId { get; set; }

        [XmlAttribute("id")]
        public string FeatureIdAsHexString
        {
            // Format x4 pads to at least four lowercase digits, so 255 is written "0x00ff"; wider
            // values print in full.
            get => $"0x{FeatureId:x4}";
            set
            {
                var realValue = value;
                // Only a lowercase "0x" prefix is removed; text such as "0X1A" keeps its prefix
                // and Int32.Parse then throws FormatException.
                if (realValue.StartsWith("0x"))
                {
                    realValue = realValue.Substring(2, realValue.Length - 2);
                }

                // Example: "0x00C4" is stripped to "00C4" and parsed as 196, which the getter
                // writes back as "0x00c4". HexNumber reads the digits as a bit pattern, so
                // "ffffffff" yields -1.
                FeatureId = Int32.Parse(realValue, System.Globalization.NumberStyles.HexNumber);
            }
        }

        [XmlElement("capabilities")] public Capabilites Capabilites { get; set; }

        [XmlElement("configuration")] public Configuration Configuration { get; set; }

        [XmlArray("params")] public List<Parameter> Parameters { get; set; }

        [XmlArray("controlids")] public List<ControlId> ControlIds { get; set; }

        [XmlArray("fn_controlids")] public List<FnControlId> FnControlIds { get; set; }

        [XmlArray("gestures")] public List<Gestures.Gesture> Gestures { get; set; }

        [XmlArray("fn_gestures")] public List<Gestures.FnGesture> FnGestures { get; set; }
        /// <summary>
        /// Receives each attribute of the feature element that no other member maps, so such
        /// attributes are kept through a read and a write; Unknown reaches one of them by name.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] OptionalAttributes;

        [XmlIgnore]
        public Boolean? Unknown
        {
            // Delegates to OptionalBoolean over the catch-all attributes, keyed by the attribute
            // name "unknown".
            get => OptionalBoolean.GetValue(OptionalAttributes, "unknown");
            set => OptionalBoolean.SetValue(OptionalAttributes, "unknown", value);
        }
        [XmlArray("events")] public List<EventId> EventIds { get; set; }

        /// <summary>
        /// Tries each id of a semicolon-separated list in list order and returns the first
        /// ControlId whose IdAsHexString equals it, ignoring case; null when none matches. Ids must
        /// use the padded form: id 196 matches "0x00C4" or "0x00c4" but not "0xc4".
        /// </summary>
        public ControlId GetControlById(string idList)
        {
            ControlId ret = null;
            // An empty idList splits into one empty entry, which matches nothing, so the result is
            // null.
            var ids = idList.Split(new char[] { ';' });
            foreach(var id in ids)
            {
                ret = ControlIds.Find(x => x.IdAsHexString.Equals(id, StringComparison.InvariantCultureIgnoreCase));
                // Stops at the first hit, so earlier ids in the list take priority: for
                // "0x00c4;0x00c5" with both present, the 0x00c4 control is returned.
                if (ret != null) break;
            }
            return ret;
        }

        /// <summary>
        /// Same search as GetControlById, run over FnControlIds.
        /// </summary>
        public FnControlId GetFnControlById(string idList)
        {
            FnControlId ret = null;
            var ids = idList.Split(new char[] { ';' });
            foreach (var id in ids)
            {
                ret = FnControlIds.Find(x => x.IdAsHexString.Equals(id, StringComparison.InvariantCultureIgnoreCase));
                if (ret != null) break;
            }
            return ret;
        }

        /// <summary>
        /// Same search over Gestures; gesture ids are written without padding (196 as "0xc4"), so
        /// the list must use that shorter form.
        /// </summary>
        public Gestures.Gesture GetGestureById(string idList)
        {
            Gestures.Gesture ret = null;
            var ids = idList.Split(new char[] { ';' });
            foreach (var id in ids)
            {
                ret = Gestures.Find(x => x.IdAsHexString.Equals(id, StringComparison.InvariantCultureIgnoreCase));
                if (ret != null) break;
            }
            return ret;
        }

        /// <summary>
        /// Searches FnGestures; the result is typed as the base Gesture, which every FnGesture is.
        /// </summary>
        public Gestures.Gesture GetFnGestureById(string idList)
        {
            Gestures.Gesture ret = null;
            var ids = idList.Split(new char[] { ';' });
            foreach (var id in ids)
            {
                ret = FnGestures.Find(x => x.IdAsHexString.Equals(id, StringComparison.InvariantCultureIgnoreCase));
                if (ret != null) break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Flat set of Int32 attributes; an attribute absent from the XML leaves its property at 0, so
    /// 0 and absence cannot be told apart.
    /// </summary>
    [XmlType("capabilities")]
    public class Capabilites
    {
        [XmlAttribute("ratchets")] public Int32 Ratchets { get; set; }
        [XmlAttribute("timeunit")] public Int32 TimeUnit { get; set; }
        [XmlAttribute("res")] public Int32 Res { get; set; }
        [XmlAttribute("timestamp")] public Int32 TimeStamp { get; set; }
        [XmlAttribute("touch")] public Int32 Touch { get; set; }
        [XmlAttribute("proxy")] public Int32 Proxy { get; set; }
        [XmlAttribute("singletap")] public Int32 SingleTap { get; set; }
        [XmlAttribute("rotdir")] public Int32 RotDir { get; set; }
    }

    /// <summary>
    /// Groups the global settings with two ConfigurationBase blocks, read from the standard and
    /// duolink elements.
    /// </summary>
    [XmlType("configuration")]
    public class Configuration
    {
        [XmlElement("global")] public Global Global { get; set; }

        [XmlElement("standard")] public ConfigurationBase Standard { get; set; }

        [XmlElement("duolink")] public ConfigurationBase Duolink { get; set; }
    }

    /// <summary>
    /// Horizontal-speed settings stored as plain Int32 attributes; no check here ties the min, max,
    /// step and current values to each other.
    /// </summary>
    [XmlType("global")]
    public class Global
    {
        [XmlAttribute("invdir")] public Int32 InvDir { get; set; }

        [XmlAttribute("minhspeed")] public Int32 MinHSpeed { get; set; }
        [XmlAttribute("maxhspeed")] public Int32 MaxHSpeed { get; set; }
        [XmlAttribute("stephspeed")] public Int32 StepHSpeed { get; set; }

        [XmlAttribute("curhspeed")] public Int32 CurHSpeed { get; set; }
    }
    /// <summary>
    /// Its actiongroup attribute and task element are both views onto one GestureAction held in
    /// ActionGroup, so the XML stays flat while code works with a single object.
    /// </summary>
    public class ConfigurationBase
    {
        [XmlAttribute("actiongrouplist")] public string ActionGroupList { get; set; }

        [XmlIgnore]
        public Gestures.GestureAction ActionGroup { get; set; }
        [XmlAttribute("actiongroup")]
        public string SerializedActionGroup
        {
            // Returns null while no ActionGroup exists, which makes the serializer leave the
            // attribute out.
            get { return ActionGroup?.Id; }
            set{
                // Creates the GestureAction on first use; whichever of the attribute or the task
                // element is read first creates it, and the other fills the same instance. Even a
                // null value creates an empty GestureAction.
                if(ActionGroup == null) ActionGroup = new Gestures.GestureAction();
                ActionGroup.Id = value;
            }
        }

        [XmlElement("task")]
        public Task Task { get{
                // Null when ActionGroup is absent, so no task element is written.
                return ActionGroup?.Task;
            }
            set{
                // Same lazy creation as SerializedActionGroup, keeping Id and Task on one shared
                // object.
                if(ActionGroup == null) ActionGroup = new Gestures.GestureAction();
                ActionGroup.Task = value;
            }
        }
    }

    /// <summary>
    /// A control entry; its id text uses the same padded hex form as FeatureId, and that text is
    /// what Feature's lookup methods compare.
    /// </summary>
    [XmlType("controlid")]
    public class ControlId 
    {
        [XmlIgnore] // hex string for serialization
        public Int32 Id { get; set; }

        [XmlAttribute("id")]
        public string IdAsHexString
        {
            get => $"0x{Id:x4}";
            set
            {
                var realValue = value;
                if (realValue.StartsWith("0x"))
                {
                    realValue = realValue.Substring(2, realValue.Length - 2);
                }

                // Parses like FeatureIdAsHexString: "0x0052" gives 82.
                Id = Int32.Parse(realValue, System.Globalization.NumberStyles.HexNumber);
            }
        }

        [XmlAttribute("reprogrammable")] public bool Reprogrammable { get; set; }

        /// <summary>
        /// Catch-all for unmapped attributes; RawWheel, RawXY and Unknown read and write entries
        /// here by name through the Optional* helpers.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] OptionalAttributes;

        [XmlIgnore]
        public Int32? RawWheel
        {
            get => OptionalInt32.GetValue(OptionalAttributes, "rawwheel");
            set => OptionalInt32.SetValue(OptionalAttributes, "rawwheel", value);
        }

        [XmlIgnore]
        public Int32? RawXY
        {
            get => OptionalInt32.GetValue(OptionalAttributes, "rawxy");
            set => OptionalInt32.SetValue(OptionalAttributes, "rawxy", value);
        }

        [XmlAttribute("type")] public string Type { get; set; }

        [XmlAttribute("fpos")] public string FPos { get; set; }

        /// <summary>
        /// The id-list attributes are stored as unparsed strings; nothing in this class splits
        /// them.
        /// </summary>
        [XmlAttribute("taskidlist")] public string TaskIdList { get; set; }

        [XmlElement("task")] public Task Task { get; set; }

        [XmlAttribute("gestureidlist")] public string GestureIdList { get; set; }

        [XmlArray("remappableids")] public List<RemappableId> RemappableIdList { get; set; }

        [XmlAttribute("actiongrouplist")] public string ActionGroupListId { get; set; }

        [XmlAttribute("actiongroup")] public string ActionGroup { get; set; }

        [XmlArray("actions")] public List<Gestures.GestureAction> Actions { get; set; }

        [XmlIgnore]
        public Boolean? Unknown
        {
            get => OptionalBoolean.GetValue(OptionalAttributes, "unknown");
            set => OptionalBoolean.SetValue(OptionalAttributes, "unknown", value);
        }
    }

    /// <summary>
    /// Adds no members; it differs from ControlId only by its XML element name fn_controlid, used
    /// for the FnControlIds items.
    /// </summary>
    [XmlType("fn_controlid")]
    public class FnControlId : ControlId
    {
    }

    /// <summary>
    /// A name and value pair kept as plain strings, plus any further attributes in
    /// OptionalAttributes.
    /// </summary>
    [XmlType("param")]
    public class Parameter
    {
        [XmlAttribute("name")] public string Name { get; set; }

        [XmlAttribute("value")] public string Value { get; set; }
        [XmlAnyAttribute] public XmlAttribute[] OptionalAttributes;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading.
        /// </summary>
        public Parameter() { }
        public Parameter(string name, string val)
        {
            this.Name = name;
            this.Value = val;
        }
    }

    /// <summary>
    /// Pairs a control id with a task id, both written as "0x" plus at least four hex digits and
    /// parsed back the same way as FeatureId.
    /// </summary>
    [XmlType("remappableid")]
    public class RemappableId
    {
        [XmlIgnore] // hex string for serialization
        public Int32 ControlId { get; set; }

        [XmlAttribute("controlid")]
        public string ControlIdAsHexString
        {
            get => $"0x{this.ControlId:x4}";
            set
            {
                var realValue = value;
                if (realValue.StartsWith("0x"))
                {
                    realValue = realValue.Substring(2, realValue.Length - 2);
                }

                this.ControlId = Int32.Parse(realValue, System.Globalization.NumberStyles.HexNumber);
            }
        }

        [XmlIgnore] // hex string for serialization
        public Int32 TaskId { get; set; }

        [XmlAttribute("taskid")]
        public string TaskIdAsHexString
        {
            get => $"0x{TaskId:x4}";
            set
            {
                var realValue = value;
                if (realValue.StartsWith("0x"))
                {
                    realValue = realValue.Substring(2, realValue.Length - 2);
                }

                TaskId = Int32.Parse(realValue, System.Globalization.NumberStyles.HexNumber);
            }
        }
    }

    /// <summary>
    /// Unlike the other ids, Id is kept as raw text with no hex conversion. DefaultTask is a single
    /// task element, while the long and short lists each sit in their own wrapper element.
    /// </summary>
    [XmlType("event")]
    public class EventId
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("task")] public Task DefaultTask { get; set; }

        [XmlArray("longtasklist")] public List<Task> LongTaskList { get; set; }

        [XmlArray("shorttasklist")] public List<Task> ShortTaskList { get; set; }
    }
}
