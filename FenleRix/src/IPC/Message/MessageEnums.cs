/*
 * Defines the numeric message ids and status codes of the IPC layer. PipeMessages counts from 0,
 * and WindowMessages places the same leading names at WM_APP (32768) plus that count, so the two
 * agree through PRIMARY_ENUMERATION_STATUS (23) and part ways after it. Later pipe messages sit in
 * blocks of a thousand per feature area. The remaining enums are plain code sets for button swap
 * state, keyboard product ids, plugin installation, enumeration progress and software updates.
 */
namespace FenleRix.IPC.Message
{
    /// <summary>
    /// Original is 0, so an unset field reads as Original.
    /// </summary>
    public enum GlobalButtonSwapState
    {
        Original = 0,
        Swapped = 1,
    }

    /// <summary>
    /// Product ids of the keyboards that have the Fn-key setting; the UI asks the manager which of
    /// these are connected.
    /// </summary>
    public enum PidMarketDevice : uint
    {
        MX_KEYS = 0xB35Bu,
        MX_KEYS_MINI = 0xB369u,
    }

    /// <summary>
    /// Values are fixed by number, not by order. The gaps at 27, 1003 and 2001 to 2004 have no
    /// name, and casting such a number gives a value that no named case label matches.
    /// </summary>
    public enum PipeMessages : uint
    {
        /// <summary>
        /// WM_APP is 0 here, so each LDEVICEMGR_ value through 23 equals its WindowMessages
        /// counterpart minus 32768. For example, BATTERY_STATUS is 8 here and 32776 there.
        /// </summary>
        WM_APP = 0u,
        LDEVICEMGR_DEVICE_ARRIVAL = 1u,
        LDEVICEMGR_DEVICE_REMOVAL = 2u,
        LDEVICEMGR_ENUMERATE_DEVICES = 3u,
        LDEVICEMGR_ENUMERATE_DEVICES_BEGIN = 4u,
        LDEVICEMGR_ENUMERATE_DEVICES_END = 5u,
        LDEVICEMGR_CORE_SETTINGS_UPDATED = 6u,
        LDEVICEMGR_QUERY_BATTERY_STATUS = 7u,
        LDEVICEMGR_BATTERY_STATUS = 8u,
        LDEVICEMGR_UI_HWND_SET = 9u,
        LDEVICEMGR_UI_HWND_ACK = 10u,
        LDEVICEMGR_CONNECTION_STATUS = 11u,
        LDEVICEMGR_QUERY_FIRMWARE_VERSION = 12u,
        LDEVICEMGR_FIRMWARE_VERSION = 13u,
        LDEVICEMGR_CHECK_SOFTWARE_UPDATE = 14u,
        LDEVICEMGR_SOFTWARE_UPDATE_RESULT = 15u,
        LDEVICEMGR_GET_GLOBAL_BUTTON_SWAP_STATE = 16u,
        LDEVICEMGR_SET_GLOBAL_BUTTON_SWAP_STATE = 17u,
        LDEVICEMGR_SET_DFU_STATE = 18u,
        LDEVICEMGR_QUERY_BLUETOOTH_RADIO_STATUS = 19u,
        /// <summary>
        /// BLUETOOTH_RADIO_STATUS (20) has no WindowMessages counterpart, and 32788 has no name
        /// there.
        /// </summary>
        LDEVICEMGR_BLUETOOTH_RADIO_STATUS = 20u,
        LDEVICEMGR_SET_DEBUG_HWND = 21u,
        LDEVICEMGR_CONTROL_KEY_STATE_CHANGED = 22u,
        LDEVICEMGR_PRIMARY_ENUMERATION_STATUS = 23u,
        /// <summary>
        /// From 24 on, the numbers no longer line up with WindowMessages: 24 here is
        /// 1814_HOSTSWITCH_GETHOSTINFO, while WM_APP + 24 there is FIRMWARE_VERSION_A.
        /// </summary>
        LDEVICEMGR_1814_HOSTSWITCH_GETHOSTINFO = 24u,
        LDEVICEMGR_DPI_SETTING_CHANGED = 25u,
        LDEVICEMGR_1814_HOSTSWITCH_CLEAR_COOKIE = 26u,
        LDEVICEMGR_RECEIVER_OPEN_LOCK = 28u,
        LDEVICEMGR_RECEIVER_OPEN_LOCK_ERROR = 29u,
        LDEVICEMGR_RECEIVER_CLOSE_LOCK = 30u,
        LDEVICEMGR_SOFTWARE_CROSSLINK_DEVICES = 31u,
        LDEVICEMGR_QUERY_SOFTWARE_CROSSLINK_DEVICES = 32u,
        LDEVICEMGR_UNKNOWN_UPGRADE = 33u,
        LDEVICEMGR_1815_HOSTSINFOS_GETHOSTINFOS = 34u,
        LDEVICEMGR_1815_HOSTSINFOS_SET_HOST_FRIENDLY_NAME = 35u,
        LDEVICEMGR_1815_HOSTSINFOS_MOVE_HOST = 36u,
        LDEVICEMGR_1815_HOSTSINFOS_DELETE_HOST = 37u,
        LDEVICEMGR_4531_MULTIPLATFORM_GET_PLATFORM_INFO = 38u,
        LDEVICEMGR_APPTABLE_SETTINGS_UPDATED = 39u,
        LDEVICEMGR_GET_FNKEY_STATE = 40u,
        LDEVICEMGR_SET_FNKEY_STATE = 41u,
        LDEVICEMGR_GET_FNKEY_SUPPORTED_DEVICES = 42u,
        LDEVICEMGR_SET_FNKEY_SUPPORTED_DEVICES = 43u,
        LDEVICEMGR_GET_FNKEY_COMPATIBLE_PAIR = 44u,
        LDEVICEMGR_SET_FNKEY_COMPATIBLE_PAIR = 45u,
        LDEVICEMGR_ANALYTICS_USER_OPT_IN_OUT = 46u,
        LDEVICEMGR_GET_BACKLIGHT_STATE = 47u,
        LDEVICEMGR_SET_BACKLIGHT_STATE = 48u,
        LDEVICEMGR_SEND_FEEDBACK_REPORT = 49u,
        LDEVICEMGR_QUERY_UNIFIED_BATTERY_STATUS = 50u,
        LDEVICEMGR_UNIFIED_BATTERY_STATUS = 51u,
        LDEVICEMGR_KIROS_DEVICE_ARRIVAL = 52u,
        LDEVICEMGR_QUERY_KIROS_CROSSLINK_DEVICES = 53u,
        LDEVICEMGR_KIROS_CROSSLINK_DEVICES = 54u,
        /// <summary>
        /// UI-to-manager requests and version queries that the manager never sends to the UI; the
        /// UI's listener only logs them, so they need values of their own in this block.
        /// </summary>
        UiToMgrRegisterIpcEvents = 55u,
        UiToMgrSetSoftwareId = 56u,
        UiToMgrUnRegisterIpcEvents = 57u,
        UiToMgrQueryButtonSwapState = 58u,
        UiToMgrDynamicFeatureSupport = 59u,
        UiToMgrRegisterForPipeStatusChanges = 60u,
        UiToMgrUnRegisterForPipeStatusChanges = 61u,
        GetVersionInfo2 = 62u,
        GetVersionInfo3 = 63u,
        GetVersionInfo4 = 64u,
        /// <summary>
        /// Each group marker holds its block's base, and members count up from it. The Flow
        /// messages therefore run from 1001 to 1012, with 1003 unnamed.
        /// </summary>
        IPC_PROTOCOL_GROUP__FLOW = 1000u,
        LDEVICEMGR_FLOW_GET_SETTINGS = 1001u,
        LDEVICEMGR_FLOW_SETTINGS_UPDATE = 1002u,
        LDEVICEMGR_FLOW_TEST_CONNECTION = 1004u,
        LDEVICEMGR_FLOW_DISCOVERY_START = 1005u,
        LDEVICEMGR_FLOW_DISCOVERY_STATUS = 1006u,
        LDEVICEMGR_FLOW_DISCOVERY_STOP = 1007u,
        LDEVICEMGR_FLOW_HOST_CONNECTION_STATUS = 1008u,
        LDEVICEMGR_FLOW_SETTINGS_RESTORE = 1009u,
        LDEVICEMGR_FLOW_SUBNET_DISCOVERY_FAILED = 1010u,
        LDEVICEMGR_FLOW_CLOUD_DISCOVERY_FAILED = 1011u,
        /// <summary>
        /// Sits inside the Flow block at 1012, although it is named like the UiToMgr entries above.
        /// </summary>
        UiToMgrFlowHostInfo = 1012u,
        /// <summary>
        /// The Crown block's members start at 2005; 2001 to 2004 have no name.
        /// </summary>
        IPC_PROTOCOL_GROUP__CROWN = 2000u,
        LDEVICEMGR_TOOL_OPTION_CHANGE = 2005u,
        LDEVICEMGR_PLUGIN_NOT_INSTALLED_CLICK = 2006u,
        LDEVICEMGR_PLUGIN_INSTALLED = 2007u,
        LDEVICEMGR_PLUGIN_UNINSTALLED = 2008u,
        LDEVICEMGR_PLUGIN_TOOL_OPTIONS_CHANGED = 2009u,
        LDEVICEMGR_GET_PLUGIN_LIST = 2010u,
        LDEVICEMGR_PLUGIN_LIST = 2011u,
        IPC_PROTOCOL_GROUP__PLUGIN_SDK = 3000u,
        LDEVICEMGR_PLUGIN_SDK_DEVELOPER_MODE = 3001u,
        /// <summary>
        /// The SSO members run from 4001 to 4020 without gaps.
        /// </summary>
        IPC_PROTOCOL_GROUP__SSO = 4000u,
        LDEVICEMGR_SSO_LOGIN_CREDENTIALS = 4001u,
        LDEVICEMGR_SSO_LOGIN_SOCIAL = 4002u,
        LDEVICEMGR_SSO_CREATE_ACCOUNT = 4003u,
        LDEVICEMGR_SSO_GET_USER_INFO = 4004u,
        LDEVICEMGR_SSO_LOGOUT = 4005u,
        LDEVICEMGR_SSO_FORGOT_PASSWORD = 4006u,
        LDEVICEMGR_SSO_RESEND_VERIFICATION = 4007u,
        LDEVICEMGR_SSO_VERIFY_USER_STATUS = 4008u,
        LDEVICEMGR_SSO_STORE_DEVICE_BACKUP = 4009u,
        LDEVICEMGR_SSO_GET_BACKUPS_LIST = 4010u,
        LDEVICEMGR_SSO_FETCH_BACKUP = 4011u,
        LDEVICEMGR_SSO_DELETE_BACKUP = 4012u,
        LDEVICEMGR_SSO_TRY_UPLOAD_BACKUP = 4013u,
        LDEVICEMGR_SSO_GET_EMAIL_SUBSCRIPTION_STATUS = 4014u,
        LDEVICEMGR_SSO_SET_EMAIL_SUBSCRIPTION_STATUS = 4015u,
        LDEVICEMGR_SSO_ABORT_RESTORE = 4016u,
        LDEVICEMGR_SSO_RESTORE_PLUGINS_LIST = 4017u,
        LDEVICEMGR_SSO_GET_USER_LOCALE = 4018u,
        LDEVICEMGR_SSO_SET_USER_LOCALE = 4019u,
        LDEVICEMGR_SSO_WEB_SSO = 4020u,
    }

    /// <summary>
    /// SUCCESS is the only 0. Some nonzero values are named as non-errors, such as
    /// RUNTIME_ALREADY_INSTALLED (19) and UPGRADE_NOT_NEEDED (28), so a nonzero value is not always
    /// an error by name.
    /// </summary>
    public enum PluginInstalationState
    {
        SUCCESS = 0,
        NO_COMMANDS_SENT = 1,
        INVALID_COMMANDS = 2,
        MISSING_GUIDS = 3,
        INVALID_GUIDS = 4,
        UNKNOWN_ERROR = 5,
        EXE_TOOL_NOT_FOUND = 6,
        LIST_ERROR = 7,
        INSTALL_ERROR = 8,
        UN_INSTALL_ERROR = 9,
        GUID_NOT_FOUND = 10,
        COULD_NOT_REMOVE_PREVIOUS = 11,
        DELETE_ERROR = 12,
        LAUNCH_TOOL_ERROR = 13,
        FAILED_COPY_VERIFY = 14,
        PLUGIN_NOT_INSTALLED = 15,
        INSTALL_NOTIFICATION_ERROR = 16,
        ERROR_PROCESSING_INSTALL_NOTIFICATION_HANDLE = 17,
        NOTIFICATION_HANDLE_NOT_SENT = 18,
        RUNTIME_ALREADY_INSTALLED = 19,
        RUNTIME_INSTALL_ERROR = 20,
        ILLUSTRATOR_AIP_COPY_ERROR = 21,
        CLEAN_UP_ERROR = 22,
        VSTO_INSTALLER_ERROR = 23,
        VSTO_UN_INSTALL_ERROR = 24,
        IMPORT_ERROR = 25,
        RUNTIME_DOWNLOAD_ERROR = 26,
        UPGRADE_NEEDED = 27,
        UPGRADE_NOT_NEEDED = 28,
        ERROR_READING_VERSION_REFERENCE = 29,
        CUSTOM_COPY_ERROR = 30,
    }

    /// <summary>
    /// Values run in progress order from NotRequested (0) to Completed (2), so a greater-or-equal
    /// test against Requested holds both while requested and once completed.
    /// </summary>
    public enum PrimaryEnumerationStatus
    {
        NotRequested = 0,
        Requested = 1,
        Completed = 2,
    }

    /// <summary>
    /// Numbered 0 to 7, then OptionsPlusSoftware at 12; 8 to 11 have no name.
    /// </summary>
    public enum SoftwareUpdateId
    {
        Software = 0,
        DeviceFirmware = 1,
        DeviceVideo = 2,
        DeviceImage = 3,
        Unifying = 4,
        ExistingPackages = 5,
        FullSoftware = 6,
        UnknownDevice = 7,
        OptionsPlusSoftware = 12,
    }

    /// <summary>
    /// NoUpdateAvailable is 0, so an unset result reads as no update; values run from 0 to 14
    /// without gaps.
    /// </summary>
    public enum SoftwareUpdateResult
    {
        NoUpdateAvailable = 0,
        DownloadSuccess = 1,
        DownloadFailure = 2,
        InstallSuccess = 3,
        InstallFailure = 4,
        DownloadInProgress = 5,
        InstallInProgress = 6,
        NoInternetConnection = 7,
        ReadyForInstallation = 8,
        NoneReadyForInstallation = 9,
        PendingUpdatesInstallComplete = 10,
        InstallCancelled = 11,
        PendingUpdatesSkipped = 12,
        ForceInstallUpdate = 13,
        InstallRequiresElevation = 14,
    }

    /// <summary>
    /// Holds Win32 message numbers. WM_APP (0x8000) and WM_USER (0x0400) are the standard bases for
    /// application-defined and window-class-private messages, and the other members sit at fixed
    /// offsets from them.
    /// </summary>
    public enum WindowMessages : uint
    {
        /// <summary>
        /// The LDEVICEMGR_ values from 32769 to 32791 are WM_APP plus the PipeMessages number of
        /// the same name.
        /// </summary>
        WM_APP = 32768u,
        LDEVICEMGR_DEVICE_ARRIVAL = 32769u,
        LDEVICEMGR_DEVICE_REMOVAL = 32770u,
        LDEVICEMGR_ENUMERATE_DEVICES = 32771u,
        LDEVICEMGR_ENUMERATE_DEVICES_BEGIN = 32772u,
        LDEVICEMGR_ENUMERATE_DEVICES_END = 32773u,
        LDEVICEMGR_CORE_SETTINGS_UPDATED = 32774u,
        LDEVICEMGR_QUERY_BATTERY_STATUS = 32775u,
        LDEVICEMGR_BATTERY_STATUS = 32776u,
        LDEVICEMGR_UI_HWND_SET = 32777u,
        LDEVICEMGR_UI_HWND_ACK = 32778u,
        LDEVICEMGR_CONNECTION_STATUS = 32779u,
        LDEVICEMGR_QUERY_FIRMWARE_VERSION = 32780u,
        LDEVICEMGR_FIRMWARE_VERSION = 32781u,
        LDEVICEMGR_CHECK_SOFTWARE_UPDATE = 32782u,
        LDEVICEMGR_SOFTWARE_UPDATE_RESULT = 32783u,
        LDEVICEMGR_GET_GLOBAL_BUTTON_SWAP_STATE = 32784u,
        LDEVICEMGR_SET_GLOBAL_BUTTON_SWAP_STATE = 32785u,
        LDEVICEMGR_SET_DFU_STATE = 32786u,
        LDEVICEMGR_QUERY_BLUETOOTH_RADIO_STATUS = 32787u,
        /// <summary>
        /// 32788 has no name here.
        /// </summary>
        LDEVICEMGR_SET_DEBUG_HWND = 32789u,
        LDEVICEMGR_CONTROL_KEY_STATE_CHANGED = 32790u,
        LDEVICEMGR_PRIMARY_ENUMERATION_STATUS = 32791u,
        /// <summary>
        /// From here on, the offsets name different messages than PipeMessages does: 32792 is
        /// WM_APP + 24, and 32800 and 32801 are WM_APP + 32 and + 33.
        /// </summary>
        LDEVICEMGR_FIRMWARE_VERSION_A = 32792u,
        LDEVICEMGR_FIRMWARE_VERSION_B = 32793u,
        LDEVICEMGR_SOFTWARE_UPDATE_RESULT_A = 32800u,
        LDEVICEMGR_SOFTWARE_UPDATE_RESULT_B = 32801u,
        LDEVICEMGR_1814_CHANGEHOST_GETHOSTINFO = 32802u,
        LDEVICEMGR_1004_UNIFIED_BATTERY_STATUS = 32802u,
        /// <summary>
        /// WM_USER is 1024. The plug-in result messages are WM_USER + 201 to + 208 (1225 to 1232),
        /// and WM_FINISHED_AND_REGISTRY_RESTORED is WM_USER + 230.
        /// </summary>
        WM_USER = 1024u,
        WM_PLUG_IN_INSTALL_RESULT_PHOTOSHOP = 1225u,
        WM_PLUG_IN_INSTALL_RESULT_ILLUSTRATOR = 1226u,
        WM_PLUG_IN_INSTALL_RESULT_INDESIGN = 1227u,
        WM_PLUG_IN_INSTALL_RESULT_EXCEL = 1228u,
        WM_PLUG_IN_INSTALL_RESULT_POWERPOINT = 1229u,
        WM_PLUG_IN_INSTALL_RESULT_WORD = 1230u,
        WM_PLUG_IN_INSTALL_RESULT_PREMIERE = 1231u,
        WM_PLUG_IN_INSTALL_RESULT_LIGHTROOM = 1232u,
        WM_FINISHED_AND_REGISTRY_RESTORED = 1254u,
        /// <summary>
        /// These two are WM_APP + 7000 and WM_APP + 7001, far above the LDEVICEMGR_ range.
        /// </summary>
        GARLANIX_OPTIONSUI_APPBROKER_IPC_MESSAGE = 39768u,
        CALTANEX_APPBROKER_LAUNCH_UI_AFTER_UPDATE_MESSAGE = 39769u,
    }
}
