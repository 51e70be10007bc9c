/*
 * Tests FlowGlobalSettings, the page-side copy of the manager's FlowHostGlobalSetting. It is built
 * from a received setting plus the current host, edited through properties, compared back with
 * EqualsToJsonObject and turned into frame content with ConvertToJsonObject. KeyboardLinkObject
 * parses the keyboard-link option's value into DeviceId and UnitId. The frame is serialized with
 * Json.NET to check the exact field names the manager receives.
 */
using FenleRix.IPC.Message;
using FenleRix.Models;
using FenleRix.Util.MgrToUiMessages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// The Flow settings page's model below the screens: the settings read from the manager's
    /// frame, changed on the page, and written back into the frame that PostToMgr sends (1002).
    /// </summary>
    public class FlowTests
    {
        [Fact]
        public void KeyboardLinkAndCopyPasteChangeGiveTheSettingsFrameSentToTheMgr()
        {
            var received = new FlowHostGlobalSetting { enabled = 1, hot_corner_enabled = 1, global_revision = 4 };
            // The second argument is the current host, which the frame later carries as
            // current_host 1.
            var settings = new FlowGlobalSettings(received, 1);

            // The page's keyboard-link option (616400) and copy-and-paste option (616401).
            var keyboard = new KeyboardLinkObject();
            // The option value packs the device id above bit 32 and the unit id in the low bits,
            // passed as decimal text; this yields DeviceId 0xb35b (45915 in the expected JSON) and
            // UnitId 3.
            keyboard.SetDeviceAndUnitId(((0xb35bUL << 32) | 3).ToString());
            settings.LinkedKeyboardDeviceId = keyboard.DeviceId;
            settings.LinkedKeyboardUnitId = keyboard.UnitId;
            // Each edit bumps GlobalRevision, so two edits take it from 4 to 6, the value expected
            // in the frame.
            settings.GlobalRevision++;
            settings.IsClipboardSync = true;
            settings.GlobalRevision++;

            // The edits make the settings differ from the received setting, which is the condition
            // for a save.
            Assert.False(settings.EqualsToJsonObject(received));
            var frame = new FlowHostInfoFrame { id = (uint)PipeMessages.LDEVICEMGR_FLOW_SETTINGS_UPDATE, device_id = 0x6b023, unit_id = 7,
                current_host = settings.CurrentHost, global_settings = settings.ConvertToJsonObject() };
            var sent = JObject.Parse(JsonConvert.SerializeObject(frame));

            Assert.Equal(1002, (int)sent["id"]);
            Assert.Equal(1, (int)sent["current_host"]);
            // Fields never set on the received setting, such as ctrl_key_enabled, appear as 0, so
            // the frame carries every setting.
            Assert.Equal(JObject.Parse("{'enabled':1,'clipboard_sync':1,'linked_keyboard_device_id':45915,'linked_keyboard_unit_id':3,'hot_corner_enabled':1,'ctrl_key_enabled':0,'global_revision':6}"),
                sent["global_settings"]);
            Assert.True(settings.EqualsToJsonObject(frame.global_settings));
        }

        [Fact]
        public void KeyboardLinkValueZeroUnlinksTheKeyboard()
        {
            var keyboard = new KeyboardLinkObject { DeviceId = 0xb35b, UnitId = 3 };

            // The text "0" clears both ids.
            keyboard.SetDeviceAndUnitId("0");

            Assert.Equal(0u, keyboard.DeviceId);
            Assert.Equal(0u, keyboard.UnitId);
        }

        /// <summary>
        /// A save is sent only when a setting differs from the manager's frame; a different
        /// revision alone sends nothing.
        /// </summary>
        [Theory]
        [InlineData("{'enabled':0}", false)]
        [InlineData("{'clipboard_sync':1}", false)]
        [InlineData("{'linked_keyboard_device_id':1}", false)]
        [InlineData("{'linked_keyboard_unit_id':1}", false)]
        [InlineData("{'hot_corner_enabled':0}", false)]
        [InlineData("{'ctrl_key_enabled':1}", false)]
        [InlineData("{'global_revision':9}", true)]
        public void SettingsEqualTheFrameOnlyWhenEverySettingMatches(string change, bool equal)
        {
            var settings = new FlowGlobalSettings(new FlowHostGlobalSetting { enabled = 1, hot_corner_enabled = 1, global_revision = 4 }, 0);
            // Round-tripping through JObject lets each case change exactly one field by merging
            // its JSON before converting back.
            var frame = JObject.FromObject(settings.ConvertToJsonObject());
            frame.Merge(JObject.Parse(change));

            Assert.Equal(equal, settings.EqualsToJsonObject(frame.ToObject<FlowHostGlobalSetting>()));
        }
    }
}
