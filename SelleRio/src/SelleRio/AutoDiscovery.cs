/*
 * Tracks auto-discovery runs per unit id and reports each finished run as an Auto_Discovery event.
 * A start message creates an AutoDiscovery and arms a one-shot DiscoveryTimer; later messages for
 * that unit update it, and Timer_Tick finalizes, logs and removes it. Both entry points take
 * DiscoveriesLock, since the timer's Elapsed handler runs on a different thread from message
 * delivery.
 */
using System;
using System.Collections.Generic;
using AnalyticsPipeMessages;
using Com.DeskMetrics;

namespace SelleRio
{
    /// <summary>
    /// Timer that carries the unit id of the discovery it ends, so Timer_Tick knows which entry to
    /// finalize.
    /// </summary>
    public class DiscoveryTimer : System.Timers.Timer
    {
        public long UnitId { get; set; }
        public DiscoveryTimer(double interval, long unitId) : base(interval) { UnitId = unitId; }

    }
    public static class AutoDiscoveryProcess
    {
        private static DiscoveryTimer timer;

        private static readonly object DiscoveriesLock = new object();

        public static Dictionary<long, AutoDiscovery> CurrentDiscoveries = new Dictionary<long, AutoDiscovery>();

        /// <summary>
        /// A start message opens a discovery unless the unit already has one; any other message is
        /// dropped when no discovery is open for the unit. An ended message changes nothing, so
        /// results are only finalized when the timer fires.
        /// </summary>
        public static void MessageReceived(AnalyticsPipeMessages.AnalyticsMgrMessages msg, long unitId, uint devId, object msgObj)
        {
            lock (DiscoveriesLock)
            if (msg == AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_STARTED)
            {
                if (CurrentDiscoveries.ContainsKey(unitId))
                    return;

                // The timeout is stored on the AutoDiscovery as received, before the scaling
                // below, and later becomes the Search_Duration of failed hosts.
                int timeout = (msgObj as AnalyticsPipeMessages.AutoDiscoveryStarted).timeout;
                CurrentDiscoveries.Add(unitId, new AutoDiscovery(devId, unitId, timeout));

                // Values under 1000 are taken as seconds and turned into milliseconds, then one
                // second is added: 30 gives an interval of 31000 ms, while 5000 gives 6000.
                if (timeout < 1000) timeout *= 1000;
                timer = new DiscoveryTimer(timeout+1000, unitId);
                timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
                // The timer fires once per discovery. Its unit id travels on the DiscoveryTimer instance,
                // because the static field is overwritten by the next discovery.
                timer.AutoReset = false;
                timer.Enabled = true;
                timer.Start();
            }
            else
            {
                if (!CurrentDiscoveries.ContainsKey(unitId))
                    return;

                switch (msg)
                {
                    case AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_CLOUD:
                        AutoDiscoveryTriedCloud autoDiscoveryTriedCloudObj = (AutoDiscoveryTriedCloud)msgObj;
                        CurrentDiscoveries[unitId].DiscoveryTriedCloud();
                        break;
                    case AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_SUCCESS:
                        AutoDiscoverySucceeded autoDiscoverySucceededObj = (AutoDiscoverySucceeded)msgObj;
                        CurrentDiscoveries[unitId].DiscoverySucceeded(autoDiscoverySucceededObj);
                        break;
                    case AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_NUMBER_HOSTS:
                        AutoDiscoveryReportNumHosts autoDiscoveryReportNumHostObj = (AutoDiscoveryReportNumHosts)msgObj;
                        CurrentDiscoveries[unitId].ReportNumHosts((int)autoDiscoveryReportNumHostObj.num_hosts_expected);
                        break;
                    case AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_ENDED:
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// Takes the same lock as MessageReceived, finalizes the discovery this timer belongs to
        /// and removes the unit so a new start message can open another.
        /// </summary>
        private static void Timer_Tick(object source, System.Timers.ElapsedEventArgs e)
        {
            lock (DiscoveriesLock)
            if (source is DiscoveryTimer)
            {
                CurrentDiscoveries[(source as DiscoveryTimer).UnitId].DiscoveryEnded();
                CurrentDiscoveries.Remove((source as DiscoveryTimer).UnitId);
            }
        }
    }

    public class AutoDiscovery
    {
        private int NumExpected;
        private int NumHosts;
        private List<AutoDiscoveryHost> Hosts;
        private int Timeout;
        private uint DevId;
        private long UnitId;
        public DateTime StartTime { get; set; }
        private int num_hosts_expected { get; set; }

        private FlowFileObject flowFileObject { get; set; }
        private AutoDiscoveryEvent autoDiscoveryEventObj;

        public AutoDiscovery(uint devId, long unitId, int timeout)
        {
            Timeout = timeout;
            StartTime = DateTime.Now;
            NumHosts = 1;
            DevId = devId;
            UnitId = unitId;
            NumExpected = 0;


            // Always three slots; slots not filled from the flow file stay expected but not done,
            // so a later success can claim them.
            Hosts = new List<AutoDiscoveryHost>
            {
                new AutoDiscoveryHost(),
                new AutoDiscoveryHost(),
                new AutoDiscoveryHost()
            };

            flowFileObject = FlowFileObject.GetFlowFileObject(devId, unitId);

            // Slot 0 is the host at current_host; SetChannel replaces the host_index stored by
            // SetExistedInfo with that list position.
            Hosts[0].SetExistedInfo(flowFileObject.hostsinfos[flowFileObject.current_host]);
            Hosts[0].SetChannel(flowFileObject.current_host);

            // Every other configured entry fills the next slot. Example: current_host 1 with
            // entries 0 and 1 configured and 2 not gives slot 0 = entry 1, slot 1 = entry 0,
            // NumHosts 2, slot 2 open.
            for (int i = 0; i<flowFileObject.hostsinfos.Count; ++i)
            {
                if (i != Hosts[0].GetChannel())
                {
                    if (flowFileObject.hostsinfos[i].configured)
                    {
                        Hosts[NumHosts].SetExistedInfo(flowFileObject.hostsinfos[i]);
                        Hosts[NumHosts].SetChannel(i);
                        NumHosts++;
                    }
                }
            }
        }

        /// <summary>
        /// Marks each open slot as having used the cloud, so a success landing there is labeled
        /// Connected_PubNub instead of Connected_Subnet.
        /// </summary>
        public void DiscoveryTriedCloud()
        {
            for(int i = 0; i<Hosts.Count; ++i)
            {
                if (!Hosts[i].IsDone())
                    Hosts[i].CloudUsed();
            }
        }

        /// <summary>
        /// Walks the slots in order up to the first one not done; a done slot already on the
        /// reported channel makes the success a duplicate, which is ignored. Example: slots on
        /// channels 1 and 0 done and channel 2 succeeding gives i = 2.
        /// </summary>
        public void DiscoverySucceeded(AutoDiscoverySucceeded autoDiscoverySucceededObj)
        {
            int channel = (int)autoDiscoverySucceededObj.channel;
            int i = 0;
            foreach (AutoDiscoveryHost host in Hosts)
            {
                if (!host.IsDone())
                    break;

                if (host.GetChannel() == channel)
                    return;
                
                i++;
            }

            Hosts[i].FinishedSuccessfully(StartTime, channel);
            NumHosts++;

        }

        /// <summary>
        /// Reloads the flow file so successful slots pick up host details written during the run.
        /// Unsuccessful slots are labeled Failed while NumExpected is above zero, each using up one
        /// expected host, and Empty after; a cloud success also uses one up. Example: NumExpected 1
        /// with slots 1 and 2 unsuccessful gives slot 1 Failed, slot 2 Empty.
        /// </summary>
        public void DiscoveryEnded()
        {
            flowFileObject = FlowFileObject.GetFlowFileObject(DevId, UnitId);

            for (int i = 0; i < Hosts.Count; i++)
            {
                if (Hosts[i].State != HostState.Existed.ToString())
                {
                    if (Hosts[i].GetSuccess())
                    {
                        Hosts[i].PopulateExternalParameters(flowFileObject);
                        if (Hosts[i].State == HostState.Connected_PubNub.ToString())
                            NumExpected--;
                    }
                    else if (NumExpected == 0)
                    {
                        Hosts[i].SetEmptyInfo();
                    }
                    //Assume we should expect the host if it failed. Increase timeout if excessive false positives
                    else
                    {
                        Hosts[i].Failed(Timeout);
                        NumExpected--;
                    }
                }
            }

            Log();
        }

        /// <summary>
        /// Keeps the largest expected count reported, so a smaller later report cannot lower it.
        /// </summary>
        public void ReportNumHosts(int numExpected)
        {
            if (NumExpected < numExpected)
                NumExpected = numExpected;
        }

        /// <summary>
        /// Builds an AutoDiscoveryEvent from this discovery and sends it under the name
        /// Auto_Discovery.
        /// </summary>
        public void Log()
        {
            autoDiscoveryEventObj = new AutoDiscoveryEvent(DevId, UnitId, this);
            NamedPipeMgrToAnalyticsService.SendEventToDeskMetrics("Auto_Discovery", autoDiscoveryEventObj);

        }

        public List<AutoDiscoveryHost> GetHosts()
        {
            return Hosts;
        }

        public int GetNumHosts()
        {
            return NumHosts;
        }
    }
}

namespace AnalyticsPipeMessages
{
    public class HostBase
    {
        public string OS_Version { get; set; }
        public string OS { get; set; }
    }
}

namespace SelleRio
{
    /// <summary>
    /// One host slot: the public properties hold the reported values, while Done keeps a slot from
    /// being filled again and Success decides how DiscoveryEnded labels it.
    /// </summary>
    public class AutoDiscoveryHost : AnalyticsPipeMessages.HostBase
    {
        public string State { get; set; }
        public float Search_Duration { get; set; }
        public string Device_Connection_Type { get; set; }

        private HostState StateEnum { get; set; }
        private bool Expected { get; set; }
        private bool Done { get; set; }
        private bool Success { get; set; }
        private int Channel { get; set; }
        private bool UsedCloud { get; set; }

        public AutoDiscoveryHost()
        {
            Expected = true;
        }

        /// <summary>
        /// Marks a host present before discovery as done and successful with zero duration, so
        /// DiscoverySucceeded skips it and DiscoveryEnded leaves it alone. OS_Version reads
        /// major.minor.patch, e.g. 10.0.3.
        /// </summary>
        public void SetExistedInfo(FlowHostsInfo info)
        {
            OS = info.os_type;
            OS_Version = string.Format("{0}.{1}.{2}", info.os_major_version.ToString(), info.os_minor_version.ToString(), info.os_patch_version.ToString());
            Device_Connection_Type = info.bus_type;
            State = HostState.Existed.ToString();
            Done = true;
            Success = true;
            Channel = info.host_index;
            Search_Duration = 0;
        }
        /// <summary>
        /// Clears OS and connection type but leaves OS_Version as it was.
        /// </summary>
        public void SetEmptyInfo()
        {
            State = HostState.Empty.ToString();
            Search_Duration = 0;
            OS = null;
            Device_Connection_Type = null;
        }

        public AutoDiscoveryHost(FlowHostsInfo flowHostInfos)
        {
            Search_Duration = 0;
            StateEnum = HostState.Existed;
            OS = flowHostInfos.os_type;
            Device_Connection_Type = flowHostInfos.bus_type;
            Success = true;
        }

        /// <summary>
        /// Reads the flow-file entry at this slot's channel, so the channel must be a valid index
        /// into hostsinfos.
        /// </summary>
        public void PopulateExternalParameters(FlowFileObject ffo)
        {
            FlowHostsInfo info = ffo.hostsinfos[Channel];
            OS = info.os_type;
            OS_Version = string.Format("{0}.{1}.{2}", info.os_major_version.ToString(), info.os_minor_version.ToString(), info.os_patch_version.ToString());
            Device_Connection_Type = info.bus_type;
        }

        public void SetExpected(bool expected)
        {
            Expected = expected;
        }

        public bool GetExpected()
        {
            return Expected;
        }

        public bool IsDone()
        {
            return Done;
        }

        public void DontExpect()
        {
            Expected = false;
            Success = false;
            Done = true;
            OS = null;
            Device_Connection_Type = null;
        }

        /// <summary>
        /// The duration is whole seconds since the discovery began, rounded, so 12.6 seconds gives
        /// 13.
        /// </summary>
        public void FinishedSuccessfully(DateTime StartTime, int channel)
        {
            Done = true;
            Success = true;
            SetChannel(channel);

            if (UsedCloud)
                State = HostState.Connected_PubNub.ToString();
            else
                State = HostState.Connected_Subnet.ToString();

            Search_Duration = (float)Math.Round((float)(DateTime.Now - StartTime).TotalSeconds);

        }


        /// <summary>
        /// Sets the label and duration only; Done and Success stay as they were.
        /// </summary>
        public void Failed(int timeout)
        {
            State = HostState.Failed.ToString();
            Search_Duration = timeout;
        }


        public bool GetSuccess()
        {
            return Success;
        }

        public int GetChannel()
        {
            return Channel;
        }

        public void SetChannel(int channel)
        {
            Channel = channel;
        }

        public bool GetUsedCloud()
        {
            return UsedCloud;
        }

        public void CloudUsed()
        {
            UsedCloud = true;
        }
    }
}
