using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calbelia;
using FenleRix.IPC;
using FenleRix.IPC.Types;
using FenleRix.Models.Assignments;
using FenleRix.Models.Common.Description;
using FenleRix.Models.Common.Options;
using LanbeTro;
using LanbeTro.Models;
using Newtonsoft.Json.Linq;

namespace FenleRix.Models
{
    /// <summary>
    /// Holds the loaded defaults, options, application table and plugin list, and maps each default
    /// task id to a small JSON object for lookup by id.
    /// </summary>
    public class CoreViewModel
    {
        private Descriptions _descriptions;
        private Defaults _defaultTasks;
        private GlobalOptions _globalOptions;
        private ApplicationTable _appTable;
        private PluginList _pluginList;
        private GlobalBetaOptions _betaOptions;

        /// <summary>
        /// Keyed by the task's hex id string. A later task with the same id overwrites the earlier
        /// one. Each value holds "class" and, only when there are active parameters, "params".
        /// </summary>
        public Dictionary<string, JObject> TasksToTaskNames = new Dictionary<string, JObject>();

        /// <summary>
        /// Initialize the default task model, global options, application table and plugin list
        /// </summary>
        public CoreViewModel()
        {
            // The defaults come only from the system path. Options and the application table are
            // loaded next, and the task map is built from these defaults afterwards.
            _defaultTasks = ModelFactory<Defaults>.CreateModel("defaults", SpecialFolder.SystemPath);
            _globalOptions = ModelFactory<GlobalOptions>.CreateModel("options", SpecialFolder.UserPath, SpecialFolder.SystemPath);
            _appTable = ApplicationTable.ReloadApplicationTable();
            _pluginList = new PluginList();

            // If the defaults file has no tasks element, Tasks may be null, and this loop would
            // then throw inside the constructor.
            foreach (Task task in _defaultTasks.Tasks)
            {
                var taskObj = new JObject();
                // The "params" key is omitted rather than written as an empty object, so consumers
                // must treat a missing "params" as no parameters.
                if (task.TaskParameters != null && task.TaskParameters.GetActiveParamsAsJObject().Count > 0)
                {
                    taskObj["params"] = task.TaskParameters.GetActiveParamsAsJObject();
                }
                taskObj["class"] = task.TaskClass.ToString();
                TasksToTaskNames[task.TaskIdAsHexString] = taskObj;
            }
        }

        /// <summary>
        /// Initialize the default task model, global options, application table and plugin list, then the descriptions.
        /// </summary>
        /// <param name="locNames">List of localization xml files</param>
        public CoreViewModel(params string[] locNames)
            : this()
        {
            // Each name is resolved under the system strings folder. For example, "en.xml" becomes
            // SystemPath\strings\en.xml. An empty argument list passes an empty array.
            var list = new List<string>();
            foreach (var locName in locNames)
            {
                list.Add($@"{SpecialFolder.SystemPath}\strings\{locName}");
            }

            // Descriptions are set only by this constructor. An instance made with the
            // parameterless constructor keeps Descriptions null.
            _descriptions = ModelFactory<Descriptions>.CreateModel("description", list.ToArray());
        }

        /// <summary>
        /// Get the defaults model.
        /// </summary>
        public Defaults Defaults
        {
            get { return _defaultTasks; }
        }

        /// <summary>
        /// Get the descriptions model.
        /// </summary>
        public Descriptions Descriptions
        {
            get { return _descriptions; }
        }

        /// <summary>
        /// Gets or sets the Global Options
        /// </summary>
        public GlobalOptions Options
        {
            get
            {
                return _globalOptions;
            }

            set
            {
                _globalOptions = value;
            }
        }

        /// <summary>
        /// Serialize the current global options to disk 
        /// </summary>
        public bool SerializeGlobalOptions()
        {
            // A null table or options returns false, so callers can tell when nothing was written.
            if (_globalOptions == null)
            {
                return false;
            }

            // Writes only to the user path, while loading also consults the system path. The
            // system copy is never changed.
            return ModelFactory<GlobalOptions>.SerializeModel(_globalOptions, "options", SpecialFolder.UserPath, false);
        }

        /// <summary>
        /// Read the latest GlobalOptions from disk.
        /// </summary>
        public bool ReloadGlobalOptions()
        {
            // This replaces the in-memory options even when the load yields null. In that case the
            // previous options are lost and false is returned.
            _globalOptions = ModelFactory<GlobalOptions>.CreateModel("options", SpecialFolder.UserPath, SpecialFolder.SystemPath);
            return null != _globalOptions;
        }

        /// <summary>
        /// The beta programme's options (email, name, registered), read from the user's betaoptions
        /// file when first asked for.
        /// </summary>
        public GlobalBetaOptions BetaOptions
        {
            get
            {
                if (_betaOptions == null)
                {
                    _betaOptions = ModelFactory<GlobalBetaOptions>.CreateModel("betaoptions", SpecialFolder.UserPath) ?? new GlobalBetaOptions();
                    if (_betaOptions.BetaOptionList == null)
                    {
                        _betaOptions.BetaOptionList = new List<BetaOption>();
                    }
                }
                return _betaOptions;
            }
        }

        /// <summary>
        /// Save the beta options to the user's betaoptions file.
        /// </summary>
        public bool SerializeBetaOptions()
        {
            return ModelFactory<GlobalBetaOptions>.SerializeModel(BetaOptions, "betaoptions", SpecialFolder.UserPath);
        }

        /// <summary>
        /// Get or set the application table.
        /// </summary>
        public ApplicationTable AppTable
        {
            get
            {
                return _appTable;
            }

            set
            {
                _appTable = value;
            }
        }

        /// <summary>
        /// Serialize the application model
        /// </summary>
        public bool SerializeApplicationTable()
        {
            if (_appTable == null)
            {
                return false;
            }

            var pluginsFolder = DirectoryHelper.GetPluginDirectory();
            string remainingPath;
            // The clone is rewritten, not the live table, so in-memory icon paths keep their
            // absolute form after saving.
            ApplicationTable newModel = _appTable.Clone();

            // Update paths to be relative to user/plugin folder and not a real path
            foreach (var entry in newModel.AppEntries)
            {
                // The match ignores case, so the prefix check does not depend on the drive or
                // folder casing. An entry with a null IconPath would throw here.
                if (entry.IconPath.StartsWith(pluginsFolder, StringComparison.InvariantCultureIgnoreCase))
                {
                    remainingPath = entry.IconPath.Substring(pluginsFolder.Length);
                    // Leading backslashes are trimmed so that the keyword is joined directly to
                    // the relative part. For example, with a plugin folder C:\P, C:\P\x\i.png
                    // becomes the keyword followed by x\i.png.
                    entry.IconPath = SpecialFolder.PluginsKeyword + remainingPath.TrimStart('\\');
                }
            }

            return ModelFactory<ApplicationTable>.SerializeModel(newModel, "apptable", SpecialFolder.UserPath, false);
        }

        /// <summary>
        /// Get or sets the collection of plugged-in devices
        /// </summary>
        public PluginList PluginList
        {
            get
            {
                return _pluginList;
            }

            set
            {
                _pluginList = value;
            }
        }
    }
}
