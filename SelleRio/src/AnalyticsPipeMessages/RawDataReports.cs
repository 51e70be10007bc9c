/*
 * Turns analytics messages into event objects that are filled from JSON text and from the
 * per-device flow files read by FlowFileObject. MessageBase parses device_id and unit_id and looks
 * up a display name in the static Devices table, and each subclass parses the same string again
 * for its own fields. FlowEvent and ConnectionReport load the flow file for their device and unit,
 * then copy linked-keyboard and host OS data from it. ConnectionReport starts a ten-second
 * one-shot timer when it is built, and whichever comes first, a caller's End(true) or the timer's
 * End(false), measures the elapsed time and sends the report through
 * NamedPipeMgrToAnalyticsService. CopyPasteEvent and the clipboard classes carry clipboard
 * transfer data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace AnalyticsPipeMessages
{
    /// <summary>
    /// Holds the fields common to every message; subclasses reuse flowFileObject after the base
    /// constructor has filled the ids.
    /// </summary>
    public class MessageBase
    {
        protected SelleRio.FlowFileObject flowFileObject;
        public long Unit_ID { get; set; }
        public uint Device_ID { get; set; }
        public string Device_Name { get; set; }

        public MessageBase(string msg)
        {
            JObject jsonMsg = Newtonsoft.Json.Linq.JObject.Parse(msg);
            // A missing key yields a null token, which Convert turns into 0, so absent ids read as
            // 0; unit_id goes through ToUInt32, so a value above uint.MaxValue throws
            // OverflowException out of the constructor.
            Device_ID = Convert.ToUInt32(jsonMsg["device_id"]);
            Unit_ID = Convert.ToUInt32(jsonMsg["unit_id"]);

            // An id of 0 skips the lookup and leaves Device_Name null, while any other id missing
            // from Devices makes GetDeviceName throw KeyNotFoundException.
            if (Device_ID != 0)
            {
                Device_Name = Devices.GetDeviceName(Device_ID);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one always looks up the name, so an unknown id,
        /// including 0, throws.
        /// </summary>
        public MessageBase(uint devId, long unitId)
        {
            Device_ID = devId;
            Unit_ID = unitId;
            Device_Name = Devices.GetDeviceName(Device_ID);
        }
    }

    public class AutoDiscoveryStarted : MessageBase
    {
        public int timeout { get; set; }

        public AutoDiscoveryStarted(string msg) : base(msg)
        {
            // Parses the raw message a second time, because the base constructor keeps no
            // reference to its JObject.
            JObject jsonMsg = JsonConvert.DeserializeObject<JObject>(msg);

            timeout = Convert.ToInt32(jsonMsg["timeout"]);
        }
    }

    public class AutoDiscoverySucceeded : MessageBase
    {
        public uint channel { get; set; }

        public AutoDiscoverySucceeded(string msg) : base(msg)
        {
            JObject jsonMsg = JsonConvert.DeserializeObject<JObject>(msg);

            channel = Convert.ToUInt32(jsonMsg["channel"]);
        }
    }

    public class AutoDiscoveryTriedCloud : MessageBase
    {
        public AutoDiscoveryTriedCloud(string msg) : base(msg)
        {
        }
    }

    public class AutoDiscoveryReportNumHosts : MessageBase
    {
        public uint num_hosts_expected { get; set; }

        public AutoDiscoveryReportNumHosts(string msg) : base(msg)
        {
            JObject jsonMsg = JsonConvert.DeserializeObject<JObject>(msg);

            num_hosts_expected = Convert.ToUInt32(jsonMsg["num_hosts_expected"]);
        }
    }

    public class AutoDiscoveryEvent : MessageBase
    {
        public int Number_Of_Hosts { get; set; }

        public SelleRio.AutoDiscoveryHost Host1 { get; set; }

        public SelleRio.AutoDiscoveryHost Host2 { get; set; }

        public SelleRio.AutoDiscoveryHost Host3 { get; set; }

        /// <summary>
        /// Copies the host count and the first three entries of GetHosts(), which is called once
        /// for each entry.
        /// </summary>
        public AutoDiscoveryEvent( uint devId, long unitId, SelleRio.AutoDiscovery autoDiscovery) : base(devId, unitId)
        {
            Number_Of_Hosts = autoDiscovery.GetNumHosts();
            Device_ID = devId;
            Unit_ID = unitId;
            Host1 = autoDiscovery.GetHosts()[0];
            Host2 = autoDiscovery.GetHosts()[1];
            Host3 = autoDiscovery.GetHosts()[2];
        }
    }

    public class FlowEvent : MessageBase
    {
        public bool Copy_Paste_Enabled { get; set; }

        public bool Screen_Corner_Enabled { get; set; }

        public bool Control_Flow_Enabled { get; set; }

        public uint Linked_Keyboard_Device_ID { get; set; }

        public string Linked_Keyboard_Name { get; set; }

        public FlowHost Origin { get; set; }

        public FlowHost Destination { get; set; }

        public FlowHost Third_Host { get; set; }

        /// <summary>
        /// Every step sits inside a catch-all block, so a failure leaves the properties set before
        /// it and the later ones at their defaults; with Device_ID 0, flowFileObject stays null and
        /// the first settings read throws, so no flow fields are filled.
        /// </summary>
        public FlowEvent(string msg) : base(msg)
        {
            try
            {
                if (Device_ID != 0)
                {
                    flowFileObject = SelleRio.FlowFileObject.GetFlowFileObject(Device_ID, Unit_ID);
                }

                // The settings are stored as ints, and Convert.ToBoolean makes any nonzero value
                // true.
                Copy_Paste_Enabled = Convert.ToBoolean(flowFileObject.global_settings.clipboard_sync);
                Screen_Corner_Enabled = Convert.ToBoolean(flowFileObject.global_settings.hot_corner_enabled);
                Control_Flow_Enabled = Convert.ToBoolean(flowFileObject.global_settings.cntrl_key_enabled);

                Linked_Keyboard_Device_ID = (uint)flowFileObject.global_settings.linked_keyboard_device_id;
                // Checking the table first gives an empty name for an unknown keyboard id instead
                // of a KeyNotFoundException.
                if (Devices.DoesDeviceExist(Linked_Keyboard_Device_ID))
                {
                    Linked_Keyboard_Name = Devices.GetDeviceName(Linked_Keyboard_Device_ID);
                }
                else
                {
                    Linked_Keyboard_Name = "";
                }
                JObject jsonMsg = JsonConvert.DeserializeObject<JObject>(msg);

                var originHostIndex = Convert.ToInt32(flowFileObject.current_host);
                var destinationHostIndex = Convert.ToInt32(jsonMsg["target_index"]);
                // With host slots 0, 1 and 2 summing to 3, the remaining slot is 3 minus the other
                // two: origin 0 and target 2 give 1. If origin and target are both 0 the result is
                // 3, which is out of range, so after Origin and Destination are set the catch
                // leaves Third_Host null.
                var thirdHostIndex = (3 - destinationHostIndex) - originHostIndex;

                Origin = new FlowHost(flowFileObject.hostsinfos[originHostIndex]);

                // as receiver host could be not set
                if (Convert.ToBoolean(flowFileObject.hostsinfos[destinationHostIndex].configured))
                {
                    Destination = new FlowHost(flowFileObject.hostsinfos[destinationHostIndex]);
                }

                // as receiver host could be not set
                if (Convert.ToBoolean(flowFileObject.hostsinfos[thirdHostIndex].configured))
                {
                    Third_Host = new FlowHost(flowFileObject.hostsinfos[thirdHostIndex]);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Maps one host entry from a flow file to its OS type, bus type and a "major.minor.patch"
    /// version, for example "10", "0" and "19045" become "10.0.19045".
    /// </summary>
    public class FlowHost : HostBase
    {
        public string Device_Connection_Type { get; set; }

        public FlowHost(SelleRio.FlowHostsInfo hostInfo) : base()
        {
            OS = hostInfo.os_type;
            Device_Connection_Type = hostInfo.bus_type;
            OS_Version = String.Format("{0}.{1}.{2}", hostInfo.os_major_version.ToString( ), hostInfo.os_minor_version.ToString( ), hostInfo.os_patch_version.ToString( ));
        }
    }

    public class ConnectionReport : MessageBase
    {
        public string Device_Connection_Type { get; set; }
        public double Connection_Lag { get; set; }
        public string OS { get; set; }
        public string OS_Version { get; set; }
        public string FW_Version { get; set; }
        public bool Success { get; set; }
        public uint Linked_Keyboard_Device_ID { get; set; }
        public string Linked_Keyboard_Name { get; set; }

        /// <summary>
        /// One-shot guard that reports a failed connection if End is not called within ten seconds.
        /// </summary>
        private System.Timers.Timer FailureTimer;

        private DateTime StartTime { get; set; }

        public ConnectionReport(string msg) : base(msg)
        {
            // 10000 ms, and with AutoReset false it fires at most once; it is enabled before the
            // flow file is read, so it is already running if a later step throws.
            FailureTimer = new System.Timers.Timer(10000);
            FailureTimer.Elapsed += new ElapsedEventHandler(Timer_Tick);
            FailureTimer.AutoReset = false;
            FailureTimer.Enabled = true;
            // Start point for Connection_Lag, which End measures against it.
            StartTime = DateTime.Now;
            FW_Version = getFirmwareVersion();
            flowFileObject = SelleRio.FlowFileObject.GetFlowFileObject(Device_ID, Unit_ID);

            // The keyboard id is stored as a long and is cast to uint here.
            Linked_Keyboard_Device_ID = (uint)flowFileObject.global_settings.linked_keyboard_device_id;
            if (Devices.DoesDeviceExist(Linked_Keyboard_Device_ID))
            {
                Linked_Keyboard_Name = Devices.GetDeviceName(Linked_Keyboard_Device_ID);
            }
            else
            {
                Linked_Keyboard_Name = "";
            }

            // current_host indexes hostsinfos, so the bus type and OS fields describe the host
            // that is active in the flow file.
            var hostIndex = flowFileObject.current_host;

            Device_Connection_Type = flowFileObject.hostsinfos[hostIndex].bus_type;
            OS = flowFileObject.hostsinfos[hostIndex].os_type;
            OS_Version = String.Format("{0}.{1}.{2}", flowFileObject.hostsinfos[hostIndex].os_major_version.ToString(), flowFileObject.hostsinfos[hostIndex].os_minor_version.ToString(), flowFileObject.hostsinfos[hostIndex].os_patch_version.ToString());
        }

        private string getFirmwareVersion()
        {
            string fw_version = "";
            string location = @"HKEY_CURRENT_USER\SOFTWARE\Calbelia\FenleRix\Cache\" + Device_ID.ToString("X2");
            string entry = String.Format("{0}_{1}_fw", Device_ID.ToString("X2"), Unit_ID.ToString("X2").ToLower());
            try
            {
                fw_version = Microsoft.Win32.Registry.GetValue(location, entry, "").ToString();
                string[] fwSplit = fw_version.Split('.');
                string fwVersionString = String.Format("{0}.{1}.{2}", fwSplit[0], fwSplit[1], fwSplit[2]);
                return fwVersionString;
            }
            catch (Exception )
            {
            }
            return "";
        }

        /// <summary>
        /// Runs on a thread-pool thread once ten seconds pass without End; it sends the report as
        /// failed, then tells ConnectionLagReports that this unit timed out.
        /// </summary>
        private void Timer_Tick(Object source, ElapsedEventArgs e)
        {
            End(false);
            FailureTimer.Enabled = false;
            FailureTimer.Stop();
            SelleRio.ConnectionLagReports.TimeoutOccured(Unit_ID);
        }

        /// <summary>
        /// Stopping the timer first keeps a later tick from sending a second, failed report.
        /// Connection_Lag is in milliseconds: a call 2.5 s after construction gives 2500, and the
        /// timeout path gives about 10000. Each call sends the report once more.
        /// </summary>
        public void End(bool success)
        {
            FailureTimer.Enabled = false;
            FailureTimer.Stop();
            Connection_Lag = (DateTime.Now - StartTime).TotalMilliseconds;
            Success = success;
            SelleRio.NamedPipeMgrToAnalyticsService.SendEventToDeskMetrics("Connection_Report", this);
        }
    }

    public static class Devices
    {

        /// <summary>
        /// Maps numeric device ids to display names; GetDeviceName and DoesDeviceExist both read
        /// this table.
        /// </summary>
        private static Dictionary<uint, string> DevicesDict = new Dictionary<uint, string>
        {
            {0x4032, "Shanghai"},
            {0xB330, "Vienna"},
            {0x4040, "Kaluga"},
            {0x6B012, "Cala"},
            {0x44050, "Hainan - DJ"},
            {0x6B013, "Talise"},
            {0x6B335, "Shanghai Refresh"},
            {0x4404D, "Beijing 2"},
            {0x44051, "Gomera 16"},
            {0x1B014, "Hainan - BT" },
            {0x44052, "Bellagio 16" },
            {0x1B342, "Innsbruck" },
            {0x44057, "Kaluga (M280/320/275)" },
            {0x44058, "Kaluga Lite (M275)" },
            {0x44055, "Generic Mouse" },
            {0x4054, "Gizmo" },
            {0x1B33D, "Vienna V2" },
            {0xB33C, "Vienna" },
            {0x1B016, "Hainan BT-A2" },
            {0x6B33B, "Geneva" },
            {0x6B015, "Rinca" },
            {0x6B017, "Cala - Restage" },
            {0x6B018, "Talise - Restage" },
        };

        public static String GetDeviceName(uint devid)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that is not in the
            // table, so callers that may see unknown ids check DoesDeviceExist first.
            return DevicesDict[devid];
        }

        public static bool DoesDeviceExist(uint devid)
        {
            return DevicesDict.ContainsKey(devid);
        }
    }

    /// <summary>
    /// Describes one clipboard transfer. Its hosts come from the newest flow file that lists the
    /// source host, and Unit_IDs joins the unit id of every flow file, so units 5 and 12 give
    /// "5,12".
    /// </summary>
    public class CopyPasteEvent
    {
        protected SelleRio.FlowFileObject flowFileObject;
        public HostBase Origin { get; set; }
        public HostBase Destination { get; set; }
        public double Transfer_Duration { get; set; }
        public int Transferred_Bytes { get; set; }
        public bool Aborted { get; set; }
        public string Unit_IDs { get; set; }

        public CopyPasteEvent(bool aborted, double transfer_Duration, int transferred_Bytes, string host_ID)
        {
            Aborted = aborted;
            Transfer_Duration = transfer_Duration;
            Transferred_Bytes = transferred_Bytes;
            UpdateHostsInfos(host_ID);
            Unit_IDs = String.Join(",", SelleRio.FlowFileObject.GetAllConnectedDevices());
        }

        /// <summary>
        /// Destination takes the current_host entry of the chosen flow file, and Origin takes the
        /// entry whose host_id equals the source id. If no file lists the host, both stay as empty
        /// HostBase objects.
        /// </summary>
        private void UpdateHostsInfos(string SourceHostID)
        {
            Destination = new HostBase();
            Origin = new HostBase();

            flowFileObject = SelleRio.FlowFileObject.GetMostRecentFlowJSONFileWithHostId(SourceHostID);

            if (flowFileObject != null)
            {
                Destination.OS = flowFileObject.hostsinfos[flowFileObject.current_host].os_type;
                Destination.OS_Version = String.Format("{0}.{1}.{2}", flowFileObject.hostsinfos[flowFileObject.current_host].os_major_version, flowFileObject.hostsinfos[flowFileObject.current_host].os_minor_version, flowFileObject.hostsinfos[flowFileObject.current_host].os_patch_version);

                // If several entries match the source id, the last one overwrites Origin.
                foreach (var hostinfo in flowFileObject.hostsinfos)
                {
                    if (hostinfo.host_id == SourceHostID)
                    {
                        Origin.OS = hostinfo.os_type;
                        Origin.OS_Version = String.Format("{0}.{1}.{2}", hostinfo.os_major_version, hostinfo.os_minor_version, hostinfo.os_patch_version);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plain data holders for clipboard transfer messages; only TransferData has logic of its own.
    /// </summary>
    public class NewClipboardData
    {
        public string clipboard_id { get; set; }

        public int count { get; set; }

        public int id { get; set; }

        public string source_host_id { get; set; }

        public string transfer_id { get; set; }

    }

    public class ClipboardDataReceived
    {
        public string clipboard_id { get; set; }

        public int id { get; set; }

        public string mime_type { get; set; }

        public int size { get; set; }

        public string source_host_id { get; set; }

        public string transfer_id { get; set; }

    }

    public class TransferData
    {
        public DateTime StartTime { get; set; }

        public int Count { get; set; }

        public int Transferred_Bytes { get; set; }

        public string Source_Host_ID { get; set; }

        /// <summary>
        /// Stamps the start time when it is created and starts the byte count at zero, so a
        /// duration can later be measured from StartTime.
        /// </summary>
        public TransferData(int count, string source_host_id)
        {
            Count = count;
            StartTime = DateTime.Now;
            Source_Host_ID = source_host_id;
            Transferred_Bytes = 0;
        }
    }

    public class ClipboardReportNumFiles
    {
        public string transfer_id { get; set; }
        public int file_count { get; set; }
        public int folder_count { get; set; }
    }

    public class ClipboardDataEnded
    {
        public bool cancelled { get; set; }
        public string clipboard_id { get; set; }
        public double duration { get; set; }
        public int size { get; set; }
        public string source_host_id { get; set; }
        public string transfer_id { get; set; }
    }
}
