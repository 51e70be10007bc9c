/*
 * Models the JSON flow files that are kept in a PASS subfolder of each device folder under the
 * roaming application data folder, and looks them up. ReadFromFile opens a file with shared
 * read-write access and deserializes it with Json.NET into a FlowFileObject, whose GlobalSettings
 * and FlowHostsInfo list hold the settings and per-host OS data. GetFlowFileObject searches one
 * device's folder for a given unit id, GetMostRecentFlowJSONFileWithHostId scans every device
 * folder for the newest file listing a host id, and GetAllConnectedDevices collects the unit id of
 * every file. Failures are caught inside these methods and show up as null or partial results.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelleRio
{
    public class Monitor
    {
        public int height { get; set; }
        public int width { get; set; }
        public int work_offset_x { get; set; }
        public int work_offset_y { get; set; }
    }

    /// <summary>
    /// One host slot of a flow file: configured marks whether the slot is in use, and the OS
    /// version parts are strings that callers join with dots.
    /// </summary>
    public class FlowHostsInfo
    {
        public int bottom_edge_threshold { get; set; }
        public List<object> bridges { get; set; }
        public string bus_type { get; set; }
        public bool configured { get; set; }
        public int desktop_workarea_height { get; set; }
        public int desktop_workarea_width { get; set; }
        public int disable_flow_multiple_monitor { get; set; }
        public string host_id { get; set; }
        public int host_index { get; set; }
        public string host_name { get; set; }
        public List<object> keyboards_device_info { get; set; }
        public int left_edge_threshold { get; set; }
        public List<Monitor> monitors { get; set; }
        public string os_major_version { get; set; }
        public string os_minor_version { get; set; }
        public string os_patch_version { get; set; }
        public string os_type { get; set; }
        public int revision { get; set; }
        public int right_edge_threshold { get; set; }
        public int status { get; set; }
        public int top_edge_threshold { get; set; }
        public int topleft_coordinate_x { get; set; }
        public int topleft_coordinate_y { get; set; }
        public bool user_defined_bridges { get; set; }
    }

    public class GlobalSettings
    {
        /// <summary>
        /// Flags stored as ints; callers turn them into bools, so any nonzero value means enabled.
        /// </summary>
        public int clipboard_sync { get; set; }
        public int enabled { get; set; }
        public int hot_corner_enabled { get; set; }
        /// <summary>
        /// Binds the JSON key ctrl_key_enabled to this differently spelled property; the other
        /// properties bind by their own names.
        /// </summary>
        [JsonProperty("ctrl_key_enabled")]
        public int cntrl_key_enabled { get; set; }
        public long linked_keyboard_device_id { get; set; }
        public long linked_keyboard_unit_id { get; set; }
    }

    public class FlowFileObject
    {
        public int created { get; set; }
        /// <summary>
        /// Index into hostsinfos of the active host; callers use it directly as a list index.
        /// </summary>
        public int current_host { get; set; }
        public int device_id { get; set; }
        public string fw_version { get; set; }
        public GlobalSettings global_settings { get; set; }
        public List<FlowHostsInfo> hostsinfos { get; set; }
        public long unit_id { get; set; }
        /// <summary>
        /// Compared across files to choose the most recently updated one.
        /// </summary>
        public int updated { get; set; }
        public string version { get; set; }

        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        private static string userPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// The device id in hex (X2: uppercase, at least two digits, 0x4032 gives "4032") names the
        /// folder and must also appear, in any case, in the file name. Returns the first readable
        /// file whose unit_id matches, or null when nothing matches or the folder is missing.
        /// </summary>
        public static FlowFileObject GetFlowFileObject(uint device_id, long unit_id)
        {
            DirectoryInfo temp = null;
            string deviceIdHexString;
            int counter;

            try
            {
                deviceIdHexString = device_id.ToString("X2");

                // One counter serves the whole scan: after ten failed reads in total, every later
                // file name that matches is skipped without being read. Each failure also sleeps
                // one second, so the call can block for about ten seconds.
                counter = 0;

                temp = new DirectoryInfo(userPath + "\\Lorvino\\FenleRix\\devices\\" + deviceIdHexString + "\\PASS");
                FlowFileObject tempFlowFileObject = null;
                List<FileInfo> filesToken = temp.GetFiles("*.json").ToList();

                if (filesToken.Count > 0)
                {
                    foreach (FileInfo file in filesToken)
                    {
                        if (file.Name.ToUpper().Contains(deviceIdHexString.ToUpper()))
                        {
                            while (counter < 10)
                            {
                                try
                                {
                                    FlowFileObject.ReadFromFile(file, ref tempFlowFileObject);

                                    if (tempFlowFileObject.unit_id == unit_id)
                                    {
                                        return tempFlowFileObject;
                                    }
                                    // A file that reads correctly but belongs to another unit ends
                                    // the retries and moves on to the next file.
                                    break;
                                }
                                catch (Exception e)
                                {
                                    ++counter;
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Counts only the slots marked configured, ignoring empty ones.
        /// </summary>
        public int GetNumberOfHosts()
        {
            int numHosts = 0;

            foreach (FlowHostsInfo hostsInfo in hostsinfos)
            {
                if (hostsInfo.configured)
                {
                    ++numHosts;
                }
            }
            return numHosts;
        }

        /// <summary>
        /// Returns, among all files listing HostId, the one with the largest updated value, so
        /// files with 100 and 250 give the one with 250. With equal values the first file found is
        /// kept, and if no file lists the host the result is null.
        /// </summary>
        public static FlowFileObject GetMostRecentFlowJSONFileWithHostId(string HostId)
        {
            FlowFileObject tempFlowFileObject = null;
            FlowFileObject currentFlowFileObject = null;
            try
            {
                List<FileInfo> filesList = new List<FileInfo>();
                FileInfo[] filesToken = new FileInfo[] { };
                DirectoryInfo temp = new DirectoryInfo(userPath + "\\Lorvino\\FenleRix\\devices");

                foreach (DirectoryInfo subFolder in temp.GetDirectories())
                {
                    if (Directory.Exists(subFolder.FullName + "\\PASS"))
                    {
                        filesToken = new DirectoryInfo(subFolder.FullName + "\\PASS").GetFiles("*.json");

                        if (filesToken.Length > 0)
                        {
                            filesList.AddRange(filesToken);
                        }
                    }
                }

                foreach (FileInfo file in filesList)
                {
                    var id_found = false;

                    // Until a first match exists, any file listing the host is taken as the match
                    // without comparing updated.
                    if (currentFlowFileObject != null)
                    {
                        FlowFileObject.ReadFromFile(file, ref tempFlowFileObject);

                        foreach (var host in tempFlowFileObject.hostsinfos)
                        {
                            if (host.host_id == HostId)
                            {
                                id_found = true;
                                break;
                            }
                        }
                        if ((id_found == true && (tempFlowFileObject.updated > currentFlowFileObject.updated)))
                        {
                            currentFlowFileObject = tempFlowFileObject;
                        }
                    }
                    else
                    {
                        FlowFileObject.ReadFromFile(file, ref tempFlowFileObject);
                        foreach (var host in tempFlowFileObject.hostsinfos)
                        {
                            if (host.host_id == HostId)
                            {
                                currentFlowFileObject = tempFlowFileObject;
                                break;
                            }
                        }
                    }
                }
                return currentFlowFileObject;
            }
            catch (Exception e)
            {
                var inner = e.InnerException;
            }
            // Any failure stops the search and returns the best match among the files read so far,
            // or null if none of them lists the host.
            return currentFlowFileObject;
        }

        /// <summary>
        /// Adds one id per file, so a unit with several files appears several times. The first
        /// failure ends the scan and returns the ids collected so far, and a missing devices folder
        /// returns an empty list.
        /// </summary>
        public static List<long> GetAllConnectedDevices()
        {
            List<long> tempUnitIdList = new List<long>();
            FlowFileObject tempFlowFileObject = null;
            try
            {
                List<FileInfo> filesList = new List<FileInfo>();
                FileInfo[] filesToken = new FileInfo[] { };
                DirectoryInfo temp = new DirectoryInfo(userPath + "\\Lorvino\\FenleRix\\devices");

                foreach (DirectoryInfo subFolder in temp.GetDirectories())
                {
                    if (Directory.Exists(subFolder.FullName + "\\PASS"))
                    {
                        filesToken = new DirectoryInfo(subFolder.FullName + "\\PASS").GetFiles("*.json");

                        if (filesToken.Length > 0)
                        {
                            filesList.AddRange(filesToken);
                        }
                    }
                }

                foreach (FileInfo file in filesList)
                {
                    FlowFileObject.ReadFromFile(file, ref tempFlowFileObject);
                    tempUnitIdList.Add(tempFlowFileObject.unit_id);
                }
            }
            catch (Exception e)
            {
                var inner = e.InnerException;
            }
            return tempUnitIdList;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be read while another process holds it open for
        /// writing. Exceptions go to the caller, which retries or stops, and the result is passed
        /// back through the ref argument.
        /// </summary>
        private static void ReadFromFile(FileInfo file, ref FlowFileObject tempFlowFileObject)
        {
            using (var fs = new FileStream(file.FullName, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                using (var sr = new StreamReader(fs))
                {
                    var s = sr.ReadToEnd();
                    tempFlowFileObject = JsonConvert.DeserializeObject<FlowFileObject>(s);
                }
            }
        }
    }
}
