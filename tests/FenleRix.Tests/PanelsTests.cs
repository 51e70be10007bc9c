using System;
using System.Collections.Generic;
using System.Linq;
using Calbelia;
using FenleRix.Models;
using FenleRix.Models.Assignments;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using Microsoft.Win32;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// The task parameters the assignment panels build for a button (keystroke, launchers), saved
    /// with SerializeDevice as the panels' SetControlTask does and read back from the user's file.
    /// </summary>
    public class PanelsTests : UserFolderTest
    {
        private const uint DeviceId = 0x44051;
        private const string ProfileGuid = "0c6a4f0e-5d2b-4f7e-8a31-2f9d0e1b7c44";

        public PanelsTests()
            : base("panels")
        {
        }

        private static ControlId Control(Device device)
        {
            return device.Features.First(f => f.FeatureId == 0x1b04).ControlIds.First(c => c.Id == 0x53);
        }

        private static Task SaveAndReload(Task task)
        {
            var model = new DeviceViewModel(DeviceId, null);
            Control(model.Device).Task = task;
            Assert.True(DeviceFactory.SerializeDevice(model.Device, ""));
            model.ReloadDevice();
            return Control(model.Device).Task;
        }

        /// <summary>
        /// The panel lists a button's task list and its full list from the defaults, reads each
        /// task's parameters and shows each task's text; the settings area follows the task's class
        /// (a keystroke needs configure="1", a tilt its direction).
        /// </summary>
        [Fact]
        public void ShippedTasksCarryTheirParametersAndTheButtonsOfferEachSettingsArea()
        {
            var core = new CoreViewModel("en");
            var model = new DeviceViewModel(DeviceId, null);
            Assert.All(core.Defaults.Tasks.Concat(model.Device.Features[0].ControlIds.Select(c => c.Task)), t => Assert.NotNull(t.TaskParameters));

            Tasklist buttons = core.Defaults.Tasklists.Single(l => l.TaskName == Control(model.Device).TaskIdList);
            List<Task> offered = buttons.Tasks.Concat(core.Defaults.Tasklists.Single(l => l.TaskName == buttons.FullTaskIdList).Tasks)
                .Select(r => core.Defaults.Tasks.Single(t => t.TaskId == r.TaskId)).ToList();
            foreach (string taskClass in new[] { "emoji", "emojiwechat", "dpishift", "dpiadjustment", "modkeys", "advancekey", "hostswitch", "filelauncher", "folderlauncher", "openwebpage" })
            {
                Assert.Contains(offered, t => t.TaskClass == taskClass);
            }
            Assert.Contains(offered, t => t.TaskClass == "virtualkey" && t.TaskParameters.Configure == true);
            Assert.Contains(offered, t => t.TaskClass == "hscroll" && t.TaskParameters.LeftScroll == true);
            Assert.Contains(offered, t => t.TaskClass == "hscroll" && t.TaskParameters.LeftScroll == false);
            Assert.All(offered, t => Assert.Contains(core.Descriptions.TaskDescriptions, d => d.TaskId == t.TaskId));
        }

        /// <summary>
        /// The DPI panel takes its range and the device's current DPI from the attributes of the
        /// 0x2201 feature's parameters; a missing one leaves its default (current 6).
        /// </summary>
        [Fact]
        public void ShippedDpiFeatureGivesThePanelItsRangeAndTheCurrentDpi()
        {
            Dictionary<string, string> dpi = new DeviceViewModel(DeviceId, null).Device.Features.Single(f => f.FeatureId == 0x2201).Parameters
                .Where(p => p.OptionalAttributes != null).SelectMany(p => p.OptionalAttributes).ToDictionary(a => a.Name, a => a.Value);
            Assert.Equal(new[] { "400", "4000", "100", "1000", "1000" }, new[] { "minDPI", "maxDPI", "stepDPI", "defaultDPI", "cur" }.Select(n => dpi[n]));
        }

        /// <summary>
        /// DPI shift choices stored as SetActiveDpiChannel writes them (channel 1 of a button; the
        /// master channel of an app profile) read back under the names the panels look up.
        /// </summary>
        [Fact]
        public void StoredDpiShiftChoicesReadBackByDeviceAndProfile()
        {
            string path = RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.DPIShift);
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue("44051", "2201:52::1:1600:1");
                    key.SetValue("44051_" + ProfileGuid, "2201:0::0:800");
                }

                Dictionary<string, DpiShiftTracking> stored = DpiShiftTracking.ReadStored();

                DpiShiftTracking device = stored["44051"];
                Assert.Equal(new object[] { 0x2201u, 0x52u, 1u, 1600, true }, new object[] { device.FeatureId, device.ControlId, device.ChannelId, device.Value, device.IsDuolink });
                DpiShiftTracking profile = stored["44051_" + ProfileGuid];
                Assert.Equal(new object[] { 0x2201u, 0u, 0u, 800, false }, new object[] { profile.FeatureId, profile.ControlId, profile.ChannelId, profile.Value, profile.IsDuolink });
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void TypedKeystrokeKeepsWinAndDropsNoModifier()
        {
            // As the keystroke box builds it: Win+Ctrl+C, not extended.
            var parms = new TaskParams { VirtualKey = 67, Configure = true, ExtKey = false, ShiftKey = false, AltKey = false, CtrlKey = true, WinKey = true };
            Task read = SaveAndReload(new Task { TaskId = 0x44, TaskClass = "virtualkey", TaskParameters = parms });

            Assert.Equal("virtualkey", read.TaskClass);
            Assert.Equal(67, read.TaskParameters.VirtualKey);
            Assert.True(read.TaskParameters.Configure);
            Assert.True(read.TaskParameters.WinKey);
            Assert.True(read.TaskParameters.CtrlKey);
            Assert.False(read.TaskParameters.ShiftKey);
            Assert.False(read.TaskParameters.AltKey);
        }

        [Theory]
        [InlineData(0x41, "filelauncher", @"C:\Tools\run.exe")]
        [InlineData(0x42, "folderlauncher", @"C:\Users\Public")]
        [InlineData(0x43, "openwebpage", "https://example.org/page?a=1&b=2")]
        public void LauncherPathOrAddressReadsBack(int taskId, string taskClass, string text)
        {
            // The launcher fields as UpdateFileLauncherTask fills them.
            var parms = new TaskParams();
            if (taskClass == "openwebpage") { parms.WebUrl = text; }
            else if (taskClass == "folderlauncher") { parms.FolderName = parms.Executable = text; parms.OpenFolder = true; }
            else { parms.Executable = text; parms.OpenFile = true; }
            Task read = SaveAndReload(new Task { TaskId = taskId, TaskClass = taskClass, TaskParameters = parms });

            Assert.Equal(taskClass == "openwebpage" ? text : null, read.TaskParameters.WebUrl);
            Assert.Equal(taskClass == "openwebpage" ? null : text, read.TaskParameters.Executable);
            Assert.Equal(taskClass == "folderlauncher" ? text : null, read.TaskParameters.FolderName);
        }
    }
}
