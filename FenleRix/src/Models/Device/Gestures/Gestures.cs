/*
 * Maps gesture definitions from device XML for XmlSerializer. Gesture carries a hex id, a list of
 * GestureAction entries, a GestureTask and many optional settings; each optional value sits in a
 * nullable XmlIgnore property and reaches the XML through a string proxy that returns null to
 * leave the attribute out. Boolean proxies write "1" or "0" and read "1" or any casing of "true"
 * as true, while numeric proxies parse decimal text. Attributes with no member collect in
 * OptionalAttributes and are reached by name through Optional* helpers. GestureTaskList groups
 * GestureTask entries, and GestureAction pairs an id with a Task and can copy itself.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using FenleRix.Models.Assignments;
using FenleRix.Models.Types;
using System.Xml;
namespace FenleRix.Models.Device.Gestures
{
    [XmlType("gesture")]
    public class Gesture
    {
        /// <summary>
        /// Numeric id; IdAsHexString is its XML form.
        /// </summary>
        [XmlIgnore] // hex string for serialization
        public Int32 Id { get; set; }


        [XmlAttribute("id")]
        public string IdAsHexString
        {
            // Format x has no padding, so 196 is written "0xc4", not the "0x00c4" form the control
            // ids in Features use; lookups by gesture id must match this shorter text.
            get => $"0x{Id:x}";
            set
            {
                var realValue = value;
                // Only a lowercase "0x" is stripped before the hex parse; "0X" leaves text that
                // Int32.Parse rejects with FormatException.
                if (realValue.StartsWith("0x"))
                {
                    realValue = realValue.Substring(2, realValue.Length - 2);
                }

                Id = Int32.Parse(realValue, System.Globalization.NumberStyles.HexNumber);
            }
        }

        /// <summary>
        /// Written inside an actions wrapper element with one child element per GestureAction.
        /// </summary>
        [XmlArray("actions")] public List<GestureAction> Actions { get; set; }

        [XmlAttribute("gestureidlist")]
        public string GestureIdList { get; set; }

        [XmlElement("gesturetask")]
        public GestureTask GestureTask { get; set; }

        [XmlAttribute("class")]
        public string Class { get; set; }

        [XmlAttribute("index")]
        public Int16 Index { get; set; }

        [XmlAttribute("uitab")]
        public Int16 UITab { get; set; }

        [XmlAttribute("actiongrouplist")]
        public string ActionGroupListId { get; set; }

        [XmlAttribute("actiongroup")]
        public string ActionGroup { get; set; }

        /// <summary>
        /// Collects attributes with no mapped member; MinimumOSVersion and MaximumOSVersion read
        /// minver and maxver from here through OptionalDouble.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] OptionalAttributes;

        [XmlIgnore]
        public Double? MinimumOSVersion
        {
            get => OptionalDouble.GetValue(OptionalAttributes, "minver");
            set => OptionalDouble.SetValue(OptionalAttributes, "minver", value);
        }

        [XmlIgnore]
        public Double? MaximumOSVersion
        {
            get => OptionalDouble.GetValue(OptionalAttributes, "maxver");
            set => OptionalDouble.SetValue(OptionalAttributes, "maxver", value);
        }

        /// <summary>
        /// Null means the can_enable attribute is absent; the same three-state pattern repeats for
        /// EnableDefault, CanDivert, ShowInUI, UIDefault and Persistent.
        /// </summary>
        [XmlIgnore]
        public Boolean? CanEnable { get; set; }

        [XmlAttribute("can_enable")]
        public string CanEnableAsNullableBoolean
        {
            // Returning null for an unset value makes the serializer leave the attribute out; true
            // is written "1" and false "0".
            get => CanEnable.HasValue ? $"{(CanEnable.Value ? 1 : 0)}" : null;
            set
            {
                if (value == null)
                {
                    CanEnable = null;
                    return;
                }
                // Anything other than "1" or a case-insensitive "true" reads as false: "TRUE"
                // gives true, while "yes", "0" and an empty string give false. The comparison uses
                // the current culture.
                CanEnable = value == "1" || (String.Compare(value, "true", true)==0);
            }
        }

        [XmlIgnore]
        public Boolean? EnableDefault { get; set; }

        [XmlAttribute("enable_default")]
        public string EnableDefaultAsNullableBoolean
        {
            get => EnableDefault.HasValue ? $"{(EnableDefault.Value ? 1 : 0)}" : null;
            set
            {
                if (value == null)
                {
                    EnableDefault = null;
                    return;
                }
                EnableDefault = value == "1" || (String.Compare(value, "true", true) == 0);
            }
        }

        [XmlIgnore]
        public Boolean? CanDivert { get; set; }

        [XmlAttribute("can_divert")]
        public string CanDivertAsNullableBoolean
        {
            get => CanDivert.HasValue ? $"{(CanDivert.Value ? 1 : 0)}" : null;
            set
            {
                if (value == null)
                {
                    CanDivert = null;
                    return;
                }
                CanDivert = value == "1" || (String.Compare(value, "true", true) == 0);
            }
        }

        [XmlIgnore]
        public Boolean? ShowInUI { get; set; }

        [XmlAttribute("show_in_ui")]
        public string ShowInUIAsNullableBoolean
        {
            get => ShowInUI.HasValue ? $"{(ShowInUI.Value ? 1 : 0)}" : null;
            set
            {
                if (value == null)
                {
                    ShowInUI = null;
                    return;
                }
                ShowInUI = value == "1" || (String.Compare(value, "true", true) == 0);
            }
        }

        [XmlIgnore]
        public Boolean? UIDefault { get; set; }

        [XmlAttribute("ui_default")]
        public string UIDefaultAsNullableBoolean
        {
            get => UIDefault.HasValue ? $"{(UIDefault.Value ? 1 : 0)}" : null;
            set
            {
                if (value == null)
                {
                    UIDefault = null;
                    return;
                }
                UIDefault = value == "1" || (String.Compare(value, "true", true) == 0);
            }
        }

        [XmlIgnore]
        public Boolean? Persistent { get; set; }

        [XmlAttribute("persistent")]
        public string PersistentAsNullableBoolean
        {
            get => Persistent.HasValue ? $"{(Persistent.Value ? 1 : 0)}" : null;
            set
            {
                if (value == null)
                {
                    Persistent = null;
                    return;
                }
                Persistent = value == "1" || (String.Compare(value, "true", true) == 0);
            }
        }

        /// <summary>
        /// Nullable decimal value; null leaves the specs attribute out.
        /// </summary>
        [XmlIgnore]
        public Int32? Specs { get; set; }

        [XmlAttribute("specs")]
        public string SpecsAsString
        {
            get => (Specs != null) ? $"{Specs}" : null;
            set
            {
                // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -3 "
                // parses to -3; an empty or non-numeric string throws FormatException rather than
                // becoming null.
                if (value != null) Specs = Int32.Parse(value, System.Globalization.NumberStyles.Integer);
                else Specs = null;
            }
        }

        /// <summary>
        /// The four horizontal-speed values use the attribute names of Global in Features
        /// (minhspeed, maxhspeed, stephspeed, curhspeed) but are nullable and unsigned here.
        /// </summary>
        [XmlIgnore]
        public UInt32? HorScrollMin { get; set; }

        [XmlAttribute("minhspeed")]
        public string HorScrollMinAsString
        {
            get
            {
                if (HorScrollMin == null) return null;
                return HorScrollMin.ToString();
            }
            set
            {
                // Unlike SpecsAsString, an empty string or the word "null" in any casing clears
                // the value instead of throwing.
                if (String.IsNullOrEmpty(value)
                    || value.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                {
                    HorScrollMin = null;
                    return;
                }
                // Parsed as Int32 and then cast, so the accepted text range is that of Int32: text
                // above 2147483647 throws OverflowException, and in an unchecked context "-1"
                // becomes 4294967295.
                HorScrollMin = (UInt32)Int32.Parse(value, System.Globalization.NumberStyles.Integer);
            }
        }

        [XmlIgnore]
        public UInt32? HorScrollMax { get; set; }

        [XmlAttribute("maxhspeed")]
        public string HorScrollMaxAsString
        {
            get
            {
                if (HorScrollMax == null) return null;
                return HorScrollMax.ToString();
            }
            set
            {
                if (String.IsNullOrEmpty(value)
                    || value.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                {
                    HorScrollMax = null;
                    return;
                }
                // Same parse-then-cast rule as HorScrollMinAsString.
                HorScrollMax = (UInt32)Int32.Parse(value, System.Globalization.NumberStyles.Integer);
            }
        }

        [XmlIgnore]
        public UInt32? HorScrollInt { get; set; }

        [XmlAttribute("stephspeed")]
        public string HorScrollIIntAsString
        {
            get
            {
                if (HorScrollInt == null) return null;
                return HorScrollInt.ToString();
            }
            set
            {
                if (String.IsNullOrEmpty(value)
                    || value.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                {
                    HorScrollInt = null;
                    return;
                }
                // Same rule again, feeding HorScrollInt from the stephspeed attribute.
                HorScrollInt = (UInt32)Int32.Parse(value, System.Globalization.NumberStyles.Integer);
            }
        }

        [XmlIgnore]
        public UInt32? HorScrollVal { get; set; }

        [XmlAttribute("curhspeed")]
        public string HorScrollSpeedAsString
        {
            get
            {
                if (HorScrollVal == null) return null;
                return HorScrollVal.ToString();
            }
            set
            {
                if (String.IsNullOrEmpty(value)
                    || value.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                {
                    HorScrollVal = null;
                    return;
                }
                // Same rule, feeding HorScrollVal from the curhspeed attribute.
                HorScrollVal = (UInt32)Int32.Parse(value, System.Globalization.NumberStyles.Integer);
            }
        }

        [XmlIgnore]
        public Int32? Params { get; set; }

        [XmlAttribute("params")]
        public string ParamsAsString
        {
            get => (Params != null) ? $"{Params}" : null;
            set
            {
                // Same parse rules as SpecsAsString: null clears, any other text must be a decimal
                // Int32.
                if (value != null) Params = Int32.Parse(value, System.Globalization.NumberStyles.Integer);
                else Params = null;
            }
        }

        [XmlElement("task")] public Task Task { get; set; }
    }

    /// <summary>
    /// Adds nothing; the fn_gesture element name alone marks the Fn variant used in
    /// Feature.FnGestures.
    /// </summary>
    [XmlType("fn_gesture")]
    public class FnGesture : Gesture
    {
    }

    /// <summary>
    /// XmlElement on the list writes each gesturetask element directly under gesturetasklist, with
    /// no wrapper element.
    /// </summary>
    [XmlType("gesturetasklist")]
    public class GestureTaskList
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("gesturetask")]
        public List<GestureTask> GestureTasks { get; set; }
    }

    /// <summary>
    /// Its Id uses the same unpadded hex form as Gesture.
    /// </summary>
    [XmlType("gesturetask")]
    public class GestureTask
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

        [XmlIgnore]
        public Boolean? Enabled { get; set; }

        [XmlAttribute("enabled")]
        public string EnabledAsNullableBoolean
        {
            get => Enabled.HasValue ? $"{(Enabled.Value ? 1 : 0)}" : null;
            set
            {
                if (value == null)
                {
                    Enabled = null;
                    return;
                }
                // Same rule as Gesture's flags: "1" or case-insensitive "true" is true, other text
                // false.
                Enabled = value == "1" || String.Compare(value, "true", true) == 0;
            }
        }

        [XmlIgnore]
        public Boolean? Progressive { get; set; }

        [XmlAttribute("progressive")]
        public string ProgressiveAsNullableBoolean
        {
            get => Progressive.HasValue ? $"{(Progressive.Value ? 1 : 0)}" : null;
            set
            {
                // The same null-or-boolean rule as EnabledAsNullableBoolean folded into one
                // conditional; the Boolean? cast gives both branches a common type.
                Progressive = (value == null) ? (Boolean?)null : (value == "1" || String.Compare(value, "true", true) == 0);
            }
        }

        /// <summary>
        /// Unmapped attributes land here; the three pointer-speed properties read min, cur and max
        /// from it through OptionalHexInt32.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] OptionalAttributes;

        [XmlIgnore]
        public Int32? PointerSpeed_Min
        {
            get => OptionalHexInt32.GetValue(OptionalAttributes, "min");
            set => OptionalHexInt32.SetValue(OptionalAttributes, "min", value);
        }

        [XmlIgnore]
        public Int32? PointerSpeed_Cur
        {
            get => OptionalHexInt32.GetValue(OptionalAttributes, "cur");
            set => OptionalHexInt32.SetValue(OptionalAttributes, "cur", value);
        }

        [XmlIgnore]
        public Int32? PointerSpeed_Max
        {
            get => OptionalHexInt32.GetValue(OptionalAttributes, "max");
            set => OptionalHexInt32.SetValue(OptionalAttributes, "max", value);
        }
    }

    [XmlType("action")]
    public class GestureAction
    {
        [XmlAttribute("id")] public string Id { get; set; }

        [XmlElement("task")] public Task Task { get; set; }

        /// <summary>
        /// Builds a new GestureAction with the same Id; Task is duplicated through its own Copy
        /// method and stays null when the source has none. Setting the copy's Id leaves the
        /// source's Id unchanged.
        /// </summary>
        public GestureAction Copy()
        {
            var ret = new GestureAction {Id = this.Id};
            if (this.Task != null) ret.Task = Task.Copy();
            return ret;
        }
    }
}
