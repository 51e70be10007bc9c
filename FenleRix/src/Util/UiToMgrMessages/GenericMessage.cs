/*
 * Builds the messages the UI sends to the device manager. Each class derives from MessageBase or
 * MessageDeviceBase, and its constructor sets the inherited id to one PipeMessages value cast to
 * uint. Its public snake_case fields form the message body. Most constructors that take a device
 * id pass it by ref through IchiLogicHandler.IchiHandler before storing it, so the stored field
 * holds whatever value that call leaves. Nothing here sends a message; building the object and
 * filling its fields is all the code does.
 */
using System;
using FenleRix.IPC.Message;
namespace FenleRix.Util.UiToMgrMessages
{
    /// <summary>
    /// This message is sent to the ipc device manager about the common messages that are passed between the UI and the manager.
    /// </summary>
    public class GenericMessage : MessageBase
    {
        /// <summary>
        /// The message has no body fields, so the id alone is everything it carries.
        /// </summary>
        public GenericMessage(PipeMessages msg)
        {
            // Casting the enum to uint gives the numeric id that goes into the message.
            id = (uint)msg;
        }
    }
    
    /// <summary>
    /// Create a message without a body that relates to a specific device
    /// </summary>
    public class GenericDeviceMessage : MessageBase
    {
        /// <summary>
        /// IchiHandler may rewrite both the device id and the extended model id before they are
        /// stored, so the fields hold the adjusted values, not the arguments.
        /// </summary>
        public GenericDeviceMessage(PipeMessages msg, uint devId, uint extId = 0)
        {
            id = (uint) msg;
            // The default extId of 0 is still passed to the handler by ref, so even a caller that
            // leaves it out can get a non-zero extended_model_id.
            IchiLogicHandler.IchiHandler(ref devId, ref extId);
            // Both fields are set after the handler call; assigning them first would store the
            // caller's original values instead.
            device_id = devId;
            extended_model_id = extId;
        }

        public uint device_id;
        public uint extended_model_id;
    }

    public class SendUiHwnd : MessageBase
    {
        public SendUiHwnd(IntPtr uiHwnd, int pid)
        {
            // This message pairs the UI window handle with the UI's process id.
            id = (uint)PipeMessages.LDEVICEMGR_UI_HWND_SET;
            // The window handle is narrowed to 32 bits to fit the uint field on the wire.
            hwnd = (uint)uiHwnd;
            // process_id is a signed int, while hwnd is a uint.
            process_id = pid;
        }

        public uint hwnd;
        public int process_id;
    }

    public class SendUiClosing : MessageBase
    {
        public SendUiClosing(int pid)
        {
            // The message id is the same one SendUiHwnd uses. The receiver sees only process_id as
            // the difference.
            id = (uint)PipeMessages.LDEVICEMGR_UI_HWND_SET;
            process_id = pid;
        }

        public int process_id;
    }

    public class SendSoftwareUpdateCheck : MessageBase
    {
        public SendSoftwareUpdateCheck(SoftwareUpdateId swId)
        {
            // This is the same PipeMessages enum as elsewhere in this file, written here with its
            // full namespace.
            id = (uint) FenleRix.IPC.Message.PipeMessages.LDEVICEMGR_CHECK_SOFTWARE_UPDATE;
            software_id = (uint)swId;
        }

        /// <summary>
        /// Adds a parameter to the plain software update check. Without it, software_id_param stays
        /// 0.
        /// </summary>
        public SendSoftwareUpdateCheck(SoftwareUpdateId swId, uint param)
            : this(swId)
        {
            // The chained this(swId) call runs first, so id and software_id are already set when
            // the parameter is stored.
            software_id_param = param;
        }

        public uint software_id;
        public uint software_id_param;
    }

    public class SendDeviceSoftwareUpdateCheck : MessageBase
    {
        /// <summary>
        /// The same request id as SendSoftwareUpdateCheck, with the device id carried in
        /// software_id_param.
        /// </summary>
        public SendDeviceSoftwareUpdateCheck(SoftwareUpdateId swId, uint devId)
        {
            id = (uint) FenleRix.IPC.Message.PipeMessages.LDEVICEMGR_CHECK_SOFTWARE_UPDATE;
            software_id = (uint)swId;
            // devId goes straight into the field with no IchiHandler call.
            software_id_param = devId;
        }

        public uint software_id;
        public uint software_id_param;
    }

    public class SendSetSwap : MessageBase
    {
        public SendSetSwap(GlobalButtonSwapState state)
        {
            id = (uint) FenleRix.IPC.Message.PipeMessages.LDEVICEMGR_SET_GLOBAL_BUTTON_SWAP_STATE;
            // The state is kept as its enum type rather than cast to uint, unlike the uint status
            // fields of the other messages.
            button_swap_state = state;
        }

        public GlobalButtonSwapState button_swap_state;
    }

    public class SendFeatureSettingsChange : MessageBase
    {
        public SendFeatureSettingsChange(uint devId, uint fid, uint fhint, string profId)
        {
            // Here IchiHandler's return value becomes the extended model id, and devId may also be
            // rewritten through ref.
            extended_model_id = IchiLogicHandler.IchiHandler(ref devId);
            // This assignment follows the handler call so that device_id takes the value left in
            // devId by ref.
            device_id = devId;
            id = (uint)PipeMessages.LDEVICEMGR_CORE_SETTINGS_UPDATED;            
            feature_id = fid;
            feature_hint = fhint;
            // profId is stored without a null check, so a null argument leaves profile_id null.
            profile_id = profId;
        }
        public uint device_id;
        public uint extended_model_id;
        public uint feature_id;
        public uint feature_hint;
        public string profile_id;
    }

    public class SendPrimaryEnumStatus : MessageBase
    {
        public SendPrimaryEnumStatus(PrimaryEnumerationStatus stat, Boolean isEnum, uint counter)
        {
            id = (uint)PipeMessages.LDEVICEMGR_PRIMARY_ENUMERATION_STATUS;
            // The PrimaryEnumerationStatus value is sent as its underlying number.
            status = (uint)stat;
            // Sent on the wire as 1 or 0, not as a boolean.
            enumerating = (uint)(isEnum ? 1 : 0);
            // this. is needed because the parameter has the same name as the field.
            this.counter = counter;
        }

        public uint status;
        public uint enumerating;
        public uint counter;
    }


    public class SendDFUState : MessageBase
    {
        public SendDFUState(ushort eventId, uint prm)
        {
            id = (uint)PipeMessages.LDEVICEMGR_SET_DFU_STATE;
            // event_id is a ushort while param is a uint, so the two fields differ in width.
            event_id = eventId;
            param = prm;
        }

        public ushort event_id;
        public uint param;
    }

    /// <summary>
    /// device_id is stored unchanged here, with no IchiHandler adjustment, unlike most device
    /// messages.
    /// </summary>
    public class SendHostSwitchClear : MessageDeviceBase
    {
        public SendHostSwitchClear(uint devId, ushort hostId)
        {
            id = (uint)PipeMessages.LDEVICEMGR_1814_HOSTSWITCH_CLEAR_COOKIE;
            // device_id is not declared in this class; it is the one inherited from
            // MessageDeviceBase.
            device_id = devId;
            host = hostId;
        }

        /// <summary>
        /// hostId is stored unchanged as a ushort.
        /// </summary>
        public ushort host;
    }

    public class SendReceiverOpenLock : MessageBase
    {
        public SendReceiverOpenLock(string parentReceiverId)
        {
            id = (uint)PipeMessages.LDEVICEMGR_RECEIVER_OPEN_LOCK;
            // The open and close lock messages have the same shape and differ only in their id.
            parent_receiver_id = parentReceiverId;
        }

        public string parent_receiver_id;
    }

    public class SendReceiverCloseLock : MessageBase
    {
        public SendReceiverCloseLock(string parentReceiverId)
        {
            // Only the id differs from SendReceiverOpenLock, so each close matches an open by
            // parent_receiver_id.
            id = (uint)PipeMessages.LDEVICEMGR_RECEIVER_CLOSE_LOCK;
            parent_receiver_id = parentReceiverId;
        }

        public string parent_receiver_id;
    }


    public class SendAppTableSettingsChange : MessageBase
    {
        public SendAppTableSettingsChange(string profId)
        {
            // The single-argument form sets only id and profile_id.
            id = (uint)PipeMessages.LDEVICEMGR_APPTABLE_SETTINGS_UPDATED;            
            profile_id = profId;
        }
        /// <summary>
        /// Only this overload sets device_id. With the single-argument form it stays 0.
        /// </summary>
        public SendAppTableSettingsChange(string profId, uint devId) : this(profId)
        {
            // The chained constructor runs first, so id and profile_id are set before the device
            // id is adjusted and stored.
            IchiLogicHandler.IchiHandler(ref devId);
            device_id = devId;
        }
        public string profile_id;
        public uint device_id;
    }
    
    public class SendGetFnKeyState : MessageBase
    {
        public SendGetFnKeyState(uint deviceId, uint unitId, string parentReceiverId, string deviceSlotNumber)
        {
            id = (uint)PipeMessages.LDEVICEMGR_GET_FNKEY_STATE;
            // Only the device id goes through the handler; unit_id, the receiver id and the slot
            // number are stored as given.
            IchiLogicHandler.IchiHandler(ref deviceId);
            device_id = deviceId;
            unit_id = unitId;
            parent_receiver_id = parentReceiverId;
            slot_number = deviceSlotNumber;
        }

        public uint device_id;
        public uint unit_id;
        public string parent_receiver_id;
        public string slot_number;
    }

    public class SendGetFnKeySupportedDevices : MessageBase
    {
        public SendGetFnKeySupportedDevices(System.Collections.Generic.List<UInt32> deviceTypes)
        {
            id = (uint)PipeMessages.LDEVICEMGR_GET_FNKEY_SUPPORTED_DEVICES;
            // The list reference is stored as it is, not copied.
            device_types = deviceTypes;
        }
        public System.Collections.Generic.List<UInt32> device_types;
    }

    public class SendGetFnKeyCompatiblePair : MessageBase
    {
        public SendGetFnKeyCompatiblePair(uint deviceId)
        {
            id = (uint) PipeMessages.LDEVICEMGR_GET_FNKEY_COMPATIBLE_PAIR;
            // A device id of 0 is sent as is, without IchiHandler, so the 0 stays unchanged.
            if (deviceId != 0)
            {
                IchiLogicHandler.IchiHandler(ref deviceId);
                // device_id is assigned only inside this branch; for deviceId 0 the field keeps
                // its default of 0, which matches the argument.
                device_id = deviceId;
            }
        }
        public uint device_id;
    }

    public class SendFlowDiscoveryStart : MessageDeviceBase
    {
        public SendFlowDiscoveryStart(uint deviceId, uint unit_id, uint channel, String guid)
        {
            id = (uint)PipeMessages.LDEVICEMGR_FLOW_DISCOVERY_START;
            IchiLogicHandler.IchiHandler(ref deviceId);
            // device_id comes from MessageDeviceBase, while the unit id field uses the camelCase
            // name unitId.
            device_id = deviceId;
            unitId = unit_id;
            this.channel = channel;
            // The GUID string is stored without any format check.
            GUID = guid;
        }
        public uint unitId;
        public uint channel;
        public String GUID;
    }

    public class SendFlowDiscoveryStop : MessageDeviceBase
    {
        public SendFlowDiscoveryStop(uint deviceId, uint unit_id, uint channel)
        {
            id = (uint)PipeMessages.LDEVICEMGR_FLOW_DISCOVERY_STOP;
            // Unlike the start message, stop carries no GUID.
            IchiLogicHandler.IchiHandler(ref deviceId);
            device_id = deviceId;
            unitId = unit_id;
            this.channel = channel;
        }
        public uint unitId;
        public uint channel;
    }

    public class SendSubnetFlowDiscoveryFailed : MessageDeviceBase
    {
        public SendSubnetFlowDiscoveryFailed(uint deviceId, uint unit_id)
        {
            id = (uint)PipeMessages.LDEVICEMGR_FLOW_SUBNET_DISCOVERY_FAILED;
            // The subnet and cloud failure messages share this layout and differ only in their id.
            IchiLogicHandler.IchiHandler(ref deviceId);
            device_id = deviceId;
            unitId = unit_id;
        }
        public uint unitId;
    }

    public class SendCloudFlowDiscoveryFailed : MessageDeviceBase
    {
        public SendCloudFlowDiscoveryFailed(uint deviceId, uint unit_id)
        {
            id = (uint)PipeMessages.LDEVICEMGR_FLOW_CLOUD_DISCOVERY_FAILED;
            // This is the same layout as SendSubnetFlowDiscoveryFailed, but with the cloud failure
            // id.
            IchiLogicHandler.IchiHandler(ref deviceId);
            device_id = deviceId;
            unitId = unit_id;
        }
        public uint unitId;
    }

    public class SendFlowConnectionStatus : MessageDeviceBase
    {
        public SendFlowConnectionStatus(uint deviceId, uint unitId)
        {
            // This request names its unit field unit_id, not unitId like the discovery messages.
            id = (uint)PipeMessages.LDEVICEMGR_FLOW_HOST_CONNECTION_STATUS;
            IchiLogicHandler.IchiHandler(ref deviceId);
            device_id = deviceId;
            unit_id = unitId;
        }
        public uint unit_id;
    }

    public class SendPluginToolOptionsChange : MessageBase
    {
        public SendPluginToolOptionsChange(uint deviceId, string profId)
        {
            id = (uint)PipeMessages.LDEVICEMGR_PLUGIN_TOOL_OPTIONS_CHANGED;
            // The device id is adjusted before it is stored, and the profile id is stored as
            // given.
            IchiLogicHandler.IchiHandler(ref deviceId);
            device_id = deviceId;
            profile_id = profId;
        }
        public uint device_id;
        public string profile_id;
    }

    public class SendBluetoothFeedbackReport : MessageBase
    {
        public SendBluetoothFeedbackReport(uint devId, uint extId, int[] issues)
        {
            id = (uint)PipeMessages.LDEVICEMGR_SEND_FEEDBACK_REPORT;
            // Both ids are adjusted together by ref, as in GenericDeviceMessage.
            IchiLogicHandler.IchiHandler(ref devId, ref extId);
            device_id = devId;
            extended_model_id = extId;
            // The issues array reference is kept, not copied, and a null array stays null.
            this.issues = issues;
        }
        public uint device_id;
        public uint extended_model_id;
        public int[] issues;
    }

    public class SendDeveloperModeState : MessageBase
    {
        public SendDeveloperModeState(Boolean enable)
        {
            id = (uint)PipeMessages.LDEVICEMGR_PLUGIN_SDK_DEVELOPER_MODE;
            // this. is needed here too because the parameter and field share the name enable.
            this.enable = enable;
        }
        public Boolean enable;
    }

    public class SendGetPluginList : MessageBase
    {
        /// <summary>
        /// Which plugins the manager lists; sent as its number.
        /// </summary>
        public enum Filter
        {
            /// <summary>
            /// all is the only filter value, and it is 0.
            /// </summary>
            all = 0,
        }

        public SendGetPluginList(Filter filter)
        {
            id = (uint)PipeMessages.LDEVICEMGR_GET_PLUGIN_LIST;
            // The field holds the enum itself, so it carries the number 0 for all.
            this.filter = filter;
        }
        public Filter filter;
    }

    public class SendGetBacklightState : MessageBase
    {
        public SendGetBacklightState(uint deviceId, uint unitId, string parentReceiverId, string deviceSlotNumber)
        {
            id = (uint)PipeMessages.LDEVICEMGR_GET_BACKLIGHT_STATE;
            // The handler adjusts only the device id, and the rest of the fields are stored as
            // given, the same way as in SendGetFnKeyState.
            IchiLogicHandler.IchiHandler(ref deviceId);
            device_id = deviceId;
            unit_id = unitId;
            parent_receiver_id = parentReceiverId;
            slot_number = deviceSlotNumber;
        }

        public uint device_id;
        public uint unit_id;
        public string parent_receiver_id;
        public string slot_number;
    }
}
