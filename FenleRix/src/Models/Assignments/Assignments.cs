/*
 * XML-serialization models for tasks, action-group lists, action-group references, action groups
 * and their actions. Task and ActionGroupRef keep every unmapped attribute in an
 * OptionalAttributes array. Their typed nullable properties read and write that array through the
 * Optional* helpers, so a setter only changes an attribute that deserialization already put there.
 * Numeric ids are held as ints and exposed to the serializer as "0x"-prefixed hex strings.
 * ConvertFromPluginTask builds a task by deep-copying an existing one and then overlaying the
 * plugin task's name, id and parameters.
 */
namespace FenleRix.Models.Assignments
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Serialization;
    using FenleRix.IPC.Types;
    using FenleRix.Models.Types;
    using LanbeTro;
    using LanbeTro.Models;
    using Types;

    [XmlType("task")]
    public class Task
    {
        /// <summary>
        /// Receives every attribute of &lt;task&gt; not mapped to a declared property; the typed
        /// properties below live only in this array, so they read null and ignore writes while it
        /// is null or lacks their attribute.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] OptionalAttributes;

        [XmlIgnore]
        public int TaskId { get; set; }

        [XmlAttribute("id")]
        public string TaskIdAsHexString
        {
            get
            {
                // Pads to at least four lowercase hex digits: TaskId 26 gives "0x001a", while
                // 0x12345 gives "0x12345" unpadded.
                return string.Format("0x{0:x4}", TaskId);
            }
            set
            {
                string temp = value;
                // Only a lowercase "0x" is stripped; "0X1a" reaches int.Parse with the X still in
                // it and throws FormatException, and a null value throws at StartsWith.
                if(temp.StartsWith("0x"))
                {
                    temp = temp.Substring(2, temp.Length - 2);
                }
                // HexNumber parsing lets values above 7fffffff wrap, so "ffffffff" gives -1, and
                // that formats back to "0xffffffff".
                TaskId = int.Parse(temp, System.Globalization.NumberStyles.HexNumber);
            }
        }

        [XmlAttribute("handler")]
        public string TaskHandler { get; set; }

        [XmlAttribute("class")]
        public string TaskClass { get; set; }

        [XmlIgnore]
        public DeviceType? DeviceType
        {
            get
            {
                // Read as a decimal integer; a missing or non-numeric "devicetype" attribute
                // yields null.
                int? rvalue = OptionalInt32.GetValue(OptionalAttributes, "devicetype");
                if(rvalue == null)
                {
                    return null;
                }
                else
                {
                    // The byte cast keeps only the low eight bits, so a stored 300 becomes 44
                    // before it is turned into a DeviceType.
                    return ((DeviceType)(byte)rvalue.GetValueOrDefault(0));
                }
            }
            set
            {
                // Assigning null leaves the existing attribute untouched, because SetValue ignores
                // a null value.
                OptionalInt32.SetValue(OptionalAttributes, "devicetype", value == null ? (int?)null : (byte)value);
            }
        }

        [XmlIgnore]
        public int? Divert
        {
            get
            {
                return OptionalInt32.GetValue(OptionalAttributes, "divert");
            }
            set
            {
                OptionalInt32.SetValue(OptionalAttributes, "divert", value);
            }
        }

        [XmlElement("params")]
        public TaskParams TaskParameters { get; set; }

        [XmlIgnore]
        public double? MinimumOSVersion
        {
            get
            {
                // Parsed with the invariant culture, so "6.1" reads as 6.1 on any system locale.
                return OptionalDouble.GetValue(OptionalAttributes, "minver");
            }
            set
            {
                OptionalDouble.SetValue(OptionalAttributes, "minver", value);
            }
        }

        [XmlIgnore]
        public double? MaximumOSVersion
        {
            get
            {
                return OptionalDouble.GetValue(OptionalAttributes, "maxver");
            }
            set
            {
                OptionalDouble.SetValue(OptionalAttributes, "maxver", value);
            }
        }

        [XmlIgnore]
        public int? Duplicate
        {
            get
            {
                return OptionalInt32.GetValue(OptionalAttributes, "duplicate");
            }
            set
            {
                OptionalInt32.SetValue(OptionalAttributes, "duplicate", value);
            }
        }

        [XmlIgnore]
        public int? Feature
        {
            get
            {
                return OptionalInt32.GetValue(OptionalAttributes, "feature");
            }
            set
            {
                OptionalInt32.SetValue(OptionalAttributes, "feature", value);
            }
        }

        [XmlIgnore]
        public int? RawXY
        {
            get
            {
                return OptionalInt32.GetValue(OptionalAttributes, "rawxy");
            }
            set
            {
                OptionalInt32.SetValue(OptionalAttributes, "rawxy", value);
            }
        }

        [XmlIgnore]
        public int? ProfileDisabled
        {
            get
            {
                // Backed by the "noprofiles" attribute, so the stored value reads as "profiles
                // disabled" rather than "enabled".
                return OptionalInt32.GetValue(OptionalAttributes, "noprofiles");
            }
            set
            {
                OptionalInt32.SetValue(OptionalAttributes, "noprofiles", value);
            }
        }
        /// <summary>
        /// Not serialized, unlike Name, which round-trips as the "name" attribute.
        /// </summary>
        [XmlIgnore]
        public string TaskName { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Copies the typed values and deep-copies TaskParameters and the optional attributes, so
        /// a later change to an optional value on either task is not seen by the other.
        /// </summary>
        public Task Copy()
        {
            Task copy_task = new Task();

            // Each attribute node is cloned so that the typed setters on the copy edit the copy's
            // nodes and not the source's.
            copy_task.OptionalAttributes = this.OptionalAttributes == null ? null : Array.ConvertAll(this.OptionalAttributes, a => (XmlAttribute)a.Clone());
            // These setters only rewrite attributes that the clones already hold and whose values
            // parse, so nothing is added or removed, though values are re-formatted: a minver of
            // "6.10" becomes "6.1".
            copy_task.DeviceType = this.DeviceType;
            copy_task.Divert = this.Divert;
            copy_task.Duplicate = this.Duplicate;
            copy_task.Feature = this.Feature;
            copy_task.MaximumOSVersion = this.MaximumOSVersion;
            copy_task.MinimumOSVersion = this.MinimumOSVersion;
            copy_task.TaskClass = this.TaskClass;
            copy_task.TaskHandler = this.TaskHandler;
            // Going through the hex string round-trips every int, negatives included, so the copy
            // keeps the same TaskId.
            copy_task.TaskIdAsHexString = this.TaskIdAsHexString;

            // A null TaskParameters stays null in the copy.
            if (this.TaskParameters != null)
            {
                copy_task.TaskParameters = this.TaskParameters.Copy();
            }

            copy_task.TaskName = this.TaskName;
            copy_task.Name = this.Name;

            return copy_task;
        }

        /// <summary>
        /// Merges a plugin task into an optional existing task; on any exception it logs and
        /// returns the task as far as it was filled, never throwing to the caller.
        /// </summary>
        public static Task ConvertFromPluginTask(Task existingTask, PluginTask pluginTask)
        {
            // Pre-created so that a failure inside the try still returns a non-null task.
            Task finalTask = new Task();
            try
            {
                if (existingTask != null)
                {
                    // Copying first leaves existingTask itself unchanged by the overlay below.
                    finalTask = existingTask.Copy();
                }
                // The parameters are rebuilt from the existing task's parameters, or from null
                // when there is none, combined with the plugin task.
                finalTask.TaskParameters = TaskParams.ConvertFromPluginTask(existingTask != null ? existingTask.TaskParameters : null, pluginTask);
                finalTask.Name = pluginTask.Name;
                // WinId is parsed as hex; a malformed id throws here after Name is already set,
                // and the partly built task is returned by the catch path.
                finalTask.TaskIdAsHexString = pluginTask.WinId;
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceWarning(String.Format("Failed to convert task name:{0}, id:{1}", pluginTask.Name, pluginTask.WinId));
                GarlanixTracer.TraceException(e);
            }
            return finalTask;
        }
    }

    /// <summary>
    /// A named list of references to action groups, serialized under &lt;actiongrouprefs&gt;.
    /// </summary>
    [XmlType("actiongrouplist")]
    public class ActionGroupList
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlArray("actiongrouprefs")]
        public List<ActionGroupRef> ActionGroupRefs { get; set; }
    }

    [XmlType("actiongroupref")]
    public class ActionGroupRef
    {
        /// <summary>
        /// Holds the unmapped attributes that back MinimumOSVersion and MaximumOSVersion, following
        /// the same rules as Task.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] OptionalAttributes;

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlIgnore]
        public double? MinimumOSVersion
        {
            get
            {
                return OptionalDouble.GetValue(OptionalAttributes, "minver");
            }
            set
            {
                OptionalDouble.SetValue(OptionalAttributes, "minver", value);
            }
        }

        [XmlIgnore]
        public double? MaximumOSVersion
        {
            get
            {
                return OptionalDouble.GetValue(OptionalAttributes, "maxver");
            }
            set
            {
                OptionalDouble.SetValue(OptionalAttributes, "maxver", value);
            }
        }
    }

    [XmlType("actiongroup")]
    public class ActionGroup
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlIgnore]
        public bool? Configure { get; set; }

        /// <summary>
        /// Writes "1" or "0", or null so the serializer omits the attribute when Configure is
        /// unset.
        /// </summary>
        [XmlAttribute("configure")]
        public string ConfigureAsNullableBoolean
        {
            get
            {
                if (Configure == null)
                {
                    return null;
                }
                else
                {
                    return string.Format("{0}", (Configure.Value ? 1 : 0));
                }
            }
            set
            {
                if (value == null)
                {
                    Configure = null;
                    return;
                }

                // Only "1" or a case-insensitive "true" counts as true; "0", "yes", "" and any
                // other text all give false rather than null.
                bool tempbool = (value == "1" || (string.Compare(value, "true", true) == 0));
                Configure = tempbool;
            }
        }

        [XmlArray("actions")]
        public List<TaskAction> Actions { get; set; }
    }

    [XmlType("action")]
    public class TaskAction
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlIgnore]
        public int TaskId { get; set; }

        [XmlAttribute("taskid")]
        public string TaskIdAsHexString
        {
            get
            {
                // Uses the same four-digit padded hex format as Task, so taskid 26 is written as
                // "0x001a".
                return string.Format("0x{0:x4}", TaskId);
            }
            set
            {
                string temp = value;
                if (temp.StartsWith("0x"))
                {
                    temp = temp.Substring(2, temp.Length - 2);
                }
                TaskId = int.Parse(temp, System.Globalization.NumberStyles.HexNumber);
            }
        }
    }
}
