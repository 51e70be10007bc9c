/*
 * Exercises the device and application model layer against the shipped data files. DeviceViewModel
 * and DeviceFactory load a device's features, controls and tasks from the user's copy or the
 * factory file, and SerializeDevice writes the user's copy. CoreViewModel reads default tasks,
 * options, descriptions and the application table, and PluginApplicationScanner reads plugin
 * manifests and their translations. UserFolderTest supplies _userFolder, a fresh folder per test
 * where saves land, so each test starts from the shipped files only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Calbelia;
using FenleRix.Models;
using FenleRix.Models.Assignments;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using LanbeTro;
using LanbeTro.Models;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// The model layer against the data files shipped in the output's Data folder; the user's
    /// copies go to a fresh folder per test.
    /// </summary>
    public class ModelsTests : UserFolderTest
    {
        /// <summary>
        /// Device whose shipped files the tests load; its user file goes under a folder named by
        /// its hex digits without prefix, Devices\44051\44051.xml.
        /// </summary>
        private const uint DeviceId = 0x44051;
        /// <summary>
        /// Plugin guid used to index PluginDictionary and to build plugin icon paths and
        /// translation lookups.
        /// </summary>
        private const string PluginGuid = "6f1c2a90-0b1e-4c55-9d2e-44051a000001";
        /// <summary>
        /// Guid used as an application-profile id; saving a device under it leaves the main device
        /// file untouched.
        /// </summary>
        private const string ProfileGuid = "0c6a4f0e-5d2b-4f7e-8a31-2f9d0e1b7c44";

        private readonly string _pluginFolder;

        public ModelsTests()
            : base("models")
        {
            // Plugin manifests are read from the Data folder beside the test assembly, not from
            // the user folder.
            _pluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Models", "plugins");
        }

        private static ControlId Control(Device device, int controlId)
        {
            // Picks the control by id under feature 0x1b04; First throws if the feature or control
            // is missing, which fails the calling test.
            return device.Features.First(f => f.FeatureId == 0x1b04).ControlIds.First(c => c.Id == controlId);
        }

        [Fact]
        public void DeviceViewModelLoadsTheShippedDeviceAndItsFactoryDefaults()
        {
            var model = new DeviceViewModel(DeviceId, new List<string>());

            Assert.Equal("Mouse 44051", model.DeviceName);
            // Controls come back in the order the device file lists them.
            Assert.Equal(new[] { 0x52, 0x5b, 0x5d, 0x53, 0x56 }, model.Device.Features[0].ControlIds.Select(c => c.Id));
            Assert.Equal(0x39, Control(model.Device, 0x53).Task.TaskId);
            // DefaultDevice holds the factory assignments, apart from Device, which carries the
            // user's changes.
            Assert.True(Control(model.DefaultDevice, 0x5b).Task.TaskParameters.LeftScroll);
            // Settings the file lacks are added with their defaults.
            Assert.Equal("0", model.Device.AppSettings.Single(p => p.Name == "appProfilesEnabled").Value);
            Assert.Equal("1", model.Device.AppSettings.Single(p => p.Name == "showFlowTutorial").Value);
        }

        [Fact]
        public void ChangedAssignmentSavedBySerializeDeviceReadsBackWhileDefaultsStay()
        {
            // Passes null as the profile list, and the model still loads.
            var model = new DeviceViewModel(DeviceId, null);
            // Setting the hex text changes TaskId, so "0x0044" reads back as 0x44.
            Control(model.Device, 0x53).Task.TaskIdAsHexString = "0x0044";

            // An empty profile guid saves the main device file into the user folder.
            Assert.True(DeviceFactory.SerializeDevice(model.Device, ""));
            Assert.True(File.Exists(Path.Combine(_userFolder, "Devices", "44051", "44051.xml")));

            // ReloadDevice reads the user's copy again, so the change survives; CreateDevice with
            // onlyDefaults ignores that copy and still gives 0x39.
            model.ReloadDevice();
            Assert.Equal(0x44, Control(model.Device, 0x53).Task.TaskId);
            Assert.Equal(0x39, Control(DeviceFactory.CreateDevice(DeviceId, onlyDefaults: true), 0x53).Task.TaskId);
        }

        [Fact]
        public void AppProfileLoadsByGuid()
        {
            Device device = DeviceFactory.CreateDevice(DeviceId);
            Control(device, 0x52).Task.TaskIdAsHexString = "0x0045";
            Assert.True(DeviceFactory.SerializeDevice(device, ProfileGuid));

            // A profile guid with no saved file still gets a dictionary entry, holding null.
            var model = new DeviceViewModel(DeviceId, new List<string> { ProfileGuid, "no-such-profile" });

            Assert.Equal(0x45, Control(model.AppProfileDict[ProfileGuid], 0x52).Task.TaskId);
            // Saving under the profile guid leaves the main device's assignment at its factory
            // value 0x38.
            Assert.Equal(0x38, Control(model.Device, 0x52).Task.TaskId);
            Assert.Null(model.AppProfileDict["no-such-profile"]);
        }

        [Fact]
        public void BrokenUserDeviceFileFallsBackToTheFactoryFile()
        {
            string folder = Path.Combine(_userFolder, "Devices", "44051");
            Directory.CreateDirectory(folder);
            // Writes a truncated XML file; CreateDevice then loads the factory file instead, so
            // the factory task 0x39 is seen.
            File.WriteAllText(Path.Combine(folder, "44051.xml"), "<device id=\"0x44051\"><features>");

            Device device = DeviceFactory.CreateDevice(DeviceId);

            Assert.Equal(0x39, Control(device, 0x53).Task.TaskId);
        }

        [Fact]
        public void CoreViewModelMapsDefaultTasksAndReadsTheShippedOptions()
        {
            var core = new CoreViewModel();

            // TasksToTaskNames is keyed by the four-digit hex task text; each entry has a class
            // and params, and a task without parameters has null params.
            Assert.Equal("virtualkey", (string)core.TasksToTaskNames["0x0044"]["class"]);
            Assert.Equal("67", (string)core.TasksToTaskNames["0x0044"]["params"]["VirtualKeyAsNullableBoolean"]);
            Assert.Null(core.TasksToTaskNames["0x0038"]["params"]);
            // With no user options file, the shipped value "0" is read, and the application table
            // starts empty.
            Assert.Equal("0", core.Options.UserOptions.Single(o => o.Name == "collectAnonymousData").Value);
            Assert.Empty(core.AppTable.AppEntries);
        }

        /// <summary>
        /// GlobalOptions is a WPF DependencyObject, which Mono cannot serialize, so the user's copy
        /// is written here as text.
        /// </summary>
        [Theory]
        [InlineData("<useroptions><useroption name=\"collectAnonymousData\" value=\"1\" /></useroptions>", "1")]
        [InlineData("<useroptions><useroption", "0")]
        public void UserOptionsOverrideTheShippedOnesUnlessBroken(string userFile, string expected)
        {
            // The per-test user folder may not exist yet, so it is created before options.xml is
            // written there.
            Directory.CreateDirectory(_userFolder);
            File.WriteAllText(Path.Combine(_userFolder, "options.xml"), userFile);

            // A user file that does not parse is ignored and the shipped value stays.
            var core = new CoreViewModel();

            Assert.Equal(expected, core.Options.UserOptions.Single(o => o.Name == "collectAnonymousData").Value);
        }

        [Fact]
        public void DescriptionsResolveATaskText()
        {
            // The constructor argument picks the description language; "xx" has no descriptions
            // and leaves Descriptions null.
            var core = new CoreViewModel("en");
            Task task = core.Defaults.Tasks.Single(t => t.TaskIdAsHexString == "0x003b");

            Assert.Equal("Scroll left", core.Descriptions.TaskDescriptions.Single(d => d.TaskId == task.TaskId).Description);
            Assert.Null(new CoreViewModel("xx").Descriptions);
        }

        [Fact]
        public void AppTableIconPathsUnderThePluginFolderAreStoredRelative()
        {
            // Joins with a backslash onto the plugin directory, the same form the saved table is
            // compared against.
            string icon = DirectoryHelper.GetPluginDirectory() + @"\" + PluginGuid + @"\icon.png";
            var core = new CoreViewModel();
            core.AppTable.AppEntries.Add(new AppTableEntry { Id = ProfileGuid, Executable = "paint.exe", Name = "Paint", IconPath = icon });

            // On save, the plugin-directory prefix is written as %PLUGINS%, while the in-memory
            // entry keeps the full path and a reload expands the token back.
            Assert.True(core.SerializeApplicationTable());

            Assert.Contains(@"icon=""%PLUGINS%\" + PluginGuid + @"\icon.png""", File.ReadAllText(Path.Combine(_userFolder, "apptable.xml")));
            Assert.Equal(icon, core.AppTable.AppEntries[0].IconPath);
            Assert.Equal(icon, ApplicationTable.ReloadApplicationTable().AppEntries.Single(e => e.Id == ProfileGuid).IconPath);
        }

        [Fact]
        public void PluginTaskResolvesToACoreTaskWithThePluginParameters()
        {
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            // Forces a French UI culture so that translated plugin strings are chosen, and
            // restores it in finally because the culture is thread state that later tests on this
            // thread would see.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                var scanner = new PluginApplicationScanner(_pluginFolder);
                var core = new CoreViewModel();
                PluginDevice device = scanner.GetPluginDeviceByGuid(DeviceId, PluginGuid);
                PluginTask pluginTask = device.Tools.PluginTasks.Single(t => t.Name == device.Defaults.ControlIds[0].TaskCategories[0].Tasks[0]);

                // The plugin task names a core task to start from; ConvertFromPluginTask applies
                // the plugin's parameters on top, giving virtual key 88 with Shift and Ctrl and
                // repeat "2", while the core task keeps key 67.
                Task coreTask = scanner.GetTaskFromCoreDefaults(core.Defaults.Tasks, pluginTask);
                Task task = Task.ConvertFromPluginTask(coreTask, pluginTask);

                Assert.Equal(0x44, task.TaskId);
                Assert.Equal("copySelection", task.Name);
                Assert.Equal(88, task.TaskParameters.VirtualKey);
                Assert.True(task.TaskParameters.ShiftKey);
                Assert.True(task.TaskParameters.CtrlKey);
                Assert.Equal("2", task.TaskParameters.TaskRepeat);
                Assert.Equal(67, coreTask.TaskParameters.VirtualKey);
                // The plugin does not cover device 0x4082, and a plugin whose manifest fails to
                // load is left out of PluginDictionary rather than stopping the scan.
                Assert.False(scanner.IsPluginSupportedApplicationForDevice(0x4082, PluginGuid));
                Assert.False(scanner.PluginDictionary.ContainsKey("broken-manifest"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Theory]
        [InlineData("copySelection", true, "Copier la sélection")]
        [InlineData("brushSize", true, "Brush size")]
        [InlineData("brushSize", false, "")]
        [InlineData("unknown", true, "")]
        public void PluginTranslationFallsBackToEnglishOnlyWhenAsked(string name, bool useDefaultLanguage, string expected)
        {
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                var scanner = new PluginApplicationScanner(_pluginFolder);

                // Under a French culture, a name with a French entry comes back translated. One
                // without comes back in English only when useDefaultLanguage is true, and empty
                // otherwise. An unknown name is empty either way.
                Assert.Equal(expected, scanner.GetPluginTranslationString(PluginGuid, name, useDefaultLanguage));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void ToolOptionsSavedToUserSettingsAreReadBack()
        {
            var scanner = new PluginApplicationScanner(_pluginFolder);
            PluginToolsManifest tools = scanner.PluginDictionary[PluginGuid].Devices[DeviceId].Tools;
            tools.PluginTools[0].ToolOptions[0].IsEnabled = true;

            // SavePluginManifestToUserSettings writes the tools per device, and a new scanner over
            // the same folder picks up the enabled option.
            Assert.True(scanner.SavePluginManifestToUserSettings(tools, DeviceId));

            var rescanned = new PluginApplicationScanner(_pluginFolder);
            Assert.True(rescanned.GetPluginDeviceByGuid(DeviceId, PluginGuid).Tools.PluginTools[0].ToolOptions[0].IsEnabled);
        }

        [Fact]
        public void TaskCopyHasItsOwnOptionalValuesAndEveryParameter()
        {
            Task task;
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<task id=\"0x003b\" class=\"hscroll\" minver=\"6.1\"><params leftscroll=\"1\" actionid=\"left\" /></task>")))
            {
                // CreateModel deserializes a task element from the stream: minver becomes
                // MinimumOSVersion 6.1 and leftscroll="1" becomes true.
                task = ModelFactory<Task>.CreateModel(stream);
            }

            // The copy is independent: changing its MinimumOSVersion leaves the original at 6.1,
            // while parameters such as LeftScroll and ActionId carry over.
            Task copy = task.Copy();
            copy.MinimumOSVersion = 10.0;

            Assert.Equal(6.1, task.MinimumOSVersion);
            Assert.Equal(10.0, copy.MinimumOSVersion);
            Assert.True(copy.TaskParameters.LeftScroll);
            Assert.Equal("left", copy.TaskParameters.ActionId);
        }
    }
}
