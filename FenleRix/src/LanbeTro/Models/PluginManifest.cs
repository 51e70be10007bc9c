using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanbeTro.Models
{
    /// <summary>
    /// One plugin's manifest, read from "&lt;plugin folder&gt;\&lt;profile guid&gt;\manifest.json". Its
    /// devices are keyed by the decimal device id; its translations by language code, then by
    /// task or tool option name.
    /// </summary>
    public class PluginApplication
    {
        public Dictionary<uint, PluginDevice> Devices { get; set; }

        public Dictionary<string, Dictionary<string, string>> Translations { get; set; }
    }

    /// <summary>
    /// What a plugin sets for one device: its default task choices and its tasks and tools.
    /// </summary>
    public class PluginDevice
    {
        public PluginDefaults Defaults { get; set; }

        public PluginToolsManifest Tools { get; set; }
    }

    /// <summary>
    /// The task categories a plugin offers per control, and for the thumbwheel's rotation.
    /// </summary>
    public class PluginDefaults
    {
        public List<PluginControlId> ControlIds { get; set; }

        public Thumbwheel Thumbwheel { get; set; }
    }

    public class Thumbwheel
    {
        public Rotate Rotate { get; set; }
    }

    public class Rotate
    {
        public List<TaskCategory> TaskCategories { get; set; }
    }

    /// <summary>
    /// IdAsString is the control id in hex, e.g. "0x0052".
    /// </summary>
    public class PluginControlId
    {
        public string IdAsString { get; set; }

        public List<TaskCategory> TaskCategories { get; set; }
    }

    /// <summary>
    /// A category ("recommended" or another) listing plugin task names.
    /// </summary>
    public class TaskCategory
    {
        public string CategoryId { get; set; }

        public List<string> Tasks { get; set; }
    }

    /// <summary>
    /// The plugin's tasks and tools for one device. The user's copy is saved apart from the
    /// plugin's own file; ProfileId tells which plugin it belongs to.
    /// </summary>
    public class PluginToolsManifest
    {
        [JsonIgnore]
        public string ProfileId { get; set; }

        public List<PluginTask> PluginTasks { get; set; }

        public List<PluginTool> PluginTools { get; set; }
    }

    /// <summary>
    /// A plugin task. WinId is the hex id of the core task in defaults.xml that carries it out;
    /// the other values become that task's parameters (Task.ConvertFromPluginTask).
    /// </summary>
    public class PluginTask
    {
        public string Name { get; set; }

        public string WinId { get; set; }

        public int? Repeat { get; set; }

        public int? Delay { get; set; }

        public int? ThumbWheel_Ratchet { get; set; }

        public int? ThumbWheel_Factor { get; set; }

        public List<PluginWinParam> WinParams { get; set; }
    }

    /// <summary>
    /// A task parameter by its attribute name; with a Language list it applies only in those UI
    /// languages.
    /// </summary>
    public class PluginWinParam
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string[] Language { get; set; }
    }

    public class PluginTool
    {
        public string Name { get; set; }

        public bool IsConfigurable { get; set; }

        public List<PluginToolOption> ToolOptions { get; set; }
    }

    /// <summary>
    /// ImageFilePath is relative to the plugin's folder.
    /// </summary>
    public class PluginToolOption
    {
        public string Name { get; set; }

        public string ImageFilePath { get; set; }

        public bool IsEnabled { get; set; }
    }
}
