/*
 * Defines the numeric message ids and host-state codes used in analytics IPC messages, along with
 * the JSON field names those messages carry. ProcessMessage reads the "id" field of each incoming
 * message and switches on the AnalyticsMgrMessages values to choose a handler.
 */
namespace AnalyticsPipeMessages
{
    /// <summary>
    /// Declared as uint so that each case in ProcessMessage can cast its member and compare it
    /// directly with the id from Convert.ToUInt32. Each id is the 2000 base plus an offset; for
    /// example, ANALYTICS_FLOW is 2000 + 8 = 2008.
    /// </summary>
    public enum AnalyticsMgrMessages : uint
    {
        /// <summary>
        /// ProcessMessage has no case for this base value, nor for DISCOVERY_ENDED or
        /// ANALYTICS_RESTORE, so those ids reach its default branch and are ignored.
        /// </summary>
        WM_APP = 2000,
        ANALYTICS_AUTO_DISCOVERY_DISCOVERY_STARTED = 2001,
        ANALYTICS_AUTO_DISCOVERY_DISCOVERY_CLOUD = 2002,
        ANALYTICS_AUTO_DISCOVERY_DISCOVERY_SUCCESS = 2003,
        ANALYTICS_AUTO_DISCOVERY_DISCOVERY_ENDED = 2004,
        ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_NUMBER_HOSTS = 2005,
        ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_CONNECTION_START = 2006,
        ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_CONNECTION_END = 2007,
        ANALYTICS_FLOW = 2008,
        ANALYTICS_RESTORE = 2009,
        ANALYTICS_CLIPBOARD_BEGIN_DATA_REQUEST = 2010,
        ANALYTICS_CLIPBOARD_DATA_RECEIVED = 2011,
        ANALYTICS_CLIPBOARD_FILE_COUNT = 2012,
        ANALYTICS_CLIPBOARD_END_DATA_REQUEST = 2013,
    }

    /// <summary>
    /// Uses its own range starting at 2100, so these codes cannot collide with message ids 2000 to
    /// 2013.
    /// </summary>
    public enum HostState : uint
    {
        WM_APP = 2100,
        Existed = 2101,
        Connected_Subnet = 2102,
        Connected_PubNub = 2103,
        Failed = 2104,
        Empty = 2105
    }

    /// <summary>
    /// Key names expected inside the IPC JSON. ProcessMessage looks up "id" and "unit_id" as
    /// literals whose text matches two of these keys.
    /// </summary>
    public static class JSONStringConstants
    {
        public const string s_JSON_IPC_FIELD_AUTO_DISCOVERY_METHOD = "auto_discovery_method";
        public const string s_JSON_IPC_FIELD_DEVICE_ID = "device_id";
        public const string s_JSON_IPC_FIELD_ID = "id";
        public const string s_JSON_IPC_CONNECTION_TYPE = "connection_type";
        public const string s_JSON_IPC_FIELD_UNIT_ID = "unit_id";
        public const string s_JSON_IPC_TARGET_INDEX = "target_index";
        public const string s_JSON_IPC_HOSTS = "hosts";
        public const string s_JSON_IPC_CONN_TIME = "conn_time";
        public const string s_JSON_IPC_STATE = "state";
        public const string s_JSON_IPC_CHANNEL = "channel";
        public const string s_JSON_IPC_NUM_HOSTS_EXPECTED = "num_hosts_expected";
        public const string s_JSON_IPC_SUCCEEDED = "succeeded";
        public const string s_JSON_IPC_FIELD_TIMEOUT = "timeout";
        public const string s_JSON_IPC_BUS_TYPE = "bus_type";
        public const string s_JSON_IPC_CONN_LAG = "conn_lag";
        public const string s_JSON_IPC_FIRMWARE_VERSION = "fwVersion";
        public const string s_JSON_IPC_SOURCE_HOST_ID = "source_host_id";
        public const string s_JSON_IPC_CLIPBOARD_ID = "clipboard_id";
        public const string s_JSON_IPC_TRANSFER_ID = "transfer_id";
        public const string s_JSON_IPC_DURATION = "duration";
        public const string s_JSON_IPC_CANCELLED = "cancelled";
        public const string s_JSON_IPC_MIME_TYPE = "mime_type";
        public const string s_JSON_IPC_COUNT = "count";
        public const string s_JSON_IPC_SIZE = "size";
    }
};
