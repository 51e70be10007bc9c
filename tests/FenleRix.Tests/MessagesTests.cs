/*
 * Checks the JSON lines of the manager pipe in both directions. Outgoing messages are serialised
 * and compared as whole strings, so field order, names and null members all count. Incoming JSON
 * is read into its message type and written back through JObject.FromObject, then walked by
 * AssertContains, which requires every sent field to reappear with the same text. The logging test
 * turns the tracer on for a fresh folder, posts three sign-in messages, then turns it off before
 * reading the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenleRix.IPC.Message;
using FenleRix.Util;
using FenleRix.Util.MgrToUiMessages;
using FenleRix.Util.UiToMgrMessages;
using LanbeTro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// The JSON lines exchanged with the device manager. PostToMgr serialises each message with
    /// JsonConvert.SerializeObject and default settings; NamedPipeMgrToUiService reads them back
    /// with JsonConvert.DeserializeObject.
    /// </summary>
    public class MessagesTests
    {
        // 441275 is the UI's stand-in id for device 438296 / extended id 3 (IchiLogicHandler).
        public static IEnumerable<object[]> Outgoing => new[]
        {
            new object[] { new SendLoginWithCredentialsMessage("ann@example.com", "pw"),
                "{'email':'ann@example.com','password':'pw','id':4001}" },
            new object[] { new SendFeatureSettingsChange(441275, 0x2201, 1, "p1"),
                "{'device_id':438296,'extended_model_id':3,'feature_id':8705,'feature_hint':1,'profile_id':'p1','id':6}" },
            new object[] { new FlowHostInfoFrame { id = (uint)PipeMessages.LDEVICEMGR_FLOW_SETTINGS_UPDATE, device_id = 0x6b023, unit_id = 7,
                    global_settings = new FlowHostGlobalSetting { enabled = 1 } },
                "{'unit_id':7,'current_host':0,'updated':0,'created':0,'version':null,'fw_version':null,'global_settings':{'enabled':1,'clipboard_sync':0,'linked_keyboard_device_id':0,'linked_keyboard_unit_id':0,'hot_corner_enabled':0,'ctrl_key_enabled':0,'global_revision':0},'hostsinfos':null,'device_id':438307,'parent_receiver_id':null,'slot_number':null,'id':1002}" },
            new object[] { new SendDeviceRestoreAbortRequestMessage("t1"), "{'token':'t1','id':4016}" },
            new object[] { new SendHostSwitchClear(0x6b023, 2),
                "{'host':2,'device_id':438307,'parent_receiver_id':null,'slot_number':null,'id':26}" },
            new object[] { new GenericDeviceMessage(PipeMessages.LDEVICEMGR_QUERY_FIRMWARE_VERSION, 441275),
                "{'device_id':438296,'extended_model_id':3,'id':12}" },
        };

        /// <summary>
        /// Each row pairs a message with its expected JSON, written with single quotes so it can
        /// sit inside a C# string.
        /// </summary>
        [Theory]
        [MemberData(nameof(Outgoing))]
        public void OutgoingMessageHasTheMgrsIdAndFieldNames(MessageBase message, string expected)
        {
            // The comparison is exact text: with default settings null members are written as
            // null, and any reorder or rename of a field breaks it. For example, 0x2201 appears as
            // feature_id 8705 and 0x6b023 as device_id 438307.
            Assert.Equal(expected.Replace('\'', '"'), JsonConvert.SerializeObject(message));
        }

        /// <summary>
        /// The restore request is checked field by field rather than as a whole string, because its
        /// token differs on every construction.
        /// </summary>
        [Fact]
        public void RestoreRequestCarriesAFreshTokenAndTheRealDeviceIds()
        {
            // Round-tripping through JObject lets each field be read by the name the manager
            // expects.
            var first = JObject.Parse(JsonConvert.SerializeObject(new SendDeviceRestoreRequestMessage(441275, @"C:\b\1.zip")));
            // A second request for the same device and path, kept only to compare tokens.
            var second = new SendDeviceRestoreRequestMessage(441275, @"C:\b\1.zip");

            Assert.Equal(4011, (int)first["id"]);
            Assert.Equal(438296, (int)first["device_id"]);
            Assert.Equal(3, (int)first["extended_model_id"]);
            Assert.Equal(@"C:\b\1.zip", (string)first["path"]);
            Assert.False((bool)first["force"]);
            // The token must be a parsable Guid; the next assert shows two requests never share
            // one.
            Assert.True(Guid.TryParse((string)first["token"], out _));
            Assert.NotEqual((string)first["token"], second.token);
        }

        [Fact]
        public void SignInSecretsAreMaskedInTheLog()
        {
            // A new folder each run means the log file holds only what these three calls write.
            GarlanixTracer.LogFolder = Path.Combine(Path.GetTempPath(), "tracer-" + Guid.NewGuid().ToString("N"));
            // Logging stays on until an hour from now, covering the calls below.
            GarlanixTracer.LoggingEnabledUntil = DateTime.Now.AddHours(1);
            PostToMgr.SendLoginWithSocial("google", "id-secret", "access-secret");
            PostToMgr.LoginWithWebSSO("code-secret", "verifier-secret", "challenge1");
            PostToMgr.SendLoginWithCredentials("ann@example.com", "pw-secret");
            // Setting MinValue turns logging back off, so tests that run later do not write to
            // this folder.
            GarlanixTracer.LoggingEnabledUntil = DateTime.MinValue;

            string log = File.ReadAllText(GarlanixTracer.LogFilePath);
            // The non-secret values must be present, which shows the messages were logged at all.
            Assert.Contains("\"provider\":\"google\"", log);
            Assert.Contains("\"code_challenge\":\"challenge1\"", log);
            Assert.Contains("ann@example.com", log);
            // Every secret argument contains "secret", so a single unmasked id, token, code,
            // verifier or password fails the test.
            Assert.DoesNotContain("secret", log);
        }

        /// <summary>
        /// Every field the Mgr sends must land in a field of the same name and type: read back,
        /// the object gives the same values.
        /// </summary>
        [Theory]
        [InlineData(typeof(CoreSettingsUpdated), "{'id':6,'device_id':438307,'profile_id':'{a1}'}")]
        [InlineData(typeof(DeviceArrival), "{'id':1,'device_id':438307,'extended_model_id':0,'device_type':3,'connection_status':true,'connection_type':1,'pairing_method':0,'battery_status':0,'battery_level':2,'battery_numberoflevels':4,'device_name':'M','device_support_type':true,'parent_receiver_id':'r','slot_number':'1','duolink_supported':false,'charging_status':1,'state_of_charge':85,'serial_number':'S1'}")]
        [InlineData(typeof(FirmwareVer), "{'id':13,'device_id':438307,'extended_model_id':0,'fw_version':18,'fw_revision':2,'fw_build':49,'device_serial_number':'S1','parent_receiver_id':'r','slot_number':'1'}")]
        [InlineData(typeof(HostInfo), "{'id':24,'device_id':438307,'unit_id':7,'number_of_hosts':3,'current_host':1,'cookies':[1,0,1]}")]
        [InlineData(typeof(FlowHostInfoFrame), "{'id':1001,'device_id':438307,'unit_id':7,'current_host':0,'global_settings':{'enabled':1,'clipboard_sync':1},'hostsinfos':[{'host_index':1,'host_name':'pc2','status':1,'os_type':'windows','configured':true,'bridges':[{'target_host_index':0,'edge':'left','offset_start':10}]}]}")]
        [InlineData(typeof(FlowTestConnectionStatus), "{'id':1004,'device_id':438307,'unit_id':7,'host_index':1,'host_name':'pc2','status':1}")]
        [InlineData(typeof(FlowHostConnectionStatus), "{'id':1008,'device_id':438307,'unit_id':7,'device_disabled':false,'status_info':[{'channel':1,'status':1}]}")]
        [InlineData(typeof(FnKeyState), "{'id':40,'device_id':438307,'unit_id':7,'fn_state':true}")]
        [InlineData(typeof(FnDeviceList), "{'id':43,'device_infos':[{'device_id':438307,'device_name':'K'}]}")]
        [InlineData(typeof(UserLoginResponseMessage), "{'id':4001,'result':200}")]
        [InlineData(typeof(DeviceRestoreResponseMessage), "{'id':4011,'Token':'t1','RestoreResult':1,'ServerResult':200,'ProfilesResults':[{'ProfileId':'p1','Type':0,'Result':0}]}")]
        public void IncomingMessageFieldsAreReadUnderTheMgrsNames(Type type, string json)
        {
            // Normalising through JObject turns the single quotes into valid JSON before the text
            // is deserialised.
            var sent = JObject.Parse(json.Replace('\'', '"'));
            // Writing the object back gives its C# field names, so a field read under a different
            // name shows up missing.
            var read = JObject.FromObject(JsonConvert.DeserializeObject(sent.ToString(), type));

            // Extra fields on the read side are allowed; only the sent ones are checked.
            AssertContains(sent, read);
        }

        /// <summary>
        /// Walks the sent tree and looks up each node at the same place in the read tree.
        /// </summary>
        private static void AssertContains(JToken sent, JToken read)
        {
            if (sent is JObject o)
            {
                foreach (var p in o.Properties())
                {
                    // A null lookup means the type has no member under that name, or it was left
                    // unset.
                    Assert.True(read[p.Name] != null, $"field {p.Name} not read");
                    AssertContains(p.Value, read[p.Name]);
                }
            }
            else if (sent is JArray a)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    // Arrays are matched by index, so a read array shorter than the sent one
                    // throws and fails the test.
                    AssertContains(a[i], read[i]);
                }
            }
            else
            {
                // Leaves are compared by text, so 'true' read as true and 85 read as 85 both pass.
                Assert.Equal(sent.ToString(), read.ToString());
            }
        }
    }
}
