/*
 * Builds one thumbwheel feature in memory, saves the device with SerializeDevice while the base
 * class redirects the user folders, reloads it, and compares each set value with what is read
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenleRix.Models;
using FenleRix.Models.Assignments;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// What the wheel panels and option rows save: the thumbwheel feature's global settings
    /// (direction, horizontal speed) and its chosen action group with the task, written by
    /// SerializeDevice and read back as the panels read them.
    /// </summary>
    public class WheelsTests : UserFolderTest
    {
        private const uint DeviceId = 0x44051;


        /// <summary>
        /// The folder name starts with "wheels" and ends in a new GUID, so each test instance
        /// writes to its own folder.
        /// </summary>
        public WheelsTests()
            : base("wheels")
        {
        }

        [Fact]
        public void ThumbwheelDirectionSpeedAndActionGroupSavedBySerializeDeviceReadBack()
        {
            var model = new DeviceViewModel(DeviceId, null);
            // Max 11 and current 7 differ from the other global values, so swapping those fields
            // in saving or loading would fail the comparison.
            var wheel = new Feature
            {
                FeatureId = 0x2150,
                Configuration = new Configuration
                {
                    Global = new Global { InvDir = 1, MinHSpeed = 1, MaxHSpeed = 11, StepHSpeed = 1, CurHSpeed = 7 },
                    Standard = new ConfigurationBase { ActionGroupList = "thumbWheelList" },
                },
            };
            wheel.Configuration.Standard.ActionGroup = new GestureAction
            {
                Id = "thumbwheelhorzscroll",
                Task = new Task { TaskId = 0xAB, TaskParameters = new TaskParams { HorScrollVal = 9, IsThumbwheelInverted = true } },
            };
            model.Device.Features.Add(wheel);

            // The test requires only that saving reports success; the empty second argument is
            // passed unchanged.
            Assert.True(DeviceFactory.SerializeDevice(model.Device, ""));
            model.ReloadDevice();

            // Single throws if the reloaded device has no feature 0x2150 or more than one.
            Feature read = model.Device.Features.Single(f => f.FeatureId == 0x2150);
            // Comparing the values as one array in a fixed order shows the whole set when any
            // value differs.
            Assert.Equal(new[] { 1, 1, 11, 1, 7 }, new[] { read.Configuration.Global.InvDir, read.Configuration.Global.MinHSpeed,
                read.Configuration.Global.MaxHSpeed, read.Configuration.Global.StepHSpeed, read.Configuration.Global.CurHSpeed });
            GestureAction group = read.Configuration.Standard.ActionGroup;
            Assert.Equal("thumbwheelhorzscroll", group.Id);
            Assert.Equal(0xAB, group.Task.TaskId);
            Assert.Equal(9u, group.Task.TaskParameters.HorScrollVal);
            Assert.True(group.Task.TaskParameters.IsThumbwheelInverted);
        }
    }
}
