/*
 * Drives SelleRio's analytics jobs through NamedPipeMgrToAnalyticsService.ProcessMessage, sending
 * anonymous objects serialized to JSON, each with a numeric message id and the fields that job
 * reads. Before sending, a test writes a Flow settings file for its own unit id into the per-user
 * PASS folder, where the reports look up host OS, bus type and global settings; some tests also
 * set a registry value around the send. Recorded events are read back from DeskMetricsClient's
 * events file, filtered by category and Unit_ID, and timer-driven reports are polled with WaitFor.
 * Dispose removes written files, the events folder and PASS folders left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Com.DeskMetrics;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SelleRio;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// SelleRio's jobs, reached through ProcessMessage as the pipe thread reaches them. Each test
    /// writes the device settings files where the reports read them (Shanghai, 0x4032, one unit id
    /// per test) and reads back what DeskMetricsClient recorded.
    /// </summary>
    [Collection("DeskMetrics")]
    public class SelleRioTests : IDisposable
    {
        /// <summary>
        /// The PASS path and the settings file names use this id's hex digits, 4032.
        /// </summary>
        const uint Dev = 0x4032;
        static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Settings files go under the real roaming AppData, so Dispose has to remove them and the
        /// folders it created.
        /// </summary>
        static readonly string Pass = Path.Combine(AppData, "Lorvino", "FenleRix", "devices", "4032", "PASS");
        /// <summary>
        /// Paths of each settings file this test wrote, deleted in Dispose.
        /// </summary>
        readonly List<string> written = new List<string>();

        public SelleRioTests()
        {
            // xUnit makes a new instance per test, so each test gets its own events folder and
            // events file.
            DeskMetricsClient.Instance.EventsFolder = Path.Combine(Path.GetTempPath(), "selle-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            written.ForEach(File.Delete);
            if (Directory.Exists(DeskMetricsClient.Instance.EventsFolder))
                Directory.Delete(DeskMetricsClient.Instance.EventsFolder, true);
            // Walks from PASS up to, but not including, AppData, deleting each folder only if it
            // is empty; folders that still hold other entries are kept.
            for (string d = Pass; d != AppData; d = Path.GetDirectoryName(d))
                if (Directory.Exists(d) && !Directory.EnumerateFileSystemEntries(d).Any())
                    Directory.Delete(d);
        }

        /// <summary>Settings file of one unit: three hosts with OS info, the first `configured` set up.</summary>
        void Settings(long unit, int configured)
        {
            // Host i is configured only when i is below configured; host 0 is a Windows USB host,
            // the others macOS Bluetooth hosts, and each has OS version 10.i.0, so host 1 shows as
            // 10.1.0 in the reports.
            var hosts = new JArray();
            for (int i = 0; i < 3; i++)
                hosts.Add(new JObject { ["host_index"] = i, ["host_id"] = $"{unit:x}-{i}", ["configured"] = i < configured,
                    ["os_type"] = i == 0 ? "windows" : "macos", ["os_major_version"] = "10", ["os_minor_version"] = i.ToString(),
                    ["os_patch_version"] = "0", ["bus_type"] = i == 0 ? "usb" : "bluetooth" });
            // The reports are expected to turn linked_keyboard_device_id 0x6B012 into
            // Linked_Keyboard_Name "Cala".
            var file = new JObject { ["device_id"] = Dev, ["unit_id"] = unit, ["current_host"] = 0, ["updated"] = 1, ["hostsinfos"] = hosts,
                ["global_settings"] = new JObject { ["clipboard_sync"] = 1, ["hot_corner_enabled"] = 0, ["ctrl_key_enabled"] = 1, ["linked_keyboard_device_id"] = 0x6B012 } };
            Directory.CreateDirectory(Pass);
            // The file name is the device id and the unit id in lowercase hex, such as
            // 4032_1001.json for unit 0x1001.
            string path = Path.Combine(Pass, $"4032_{unit:x}.json");
            File.WriteAllText(path, file.ToString());
            written.Add(path);
        }

        /// <summary>Runs act with the registry value set, then takes away the value or the key tree it made.</summary>
        static void WithRegistryValue(RegistryKey hive, string key, string name, string value, Action act)
        {
            // top is the first two key path parts, such as SOFTWARE\Calbelia. If it did not exist
            // beforehand, the whole tree made here is deleted afterwards; otherwise only the added
            // value is removed.
            string top = string.Join("\\", key.Split('\\').Take(2));
            bool existed;
            using (RegistryKey k = hive.OpenSubKey(top))
                existed = k != null;
            using (RegistryKey k = hive.CreateSubKey(key))
                k.SetValue(name, value);
            try
            {
                act();
            }
            finally
            {
                if (!existed)
                    hive.DeleteSubKeyTree(top);
                else
                    using (RegistryKey k = hive.OpenSubKey(key, true))
                        k.DeleteValue(name);
            }
        }

        /// <summary>
        /// Hands the JSON text to ProcessMessage on the calling thread; tests read reports without
        /// a timer right after Send returns, relying on them already being recorded.
        /// </summary>
        static void Send(object msg) => NamedPipeMgrToAnalyticsService.ProcessMessage(JObject.FromObject(msg).ToString());

        static List<JObject> Events(string category)
        {
            // Each line of the events file is one JSON object holding category and event; a
            // missing file means nothing has been recorded yet.
            string file = DeskMetricsClient.Instance.EventsFile;
            if (!File.Exists(file))
                return new List<JObject>();
            return File.ReadAllLines(file).Select(JObject.Parse).Where(l => (string)l["category"] == category).Select(l => (JObject)l["event"]).ToList();
        }

        static List<JObject> Events(string category, long unit) => Events(category).Where(e => (long)e["Unit_ID"] == unit).ToList();

        /// <summary>Waits up to ms for the unit's count-th event of the category (a timer thread may be writing).</summary>
        static List<JObject> WaitFor(string category, long unit, int count, int ms)
        {
            // Polls every 100 ms until count events are seen or the time runs out, then returns
            // whatever is there, so callers assert the count themselves.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(100))
            {
                try
                {
                    // A read can meet a file being written by the timer thread, giving an IO error
                    // or a partial JSON line; such attempts are ignored and retried.
                    if (Events(category, unit).Count >= count)
                        break;
                }
                catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException) { }
            }
            return Events(category, unit);
        }

        [Fact]
        public void AutoDiscoveryReportsTheHostsWhenItsTimeRunsOut()
        {
            const long unit = 0x1001;
            Settings(unit, 1);
            // 2001 starts discovery with timeout 0, 2005 sets two hosts expected and 2003 names
            // channel 1; the report is written later by a timer, hence the WaitFor.
            Send(new { id = 2001, device_id = Dev, unit_id = unit, timeout = 0 });
            Send(new { id = 2002, device_id = Dev, unit_id = unit });
            Send(new { id = 2005, device_id = Dev, unit_id = unit, num_hosts_expected = 2 });
            Send(new { id = 2003, device_id = Dev, unit_id = unit, channel = 1 });

            JObject e = WaitFor("Auto_Discovery", unit, 1, 5000).Single();
            Assert.Equal("Shanghai", (string)e["Device_Name"]);
            Assert.Equal(2, (int)e["Number_Of_Hosts"]);
            // Host1 is the configured host, reported "Existed", and Host2 takes its OS and version
            // from host 1 of the settings file.
            Assert.Equal(new[] { "Existed", "windows" }, new[] { (string)e["Host1"]["State"], (string)e["Host1"]["OS"] });
            Assert.Equal(new[] { "Connected_PubNub", "macos", "10.1.0" }, new[] { (string)e["Host2"]["State"], (string)e["Host2"]["OS"], (string)e["Host2"]["OS_Version"] });
            Assert.Equal("Failed", (string)e["Host3"]["State"]);
        }

        /// <summary>
        /// A timeout under 1000 is in seconds, otherwise in milliseconds; the report comes one second
        /// after it, and a host still expected is reported failed with the timeout as sent.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(1000)]
        public void DiscoveryEndsOneSecondAfterItsTimeout(int timeout)
        {
            // Distinct unit ids keep the two cases' settings files apart.
            long unit = 0x2000 + timeout;
            Settings(unit, 1);
            Send(new { id = 2001, device_id = Dev, unit_id = unit, timeout });
            Send(new { id = 2005, device_id = Dev, unit_id = unit, num_hosts_expected = 1 });

            // Both timeouts mean one second (1 in seconds, 1000 in milliseconds), so nothing is
            // reported at 1.5 s and the report arrives once the extra second has passed.
            Thread.Sleep(1500);
            Assert.Empty(Events("Auto_Discovery", unit));
            JObject e = WaitFor("Auto_Discovery", unit, 1, 3000).Single();
            Assert.Equal("Failed", (string)e["Host2"]["State"]);
            // Search_Duration carries the timeout as sent, 1 or 1000, not a converted value.
            Assert.Equal(timeout, (float)e["Host2"]["Search_Duration"]);
            // With one host configured and one expected, Host2 is the missing one and Host3 stays
            // Empty.
            Assert.Equal("Empty", (string)e["Host3"]["State"]);
        }

        [Fact]
        public void ConnectionReportTellsTheLagOfAnEndedConnection()
        {
            const long unit = 0x3a0b;
            Settings(unit, 2);
            // Places the cached firmware text under the device's cache key; the report keeps its
            // first three parts, 12.3.45.
            WithRegistryValue(Registry.CurrentUser, @"SOFTWARE\Calbelia\FenleRix\Cache\4032", "4032_3a0b_fw", "12.3.45.6", () =>
            {
                Send(new { id = 2006, device_id = Dev, unit_id = unit });
                // The pause guarantees a lag of at least 50 ms for Connection_Lag to show.
                Thread.Sleep(50);
                // The end message names only the unit id, with no device id.
                Send(new { id = 2007, unit_id = unit });
            });

            JObject e = Events("Connection_Report", unit).Single();
            Assert.True((bool)e["Success"]);
            Assert.InRange((double)e["Connection_Lag"], 50, 5000);
            Assert.Equal(new[] { "usb", "windows", "10.0.0", "12.3.45", "Cala" },
                new[] { "Device_Connection_Type", "OS", "OS_Version", "FW_Version", "Linked_Keyboard_Name" }.Select(p => (string)e[p]));
        }

        /// <summary>
        /// A connection without an end is reported failed when the next one of its unit starts, or
        /// after ten seconds; a late end then reports nothing more.
        /// </summary>
        [Fact]
        public void ConnectionThatNeverEndsIsReportedFailed()
        {
            const long unit = 0x3001;
            Settings(unit, 1);
            Send(new { id = 2006, device_id = Dev, unit_id = unit });
            // A second start for the same unit reports the first one as failed at once.
            Send(new { id = 2006, device_id = Dev, unit_id = unit });
            JObject first = Events("Connection_Report", unit).Single();
            Assert.False((bool)first["Success"]);
            Assert.InRange((double)first["Connection_Lag"], 0, 5000);

            // The second start is closed by the ten-second timer, so the wait allows 12 s; the
            // late end message that follows must add no third report.
            WaitFor("Connection_Report", unit, 2, 12000);
            Send(new { id = 2007, unit_id = unit });
            List<JObject> reports = Events("Connection_Report", unit);
            Assert.Equal(2, reports.Count);
            Assert.False((bool)reports[1]["Success"]);
            Assert.InRange((double)reports[1]["Connection_Lag"], 9900, 12000);
        }

        [Fact]
        public void FlowReportTellsTheSettingsAndTheThreeHosts()
        {
            const long unit = 0x4001;
            Settings(unit, 3);
            // 2008 asks for the Flow report with target_index 2. Destination is therefore host 2
            // (10.2.0), Origin is the current host 0, and host 1 is the Third_Host.
            Send(new { id = 2008, device_id = Dev, unit_id = unit, target_index = 2 });

            JObject e = Events("Flow", unit).Single();
            // The flags follow global_settings: clipboard_sync 1, hot_corner_enabled 0 and
            // ctrl_key_enabled 1.
            Assert.Equal(new[] { true, false, true }, new[] { "Copy_Paste_Enabled", "Screen_Corner_Enabled", "Control_Flow_Enabled" }.Select(p => (bool)e[p]));
            Assert.Equal("Cala", (string)e["Linked_Keyboard_Name"]);
            Assert.Equal(new[] { "10.0.0", "10.2.0", "10.1.0" },
                new[] { "Origin", "Destination", "Third_Host" }.Select(h => (string)e[h]["OS_Version"]));
        }

        [Fact]
        public void PasteReportComesWithTheLastCountedItem()
        {
            const long unit = 0x5001;
            Settings(unit, 2);
            // 2010 opens transfer t5001 with two items from host 5001-1, and each 2011 adds one
            // item's size; the report is written with the second item, summing 100 + 50 = 150.
            Send(new { id = 2010, transfer_id = "t5001", count = 2, source_host_id = "5001-1" });
            Send(new { id = 2011, transfer_id = "t5001", size = 100 });
            Assert.Empty(Events("Paste_Report"));
            Send(new { id = 2011, transfer_id = "t5001", size = 50 });

            JObject e = Events("Paste_Report").Single();
            Assert.Equal(150, (int)e["Transferred_Bytes"]);
            Assert.False((bool)e["Aborted"]);
            // Origin is the source host 5001-1 (macOS 10.1.0); Destination is the Windows host 0.
            Assert.Equal(new[] { "macos", "10.1.0", "windows", "10.0.0" },
                new[] { e["Origin"]["OS"], e["Origin"]["OS_Version"], e["Destination"]["OS"], e["Destination"]["OS_Version"] }.Select(t => (string)t));
            // Unit_IDs is comma-separated text that must include this unit.
            Assert.Contains(unit.ToString(), ((string)e["Unit_IDs"]).Split(','));
        }

        [Fact]
        public void HostSearchNeverAnswersWithASettingsFileThatDoesNotListTheHost()
        {
            const long unit = 0x5002;
            Settings(unit, 1);
            // A settings file lacking hostsinfos and device_id sits beside the real one, and the
            // search must not return it.
            string broken = Path.Combine(Pass, "4032_5003.json");
            File.WriteAllText(broken, "{\"unit_id\":20483}");
            written.Add(broken);

            FlowFileObject found = FlowFileObject.GetMostRecentFlowJSONFileWithHostId("5002-0");
            Assert.True(found == null || found.unit_id == unit);
        }

        /// <summary>
        /// With no count the bytes add up unreported until the end message, or until a file count
        /// arrives and the counted items come in.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TransferWithAnUnknownCountAddsUpItsBytes(bool countLater)
        {
            // Count 0 leaves the number of items unknown, so the sizes 10 and 20 only accumulate.
            Send(new { id = 2010, transfer_id = "t6001", count = 0, source_host_id = "nowhere" });
            Send(new { id = 2011, transfer_id = "t6001", size = 10 });
            Send(new { id = 2011, transfer_id = "t6001", size = 20 });
            Assert.Empty(Events("Paste_Report"));

            if (countLater)
            {
                // 2012 supplies a file count of 1; the next item completes it and the report
                // totals 10 + 20 + 5 = 35, not aborted.
                Send(new { id = 2012, transfer_id = "t6001", file_count = 1 });
                Send(new { id = 2011, transfer_id = "t6001", size = 5 });
            }
            else
            {
                // 2013 with cancelled ends the transfer, reporting the 30 bytes so far as aborted.
                Send(new { id = 2013, transfer_id = "t6001", cancelled = true });
            }
            JObject e = Events("Paste_Report").Single();
            Assert.Equal(countLater ? 35 : 30, (int)e["Transferred_Bytes"]);
            Assert.Equal(!countLater, (bool)e["Aborted"]);
        }

        [Fact]
        public void ReportIsCopiedForQAWhenTheRegistryNamesAFolder()
        {
            const long unit = 0x7001;
            string folder = Path.Combine(Path.GetTempPath(), "selle-qa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Settings(unit, 3);
            // PrintAnalyticsToLocation under the local-machine key names a folder where each
            // report is also appended as text to AnalyticsCalls.txt.
            WithRegistryValue(Registry.LocalMachine, @"SOFTWARE\Logishrd\Analytics", "PrintAnalyticsToLocation", folder,
                () => Send(new { id = 2008, device_id = Dev, unit_id = unit, target_index = 1 }));

            string text = File.ReadAllText(Path.Combine(folder, "AnalyticsCalls.txt"));
            // Each copied report has a header with its category, followed by its JSON with
            // "Unit_ID": and the number.
            Assert.Contains(": Flow ---", text);
            Assert.Contains("\"Unit_ID\": " + unit, text);
            Directory.Delete(folder, true);
        }
    }
}
