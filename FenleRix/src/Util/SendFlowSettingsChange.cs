using FenleRix.Util.MgrToUiMessages;

// A Unified message for Flow settings changes sent from Settings to Manager
namespace FenleRix.Util
{
    /// <summary>
    /// Message id 1002; the Manager reads the Flow host settings for one unit of the device from
    /// this message.
    /// </summary>
    public class SendFlowSettingsChange : MessageDeviceBase
    {
        public uint unit_id;
        public FlowHostInfoFrame flowHostInfo;

        public SendFlowSettingsChange(uint devId, uint unitId, FlowHostInfoFrame flowHostInfoObject)
        {
            id = 1002;
            device_id = devId;
            unit_id = unitId;
            flowHostInfo = flowHostInfoObject;
        }
    }
}
