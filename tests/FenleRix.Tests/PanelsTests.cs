using System;
using System.Linq;
using FenleRix.Models;
using FenleRix.Models.Assignments;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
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
