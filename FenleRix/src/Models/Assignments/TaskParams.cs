using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using LanbeTro;
using Newtonsoft.Json.Linq;
using LanbeTro.Models;

namespace FenleRix.Models.Assignments {
    /// <summary>
    /// a class containing all parameters - both serialized and non serialized
    /// </summary>
    public class TaskParams {
        /// <summary>
        /// A read / write property representing the actionid of the task params class.
        /// </summary>
        [XmlAttribute("actionid")]
        public string ActionId { get; set; }

        /// <summary>
        /// A read / write property representing the alt key state of the task params class as a boolean
        /// </summary>
        [XmlIgnore]
        public bool? AltKey { get; set; }

        /// <summary>
        /// A read / write property representing the alt key state of the task params class as a nullable boolean
        /// </summary>
        [XmlAttribute("alt")]
        public string AltKeyAsNullableBoolean {
            // A null flag returns null, so XmlSerializer omits the attribute instead of writing
            // it.
            get {
                if (AltKey == null) {
                    return null;
                }
                return $"{(AltKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    AltKey = null;
                } else {
                    // Only "1" or "true" in any case gives true. Every other non-null text,
                    // including "yes" or "", yields false rather than null, and the getter always
                    // writes "1" or "0".
                    AltKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the right alt key state of the task params class as a boolean
        /// </summary>
        [XmlIgnore]
        public bool? RightAltKey { get; set; }

        /// <summary>
        /// A read / write property representing the right alt key state of the task params class as a nullable boolean
        /// </summary>
        [XmlAttribute("ralt")]
        public string RightAltKeyAsNullableBoolean {
            get {
                if (RightAltKey == null) {
                    return null;
                }
                return $"{(RightAltKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    RightAltKey = null;
                } else {
                    RightAltKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing whether the thumbwheel is invertible for the task params class as a boolean
        /// </summary>
        [XmlIgnore]
        public bool? CanThumbwheelInvert { get; set; }

        /// <summary>
        /// A read / write property representing whether the thumbwheel is invertible for the task params class as a nullable boolean
        /// </summary>
        [XmlAttribute("canthumbwheelinvert")]
        public string CanThumbwheelInvertAsString {
            get {
                if (CanThumbwheelInvert == null) {
                    return null;
                }
                return $"{(CanThumbwheelInvert.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    CanThumbwheelInvert = null;
                } else {
                    CanThumbwheelInvert = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing thumbwheel is reversed for the task params class as a boolean
        /// </summary>
        [XmlIgnore]
        public bool? IsThumbwheelInverted { get; set; }

        /// <summary>
        /// A read / write property representing thumbwheel is reversed of the task params class as a nullable boolean
        /// </summary>
        [XmlAttribute("thumbwheelinverted")]
        public string IsThumbwheelInvertedAsString {
            get {
                if (IsThumbwheelInverted == null) {
                    return null;
                }
                return $"{(IsThumbwheelInverted.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    IsThumbwheelInverted = null;
                } else {
                    IsThumbwheelInverted = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the Control Id of the task params class
        /// </summary>
        [XmlIgnore]
        public uint? ControlId { get; set; }

        /// <summary>
        /// A read / write property representing the Control Id of the task params class as a hex string
        /// </summary>
        [XmlAttribute("controlid")]
        public string ControlIdAsHexString {
            get {
                if (ControlId == null) {
                    return null;
                }
                // Written as lowercase hex padded to at least four digits, for example 26 becomes
                // "0x001a" and 70000 becomes "0x11170". The setter reads this form back.
                return $"0x{ControlId:x4}";
            }
            set {
                string hexVal = value;
                // An empty string or the literal text "null" (any case) clears the id, so the
                // attribute round-trips from JSON or XML that wrote "null".
                if (string.IsNullOrEmpty(hexVal) || hexVal.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    ControlId = null;
                } else {
                    if (hexVal.StartsWith("0x"))
                        hexVal = hexVal.Substring(2, hexVal.Length - 2);

                    // Parsing as Int32 before the cast means ids above 0x7FFFFFFF throw
                    // OverflowException even though ControlId is uint; for example "0xFFFF" gives
                    // 65535. Only a lowercase "0x" prefix is stripped, so "0X1A" reaches Parse
                    // with the X and throws FormatException.
                    ControlId = (uint)Int32.Parse(hexVal, NumberStyles.HexNumber);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the Dpi1 of the task params class
        /// </summary>
        [XmlIgnore]
        public uint? Dpi1 { get; set; }

        /// <summary>
        /// A read / write property representing the Dpi1 of the task params class as a string
        /// </summary>
        [XmlAttribute("dpi1")]
        public string Dpi1AsString {
            get {
                if (Dpi1 == null) {
                    return null;
                }
                return $"{Dpi1}";
            }
            set {
                if (string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    Dpi1 = null;
                } else {
                    // The parse goes through Int32, so a negative text such as "-1" is accepted
                    // and wraps to 4294967295 when cast to uint, and values above Int32.MaxValue
                    // throw.
                    Dpi1 = (uint)Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the Dpi2 of the task params class
        /// </summary>
        [XmlIgnore]
        public uint? Dpi2 { get; set; }

        /// <summary>
        /// A read / write property representing the Dpi2 of the task params class as a string
        /// </summary>
        [XmlAttribute("dpi2")]
        public string Dpi2AsString {
            get {
                if (Dpi2 == null) {
                    return null;
                }
                return $"{Dpi2}";
            }
            set {
                if (string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    Dpi2 = null;
                } else {
                    // A negative text wraps to a large uint here, as for dpi1.
                    Dpi2 = (uint)Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the command of the task params class
        /// </summary>
        [XmlAttribute("command")]
        public string Command { get; set; }

        /// <summary>
        /// A read / write property representing the command of the task params class
        /// </summary>
        [XmlAttribute("command7")]
        public string Command7 { get; set; }

        /// <summary>
        /// A read / write property representing the command of the task params class
        /// </summary>
        [XmlAttribute("command8")]
        public string Command8 { get; set; }

        /// <summary>
        /// A read / write property representing the command of the task params class
        /// </summary>
        [XmlAttribute("command10")]
        public string Command10 { get; set; }

        /// <summary>
        /// A read / write property representing the commandlineargs of the task params class
        /// </summary>
        [XmlAttribute("commandlineargs")]
        public string CommandLineArgs { get; set; }

        /// <summary>
        /// A read / write property representing the clientname of the task params class
        /// </summary>
        [XmlAttribute("clientname")]
        public string ClientName { get; set; }

        /// <summary>
        /// A read / write property representing the configure value of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? Configure { get; set; }

        /// <summary>
        /// A read / write property representing the configure value of the task params class as a string ("0" or "1").
        /// </summary>
        [XmlAttribute("configure")]
        public string ConfigureAsNullableBoolean {
            get {
                if (Configure == null) {
                    return null;
                }
                return $"{(Configure.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    Configure = null;
                } else {
                    Configure = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the ctrl key value of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? CtrlKey { get; set; }

        /// <summary>
        /// A read / write property representing the ctrl key value of the task params class
        /// </summary>
        [XmlAttribute("ctrl")]
        public string CtrlKeyAsNullableBoolean {
            get {
                if (CtrlKey == null) {
                    return null;
                }
                return $"{(CtrlKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    CtrlKey = null;
                } else {
                    CtrlKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the right ctrl key value of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? RightCtrlKey { get; set; }

        /// <summary>
        /// A read / write property representing the right ctrl key of the task params class
        /// </summary>
        [XmlAttribute("rctrl")]
        public string RightCtrlKeyAsNullableBoolean {
            get {
                if (RightCtrlKey == null) {
                    return null;
                }
                return $"{(RightCtrlKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    RightCtrlKey = null;
                } else {
                    RightCtrlKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the executable of the task params class
        /// </summary>
        [XmlAttribute("exe")]
        public string Executable { get; set; }

        /// <summary>
        /// A read / write property representing extended key down of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? ExtKey { get; set; }

        /// <summary>
        /// A read / write property representing extended key down of the task params class
        /// </summary>
        [XmlAttribute("extkey")]
        public string ExtKeyAsNullableBoolean {
            get {
                if (ExtKey == null) {
                    return null;
                }
                return $"{(ExtKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    ExtKey = null;
                } else {
                    ExtKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing right extended key down of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? RightExtKey { get; set; }

        /// <summary>
        /// A read / write property representing right extended key down of the task params class
        /// </summary>
        [XmlAttribute("rextkey")]
        public string RightExtKeyAsNullableBoolean {
            get {
                if (RightExtKey == null) {
                    return null;
                }
                return $"{(RightExtKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    RightExtKey = null;
                } else {
                    RightExtKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the featureid of the task params class
        /// </summary>
        [XmlIgnore]
        public uint? FeatureId { get; set; }

        /// <summary>
        /// A read / write property representing the featureid of the task params class as a hex string
        /// </summary>
        [XmlAttribute("featureid")]
        public string FeatureIdAsHexString {
            get {
                if (FeatureId == null) {
                    return null;
                }
                // Same format as controlid: 26 becomes "0x001a". Longer values are not truncated.
                return $"0x{FeatureId:x4}";
            }
            set {
                string hexVal = value;
                if (string.IsNullOrEmpty(hexVal) || hexVal.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    FeatureId = null;
                } else {
                    if (hexVal.StartsWith("0x"))
                        hexVal = hexVal.Substring(2, hexVal.Length - 2);

                    // Int32 parse then cast, so values above 0x7FFFFFFF overflow. Only a lowercase
                    // "0x" prefix is removed before parsing.
                    FeatureId = (uint)Int32.Parse(hexVal, NumberStyles.HexNumber);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the leftscroll setting of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? LeftScroll { get; set; }

        /// <summary>
        /// A read / write property representing the leftscroll setting of the task params class as a string
        /// </summary>
        [XmlAttribute("leftscroll")]
        public string LeftScrollAsNullableBoolean {
            get {
                if (LeftScroll == null) {
                    return null;
                }
                return $"{(LeftScroll.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    LeftScroll = null;
                } else {
                    LeftScroll = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the lookup path setting of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? LookUpPath { get; set; }

        /// <summary>
        /// A read / write property representing the lookup path setting of the task params class as a string
        /// </summary>
        [XmlAttribute("lookuppath")]
        public string LookUpPathAsNullableBoolean {
            get {
                if (LookUpPath == null) {
                    return null;
                }
                return $"{(LookUpPath.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    LookUpPath = null;
                } else {
                    LookUpPath = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the foldername of the task params class
        /// </summary>
        [XmlAttribute("foldername")]
        public string FolderName { get; set; }

        /// <summary>
        /// A read / write property representing the name of the task params class
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// A read / write property representing whether to open a file of the task params class as a string
        /// </summary>
        [XmlIgnore]
        public bool? OpenFile { get; set; }

        /// <summary>
        /// A read / write property representing whether to open a file of the task params class as a string
        /// </summary>
        [XmlAttribute("openfile")]
        public string OpenFileAsNullableBoolean {
            get {
                if (OpenFile == null) {
                    return null;
                }
                return $"{(OpenFile.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    OpenFile = null;
                } else {
                    OpenFile = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing whether to open a folder of the task params class as a string
        /// </summary>
        [XmlIgnore]
        public bool? OpenFolder { get; set; }

        /// <summary>
        /// A read / write property representing whether to open a folder of the task params class as a string
        /// </summary>
        [XmlAttribute("openfolder")]
        public string OpenFolderAsNullableBoolean {
            get {
                if (OpenFolder == null) {
                    return null;
                }
                return $"{(OpenFolder.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    OpenFolder = null;
                } else {
                    OpenFolder = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the progressive boolean of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? Progressive { get; set; }

        /// <summary>
        /// A read / write property representing the progressive boolean of the task params class as a string
        /// </summary>
        [XmlAttribute("progressive")]
        public string ProgressiveAsNullableBoolean {
            get {
                if (Progressive == null) {
                    return null;
                }
                return $"{(Progressive.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    Progressive = null;
                } else {
                    Progressive = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }
        
        /// <summary>
        /// A read / write property representing the ratchet value of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? Rachet { get; set; }

        /// <summary>
        /// A read / write property representing the ratchet value of the task params class as a string
        /// </summary>
        [XmlAttribute("ratchet")]
        public string RachetAsNullableBoolean {
            get {
                if (Rachet == null) {
                    return null;
                }
                return $"{(Rachet.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    Rachet = null;
                } else {
                    Rachet = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the shift key down boolean of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? ShiftKey { get; set; }

        /// <summary>
        /// A read / write property representing the shift key down boolean of the task params class as a string
        /// </summary>
        [XmlAttribute("shift")]
        public string ShiftKeyAsNullableBoolean {
            get {
                if (ShiftKey == null) {
                    return null;
                }
                return $"{(ShiftKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    ShiftKey = null;
                } else {
                    ShiftKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the right shift key down boolean of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? RightShiftKey { get; set; }

        /// <summary>
        /// A read / write property representing the right shift key down boolean of the task params class as a string
        /// </summary>
        [XmlAttribute("rshift")]
        public string RightShiftKeyAsNullableBoolean {
            get {
                if (RightShiftKey == null) {
                    return null;
                }
                return $"{(RightShiftKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    RightShiftKey = null;
                } else {
                    RightShiftKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the taskid of the task params class
        /// </summary>
        [XmlAttribute("taskid")]
        public string TaskId { get; set; }

        /// <summary>
        /// A read / write property representing the taskrepeat of the task params class
        /// </summary>
        [XmlAttribute("taskrepeat")]
        public string TaskRepeat { get; set; }

        /// <summary>
        /// A read / write property representing the taskdelay of the task params class
        /// </summary>
        [XmlAttribute("taskdelay")]
        public string TaskDelay { get; set; }

        /// <summary>
        /// A read / write property representing the thumbwheel_ratchet of the task params class
        /// </summary>
        [XmlAttribute("thumbwheel_ratchet")]
        public string Thumbwheel_Ratchet { get; set; }

        /// <summary>
        /// A read / write property representing the thumbwheel_factor of the task params class
        /// </summary>
        [XmlAttribute("thumbwheel_factor")]
        public string Thumbwheel_Factor { get; set; }

        /// <summary>
        /// A read / write property representing the virtual key value
        /// </summary>
        [XmlIgnore]
        public int? VirtualKey { get; set; }

        /// <summary>
        /// A read / write property representing the virtual key value of the task params class as a string
        /// </summary>
        [XmlAttribute("vkey")]
        public string VirtualKeyAsNullableBoolean {
            get {
                if (VirtualKey == null) {
                    return null;
                }
                // Written as a plain decimal, which may be negative since VirtualKey is int.
                return $"{VirtualKey.Value}";
            }
            set {
                if (value == null) {
                    VirtualKey = null;
                } else {
                    // Unlike the numeric setters, this one treats an empty string as a value and
                    // throws FormatException on it, and does not accept the text "null".
                    VirtualKey = Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the right virtual key value
        /// </summary>
        [XmlIgnore]
        public int? RightVirtualKey { get; set; }

        /// <summary>
        /// A read / write property representing the right virtual key value of the task params class as a string
        /// </summary>
        [XmlAttribute("rvkey")]
        public string RightVirtualKeyAsNullableBoolean {
            get {
                if (RightVirtualKey == null) {
                    return null;
                }
                return $"{RightVirtualKey.Value}";
            }
            set {
                if (value == null) {
                    RightVirtualKey = null;
                } else {
                    // An empty string throws here, with no "null" text handling, unlike the uint
                    // setters.
                    RightVirtualKey = Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the weburl of the task params class
        /// </summary>
        [XmlAttribute("weburl")]
        public string WebUrl { get; set; }

        /// <summary>
        /// A read / write property representing the win key down value of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? WinKey { get; set; }

        /// <summary>
        /// A read / write property representing the win key down value of the task params class as a nullable boolean
        /// </summary>
        [XmlAttribute("win")]
        public string WinKeyAsNullableBoolean {
            get {
                if (WinKey == null) {
                    return null;
                }
                return $"{(WinKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    WinKey = null;
                } else {
                    WinKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the right win key down value of the task params class
        /// </summary>
        [XmlIgnore]
        public bool? RightWinKey { get; set; }

        /// <summary>
        /// A read / write property representing the right win key down value of the task params class as a nullable boolean
        /// </summary>
        [XmlAttribute("rwin")]
        public string RightWinKeyAsNullableBoolean {
            get {
                if (RightWinKey == null) {
                    return null;
                }
                return $"{(RightWinKey.Value ? 1 : 0)}";
            }
            set {
                if (value == null) {
                    RightWinKey = null;
                } else {
                    RightWinKey = (value == "1" || String.Compare(value, "true", true) == 0);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the minimum horizontal scroll speed value
        /// </summary>
        [XmlIgnore]
        public uint? HorScrollMin { get; set; }

        /// <summary>
        /// A read / write property representing the minimum horizontal scroll speed value
        /// </summary>
        [XmlAttribute("minhspeed")]
        public string HorScrollMinAsString {
            get {
                if (HorScrollMin == null) {
                    return null;
                }
                return $"{HorScrollMin}";
            }
            set {
                if (string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    HorScrollMin = null;
                } else {
                    // A negative text wraps around to a large uint through the Int32 cast.
                    HorScrollMin = (uint)Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the maximum horizontal scroll speed value
        /// </summary>
        [XmlIgnore]
        public uint? HorScrollMax { get; set; }

        /// <summary>
        /// A read / write property representing the maximum horizontal scroll speed value
        /// </summary>
        [XmlAttribute("maxhspeed")]
        public string HorScrollMaxAsString {
            get {
                if (HorScrollMax == null) {
                    return null;
                }
                return $"{HorScrollMax}";
            }
            set {
                if (string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    HorScrollMax = null;
                } else {
                    HorScrollMax = (uint)Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the horizontal scroll speed intensity
        /// </summary>
        [XmlIgnore]
        public uint? HorScrollInt { get; set; }

        /// <summary>
        /// A read / write property representing the horizontal scroll speed intensity
        /// </summary>
        [XmlAttribute("stephspeed")]
        public string HorScrollIIntAsString {
            get {
                if (HorScrollInt == null) {
                    return null;
                }
                return $"{HorScrollInt}";
            }
            set {
                if (string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    HorScrollInt = null;
                } else {
                    HorScrollInt = (uint)Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// A read / write property representing the current horizontal scroll speed value
        /// </summary>
        [XmlIgnore]
        public uint? HorScrollVal { get; set; }

        /// <summary>
        /// A read / write property representing the current horizontal scroll speed value
        /// </summary>
        [XmlAttribute("curhspeed")]
        public string HorScrollSpeedAsString {
            get {
                if (HorScrollVal == null) {
                    return null;
                }
                return $"{HorScrollVal}";
            }
            set {
                if (string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.InvariantCultureIgnoreCase)) {
                    HorScrollVal = null;
                } else {
                    HorScrollVal = (uint)Int32.Parse(value, NumberStyles.Integer);
                }
            }
        }

        /// <summary>
        /// Holds attributes that match no named property so they survive a read-and-write cycle.
        /// Keys are attribute names and values are their text.
        /// </summary>
        [XmlIgnore]
        private Hashtable OtherAttributesDictionary { get; set; }
        [XmlAnyAttribute()]
        public XmlAttribute[] OtherAttributes {
            get {
                if(OtherAttributesDictionary == null) {
                    return null;
                }

                // A throwaway document is used only as the factory for the attribute nodes.
                // Hashtable order is unspecified, so the order of these attributes in the output
                // can differ from the input.
                XmlDocument doc = new XmlDocument();
                XmlAttribute[] attrs = new XmlAttribute[OtherAttributesDictionary.Count];

                int i = 0;
                foreach(DictionaryEntry entry in OtherAttributesDictionary) {
                    // Keys and values are stored as objects; ToString turns them back into
                    // attribute text.
                    attrs[i] = doc.CreateAttribute(entry.Key.ToString());
                    attrs[i].Value = entry.Value.ToString();
                    i++;
                }

                return attrs;
            }
            set {
                // A null array leaves any collected attributes in place rather than clearing them.
                if(value != null) {
                    if(OtherAttributesDictionary == null) {
                        OtherAttributesDictionary = new Hashtable();
                    }

                    foreach(XmlAttribute attribute in value) {
                        // On a repeated name, the first value seen is kept and later ones are
                        // ignored.
                        if(!OtherAttributesDictionary.ContainsKey(attribute.Name)) {
                            OtherAttributesDictionary.Add(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Most fields go through their string forms, which round-trip the same values as the typed
        /// properties. OtherAttributesDictionary is assigned by reference, not duplicated, so
        /// additions to it on either instance show up in both. HorScrollMin, HorScrollMax,
        /// HorScrollInt, HorScrollVal, ExtKey, RightExtKey and FeatureId are copied as typed
        /// values.
        /// </summary>
        public TaskParams Copy() {
            return new TaskParams {
                ActionId = this.ActionId,
                AltKeyAsNullableBoolean = this.AltKeyAsNullableBoolean,
                RightAltKeyAsNullableBoolean = this.RightAltKeyAsNullableBoolean,
                CanThumbwheelInvertAsString = this.CanThumbwheelInvertAsString,
                ClientName = this.ClientName,
                Command = this.Command,
                Command7 = this.Command7,
                Command8 = this.Command8,
                Command10 = this.Command10,
                CommandLineArgs = this.CommandLineArgs,
                ConfigureAsNullableBoolean = this.ConfigureAsNullableBoolean,
                ControlIdAsHexString = this.ControlIdAsHexString,
                CtrlKeyAsNullableBoolean = this.CtrlKeyAsNullableBoolean,
                RightCtrlKeyAsNullableBoolean = this.RightCtrlKeyAsNullableBoolean,
                Dpi1AsString = this.Dpi1AsString,
                Dpi2AsString = this.Dpi2AsString,
                Executable = this.Executable,
                ExtKey = this.ExtKey,
                RightExtKey = this.RightExtKey,
                FeatureId = this.FeatureId,
                FolderName = this.FolderName,
                HorScrollMin = this.HorScrollMin,
                HorScrollMax = this.HorScrollMax,
                HorScrollInt = this.HorScrollInt,
                HorScrollVal = this.HorScrollVal,
                IsThumbwheelInvertedAsString = this.IsThumbwheelInvertedAsString,
                LeftScrollAsNullableBoolean = this.LeftScrollAsNullableBoolean,
                LookUpPathAsNullableBoolean = this.LookUpPathAsNullableBoolean,
                Name = this.Name,
                OpenFileAsNullableBoolean = this.OpenFileAsNullableBoolean,
                OpenFolderAsNullableBoolean = this.OpenFolderAsNullableBoolean,
                ShiftKeyAsNullableBoolean = this.ShiftKeyAsNullableBoolean,
                RightShiftKeyAsNullableBoolean = this.RightShiftKeyAsNullableBoolean,
                VirtualKeyAsNullableBoolean = this.VirtualKeyAsNullableBoolean,
                RightVirtualKeyAsNullableBoolean = this.RightVirtualKeyAsNullableBoolean,
                WebUrl = this.WebUrl,
                WinKeyAsNullableBoolean = this.WinKeyAsNullableBoolean,
                RightWinKeyAsNullableBoolean = this.RightWinKeyAsNullableBoolean,
                RachetAsNullableBoolean = this.RachetAsNullableBoolean,
                TaskId = this.TaskId,
                TaskRepeat = this.TaskRepeat,
                TaskDelay = this.TaskDelay,
                ProgressiveAsNullableBoolean = this.ProgressiveAsNullableBoolean,
                Thumbwheel_Ratchet = this.Thumbwheel_Ratchet,
                Thumbwheel_Factor = this.Thumbwheel_Factor,
                OtherAttributesDictionary = this.OtherAttributesDictionary
            };
        }

        /// <summary>
        /// A static method that converts a task from a plugin into this classes task
        /// </summary>
        /// <param name="existingTaskParams">The tasks existing params</param>
        /// <param name="pluginTask">The task from the ui plugin</param>
        /// <returns>A task params class</returns>
        public static TaskParams ConvertFromPluginTask(TaskParams existingTaskParams, PluginTask pluginTask) {
            // With no existing params, the plugin task is applied to an empty instance.
            var taskParams = new TaskParams();

            if (existingTaskParams != null) {
                // Start from a copy so the caller's existing params are never modified. The copy
                // shares OtherAttributesDictionary with the source, however, so the default branch
                // below can add entries that the source also sees.
                taskParams = existingTaskParams.Copy();
            }

            // Repeat and delay are written only as a pair. A Repeat without a Delay leaves both
            // TaskRepeat and TaskDelay as they were in the copied params.
            if (pluginTask.Repeat != null) {
                if (pluginTask.Delay != null) {
                    taskParams.TaskRepeat = pluginTask.Repeat.Value.ToString();
                    taskParams.TaskDelay = pluginTask.Delay.Value.ToString();
                }
            }

            // An empty Name leaves the copied TaskId in place rather than clearing it.
            if (!string.IsNullOrEmpty(pluginTask.Name)) {
                taskParams.TaskId = pluginTask.Name;
            }

            if (pluginTask.ThumbWheel_Ratchet != null) {
                taskParams.Thumbwheel_Ratchet = pluginTask.ThumbWheel_Ratchet.Value.ToString();
            }

            if (pluginTask.ThumbWheel_Factor != null) {
                taskParams.Thumbwheel_Factor = pluginTask.ThumbWheel_Factor.Value.ToString();
            }

            if (pluginTask.WinParams != null) {
                foreach (var winParam in pluginTask.WinParams) {
                    //Look for the correct language param.
                    try {
                        //LanguageCode Matching based on the language.
                        bool isLanguageParamFound = false;
                        // A param with no language list applies in every UI language.
                        if (winParam.Language != null) {
                            // The UI language is read once per language-restricted param. A param
                            // matches only when one of its listed codes equals the current
                            // LanguageCode exactly, case included.
                            CultureObject culture = CultureHelper.Instance.CultureObject;
                            foreach (var param in winParam.Language) {
                                if (param == culture.LanguageCode) {
                                    isLanguageParamFound = true;
                                    break;
                                }
                            }
                        } else {
                            //Param applies to all languages.
                            isLanguageParamFound = true;
                        }

                        //If no language matched param found, then skip processing.
                        if (!isLanguageParamFound) {
                            continue;
                        }

                        // Params are applied in list order, so a later param with the same name
                        // overwrites an earlier one that also matched the language. A "taskrepeat"
                        // or "taskdelay" param here also overrides the Repeat/Delay values set
                        // above.
                        switch (winParam.Name) {
                            case "progressive": {
                                taskParams.ProgressiveAsNullableBoolean = winParam.Value;
                                break;
                            }
                            case "taskrepeat": {
                                taskParams.TaskRepeat = winParam.Value;
                                break;
                            }
                            case "taskdelay": {
                                taskParams.TaskDelay = winParam.Value;
                                break;
                            }
                            case "taskid": {
                                taskParams.TaskId = winParam.Value;
                                break;
                            }
                            case "canthumbwheelinvert": {
                                taskParams.CanThumbwheelInvertAsString = winParam.Value;
                                break;
                            }
                            case "ctrl": {
                                taskParams.CtrlKeyAsNullableBoolean = winParam.Value;
                                break;
                            }
                            case "rctrl": {
                                taskParams.RightCtrlKeyAsNullableBoolean = winParam.Value;
                                break;
                            }
                            case "configure": {
                                taskParams.ConfigureAsNullableBoolean = winParam.Value;
                                break;
                            }
                            case "clientname": {
                                taskParams.ClientName = winParam.Value;
                                break;
                            }
                            case "command": {
                                taskParams.Command = winParam.Value;
                                break;
                            }
                            case "command7": {
                                taskParams.Command7 = winParam.Value;
                                break;
                            }
                            case "command8": {
                                taskParams.Command8 = winParam.Value;
                                break;
                            }
                            case "command10": {
                                taskParams.Command10 = winParam.Value;
                                break;
                            }

                            case "commandlineargs": {
                                taskParams.CommandLineArgs = winParam.Value;
                                break;
                            }

                            case "dpi1": {
                                taskParams.Dpi1AsString = winParam.Value;
                                break;
                            }

                            case "dpi2": {
                                taskParams.Dpi2AsString = winParam.Value;
                                break;
                            }

                            case "exe": {
                                taskParams.Executable = winParam.Value;
                                break;
                            }

                            case "extkey": {
                                taskParams.ExtKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            case "rextkey": {
                                taskParams.RightExtKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            case "alt": {
                                taskParams.AltKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            case "ralt": {
                                taskParams.RightAltKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            case "foldername": {
                                taskParams.FolderName = winParam.Value;
                                break;
                            }

                            case "featureid": {
                                taskParams.FeatureIdAsHexString = winParam.Value;
                                break;
                            }

                            case "name": {
                                taskParams.Name = winParam.Value;
                                break;
                            }

                            case "shift": {
                                taskParams.ShiftKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            case "rshift": {
                                taskParams.RightShiftKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            case "thumbwheel_factor": {
                                taskParams.Thumbwheel_Factor = winParam.Value;
                                break;
                            }

                            case "thumbwheel_ratchet": {
                                taskParams.Thumbwheel_Ratchet = winParam.Value;
                                break;
                            }

                            case "vkey": {
                                // Unlike the vkey attribute setter, this parses with the current
                                // culture's default integer style. A non-numeric value throws
                                // FormatException, which the catch below turns into a trace,
                                // leaving VirtualKey unchanged.
                                taskParams.VirtualKey = Int32.Parse(winParam.Value);
                                break;
                            }

                            case "rvkey": {
                                // A non-numeric rvkey value throws here and is traced by the
                                // catch, so RightVirtualKey keeps whatever the copied params held.
                                taskParams.RightVirtualKey = Int32.Parse(winParam.Value);
                                break;
                            }

                            case "controlid": {
                                taskParams.ControlIdAsHexString = winParam.Value;
                                break;
                            }

                            case "win": {
                                taskParams.WinKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            case "rwin": {
                                taskParams.RightWinKeyAsNullableBoolean = winParam.Value;
                                break;
                            }

                            // Param names with no matching case are kept as extra attributes, so
                            // they are written back as XML attributes by OtherAttributes.
                            default: {
                                if(taskParams.OtherAttributesDictionary == null) {
                                    taskParams.OtherAttributesDictionary = new Hashtable();
                                }

                                // Hashtable.Add throws on a key already present, so a second
                                // unrecognised param with the same name lands in the catch below,
                                // is traced as a failed conversion and the first value is kept.
                                // The OtherAttributes setter instead skips duplicates silently.
                                taskParams.OtherAttributesDictionary.Add(winParam.Name, winParam.Value);
                                break;
                            }
                        }
                    } catch (System.Exception ex) {
                        GarlanixTracer.TraceWarning($"Failed to convert task param name:{winParam.Name}, value:{winParam.Value}");
                        GarlanixTracer.TraceException(ex);
                    }
                }
            }

            return taskParams;
        }

        /// <summary>
        /// Creates a JObject of non null params
        /// </summary>
        /// <returns>A jobject that represents the non-null params</returns>
        public JObject GetActiveParamsAsJObject() {
            // Only set values are added, so an absent key means null. Keys use the property names,
            // mostly the string-form ones, rather than the XML attribute names.
            JObject paramSet = new JObject();

            // Boolean flags appear as "1" or "0" text here, the same form as the XML attributes.
            if (AltKeyAsNullableBoolean != null) {
                paramSet["AltKeyAsNullableBoolean"] = AltKeyAsNullableBoolean;
            }

            if (CanThumbwheelInvertAsString != null) {
                paramSet["CanThumbwheelInvertAsString"] = CanThumbwheelInvertAsString;
            }

            if (ClientName != null) {
                paramSet["ClientName"] = ClientName;
            }

            if (Command != null) {
                paramSet["Command"] = Command;
            }

            if (Command7 != null) {
                paramSet["Command7"] = Command7;
            }

            if (Command8 != null) {
                paramSet["Command8"] = Command8;
            }

            if (Command10 != null) {
                paramSet["Command10"] = Command10;
            }

            if (CommandLineArgs != null) {
                paramSet["CommandLineArgs"] = CommandLineArgs;
            }

            if(ConfigureAsNullableBoolean != null) {
                paramSet["ConfigureAsNullableBoolean"] = ConfigureAsNullableBoolean;
            }

            // The id appears in its hex form, for example "0x001a".
            if (ControlIdAsHexString != null) {
                paramSet["ControlIdAsHexString"] = ControlIdAsHexString;
            }

            if (CtrlKeyAsNullableBoolean != null) {
                paramSet["CtrlKeyAsNullableBoolean"] = CtrlKeyAsNullableBoolean;
            }

            if (Dpi1AsString != null) {
                paramSet["Dpi1AsString"] = Dpi1AsString;
            }

            if (Dpi2AsString != null) {
                paramSet["Dpi2AsString"] = Dpi2AsString;
            }

            if (Executable != null) {
                paramSet["Executable"] = Executable;
            }

            // ExtKey is taken from the typed value, so it appears as "True" or "False", not "1" or
            // "0" like the other flags.
            if (ExtKey != null) {
                paramSet["ExtKey"] = ExtKey.ToString();
            }

            if (FolderName != null) {
                paramSet["FolderName"] = FolderName;
            }

            // Scroll speeds are written as decimal text from the uint values.
            if (HorScrollMin != null) {
                paramSet["HorScrollMin"] = HorScrollMin.ToString();
            }

            if (HorScrollMax != null) {
                paramSet["HorScrollMax"] = HorScrollMax.ToString();
            }

            if (HorScrollInt != null) {
                paramSet["HorScrollInt"] = HorScrollInt.ToString();
            }

            if (HorScrollVal != null) {
                paramSet["HorScrollVal"] = HorScrollVal.ToString();
            }

            if (IsThumbwheelInvertedAsString != null) {
                paramSet["IsThumbwheelInvertedAsString"] = IsThumbwheelInvertedAsString;
            }

            if (LookUpPathAsNullableBoolean != null) {
                paramSet["LookUpPathAsNullableBoolean"] = LookUpPathAsNullableBoolean;
            }

            if (OpenFileAsNullableBoolean != null) {
                paramSet["OpenFileAsNullableBoolean"] = OpenFileAsNullableBoolean;
            }

            if (OpenFolderAsNullableBoolean != null) {
                paramSet["OpenFolderAsNullableBoolean"] = OpenFolderAsNullableBoolean;
            }

            if (ShiftKeyAsNullableBoolean != null) {
                paramSet["ShiftKeyAsNullableBoolean"] = ShiftKeyAsNullableBoolean;
            }

            if (VirtualKeyAsNullableBoolean != null) {
                paramSet["VirtualKeyAsNullableBoolean"] = VirtualKeyAsNullableBoolean;
            }

            if (WebUrl != null) {
                paramSet["WebUrl"] = WebUrl;
            }

            if (WinKeyAsNullableBoolean != null) {
                paramSet["WinKeyAsNullableBoolean"] = WinKeyAsNullableBoolean;
            }

            if(RightAltKeyAsNullableBoolean != null) {
                paramSet["RightAltKeyAsNullableBoolean"] = RightAltKeyAsNullableBoolean;
            }

            if(RightCtrlKeyAsNullableBoolean != null) {
                paramSet["RightCtrlKeyAsNullableBoolean"] = RightCtrlKeyAsNullableBoolean;
            }

            // Like ExtKey, this appears as "True" or "False".
            if(RightExtKey != null) {
                paramSet["RightExtKey"] = RightExtKey.ToString();
            }

            if (RightShiftKeyAsNullableBoolean != null) {
                paramSet["RightShiftKeyAsNullableBoolean"] = RightShiftKeyAsNullableBoolean;
            }

            if (RightVirtualKeyAsNullableBoolean != null) {
                paramSet["RightVirtualKeyAsNullableBoolean"] = RightVirtualKeyAsNullableBoolean;
            }

            if (RightWinKeyAsNullableBoolean != null) {
                paramSet["RightWinKeyAsNullableBoolean"] = RightWinKeyAsNullableBoolean;
            }

            // Fields not listed above, such as Name, TaskId, FeatureId, LeftScroll, Progressive
            // and the ratchet values, are never included in this set.
            return paramSet;
        }
    }
}
