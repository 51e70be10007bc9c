/*
 * Decodes packed integer and window-message parameters into typed values for process-to-process
 * messaging, and starts or signals two companion processes. Kiros launches an executable from a
 * folder path looked up at call time and keeps the Process in a static field. AppBroker looks up a
 * broker window by class name on each send and sends nothing when no such window exists. The type
 * classes each wrap a raw wParam, lParam or 16-bit value and split it into bit fields. Dword
 * supplies the 32-bit value and 16-bit halves that the firmware and DFU types build on, and
 * DFUParameter reads its bits differently depending on the DFUState of the DFUEvent it holds.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using FenleRix.IPC.Types;
using FenleRix.IPC.Types.DFU;
using LanbeTro;
using Calbelia;

namespace FenleRix.IPC
{
    public static class Kiros
    {
        /// <summary>
        /// Overwritten by every StartKiros call that gets a non-empty path; nothing here stops or
        /// disposes the previous Process.
        /// </summary>
        static Process kirosProcess;

        public static void StartKiros()
        {

            string kirosPath = null;
            string path = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.AppDataFolder);

            if (!string.IsNullOrEmpty(path))
            {
                // The folder path itself must name an existing file to be used as the executable.
                if (System.IO.File.Exists(path))
                {
                    kirosPath = path;
                    GarlanixTracer.TraceInformation("[Kiros] ConfigureNow :kirost installed and valid path");
                }
                else
                {
                    GarlanixTracer.TraceInformation("[Kiros] ConfigureNow :kiros not installed or invalid path");
                }
                kirosProcess = new Process() { StartInfo = { FileName = kirosPath } };
                // A failed start is only traced, so callers get no exception and no result telling
                // them the launch failed.
                try
                {
                    GarlanixTracer.TraceInformation("[Kiros] Starting " + kirosProcess.StartInfo.FileName);
                    kirosProcess.Start();
                }
                catch (Exception e)
                {
                    GarlanixTracer.TraceError("[Kiros] start kiros - Exception : " + e);
                }
            }
        }
    }

    public static class AppBroker
    {
        private static IntPtr FindAppBrokerWindow()
        {
            // The class name is the only key passed; the title argument is null.
            return Interop.FindWindow("FENLERIX_APPBROKER", null);
        }

        public static void SendRelaunchUIafterUpdate()
        {
            GarlanixTracer.TraceInformation("SendRelaunchUIafterUpdate");
            uint Msg = (uint)Message.WindowMessages.CALTANEX_APPBROKER_LAUNCH_UI_AFTER_UPDATE_MESSAGE;
            // Both message parameters are zero, so the message id alone carries the request.
            SendMessage(Msg, IntPtr.Zero, IntPtr.Zero);
        }

        private static IntPtr SendMessage(uint Msg, IntPtr wParam, IntPtr lParam)
        {
            // The handle is searched again on every send, so a broker window that was recreated is
            // still found.
            IntPtr hWnd = FindAppBrokerWindow();
            if (Interop.IsWindow(hWnd))
            {
                GarlanixTracer.TraceInformation("SendMessage");
                GarlanixTracer.Indent();
                GarlanixTracer.TraceInformation($"hWnd: {hWnd}");
                GarlanixTracer.TraceInformation($"Msg: 0x{Msg:x} ({(Message.WindowMessages)Msg})");
                GarlanixTracer.TraceInformation($"wParam: {wParam}");
                GarlanixTracer.TraceInformation($"lParam: {lParam}");
                GarlanixTracer.Unindent();
                return Interop.SendMessage(hWnd, Msg, wParam, lParam);
            }
            // Zero is returned when no window is found, which callers cannot tell apart from a
            // zero reply.
            return IntPtr.Zero;
        }
    }
}

namespace FenleRix.IPC.Types
{
    public class BatteryInfo
    {
        private uint _batteryLevel;

        public uint NumberofBatteryLevels;

        public BatteryStatus batteryStatus;
        public uint BatteryLevel
        {
            get { return _batteryLevel; }
            // Values above 100 are stored as 100, so a decoded level of 200 reads back as 100.
            set { _batteryLevel = Math.Max(0, Math.Min(100, value)); }
        }
        public BatteryInfo(IntPtr lParam)
        {
            // The high 16 bits carry the level and the low 16 bits the status, so an lParam of
            // 0x00500002 yields level 80 and status value 2.
            BatteryLevel = (((uint)lParam & 0xffff0000) >> 16);
            batteryStatus = (BatteryStatus)((ushort)lParam);
        }
    }

    public class UnifiedBatteryInfo
    {
        private uint _batteryLevel;

        public uint NumberofBatteryLevels;

        public ChargingStatus chargingStatus;

        public uint StateOfCharge;

        public uint BatteryLevel
        {
            get { return _batteryLevel; }
            set { _batteryLevel = Math.Max(0, Math.Min(100, value)); }
        }

        public UnifiedBatteryInfo(IntPtr lParam)
        {
            // Same packing as BatteryInfo: the high word is the level and the low word the
            // charging status; StateOfCharge and NumberofBatteryLevels are not filled from lParam.
            BatteryLevel = (((uint)lParam & 0xffff0000) >> 16);
            chargingStatus = (ChargingStatus)((ushort)lParam);
        }
    }

    /// <summary>
    /// Wraps one 16-bit word: bit 15 is the connection flag, bits 8 to 11 the connection type, bits
    /// 12 to 14 the pairing method and bits 0 to 7 the device type. For 0x8203 it reports
    /// connected, connection type 2 and device type 3.
    /// </summary>
    public class DeviceInfo
    {
        private bool _kirosOwned;
        private ushort _rawValue;
        public DeviceInfo(ushort raw)
        {
            _rawValue = raw;
        }
        public bool ConnectionStatus
        {
            get
            {
                if ((_rawValue & 0x8000) != 0)
                    return true;
                else
                    return false;
            }
        }

        public ConnectionType ConnectionType
        {
            get { return (ConnectionType)((_rawValue & 0x0F00) >> 8); }
        }

        public DeviceType DeviceType
        {
            get { return (DeviceType)(_rawValue & 0x00FF); }
        }

        public PairingMethodType PairingMethodType
        {
            get
            {
                // Bits 12 to 14 are read only when the connection type is Unifying; every other
                // connection type reports PairingMethodType.Unifying.
                if (ConnectionType == ConnectionType.Unifying)
                    return (PairingMethodType)((_rawValue & 0x7000) >> 12);
                else
                    return PairingMethodType.Unifying;
            }
        }

        /// <summary>
        /// Not part of the raw word; it stays false until a caller sets it.
        /// </summary>
        public bool KirosOwned
        {
            get { return _kirosOwned; }
            set { _kirosOwned = value; }
        }
    }

    /// <summary>
    /// Reads a pointer-sized message parameter as 32 bits in either process bitness, dropping the
    /// upper half on 64-bit.
    /// </summary>
    public class Dword
    {
        private IntPtr _value = IntPtr.Zero;

        public Dword(IntPtr value)
        {
            _value = value;
        }

        public UInt32 Value
        {
            get
            {
                // On 64-bit, a value of 0x100000005 reads as 5.
                if (IntPtr.Size == 4) 
                    return (UInt32)(Int32)_value;
                else if (IntPtr.Size == 8) 
                    return (UInt32)((Int64)_value & 0xFFFFFFFF);
                else  // can't happen
                    return 0;
            }
        }

        public UInt16 LoWord
        {
            get
            {
                if (IntPtr.Size == 4) 
                    return (UInt16)((Int32)_value & 0xffff);
                else if (IntPtr.Size == 8) return (UInt16)((Int64)_value & 0xffff);
                else  // can't happen
                    return 0;
            }
        }

        public UInt16 HiWord
        {
            get
            {
                // HiWord is bits 16 to 31, so 0x00120034 gives HiWord 0x12 and LoWord 0x34.
                if (IntPtr.Size == 4) 
                    return (UInt16)((Int32)_value >> 16 & 0xffff);
                else if (IntPtr.Size == 8) return (UInt16)((Int64)_value >> 16 & 0xffff);
                else  // can't happen
                    return 0;
            }
        }
    }

    public class FirmwareVersion
    {
        private UInt16 _fwVersion;
        private UInt16 _fwRevision;
        private UInt16 _fwBuild;

        /// <summary>
        /// Revision comes from the high word of wParam, and version and build come from the high
        /// and low words of lParam, so the low word of wParam is ignored.
        /// </summary>
        public FirmwareVersion(IntPtr wParam, IntPtr lParam)
        {
            Dword valueW = new Dword(wParam);
            this._fwRevision = valueW.HiWord;
            valueW = new Dword(lParam);
            this._fwVersion = valueW.HiWord;
            this._fwBuild = valueW.LoWord;

        }

        public FirmwareVersion(UInt16 fwRevision, IntPtr lParam)
        {
            this._fwRevision = fwRevision;
            Dword valueW = new Dword(lParam);
            this._fwVersion = valueW.HiWord;
            this._fwBuild = valueW.LoWord;
        }

        public FirmwareVersion(UInt16 fwVersion, UInt16 fwRevision, UInt16 fwBuild)
        {
            this._fwRevision = fwRevision;
            this._fwBuild = fwBuild;
            this._fwVersion = fwVersion;
        }
        public string Value
        {
            // Printed as lowercase hex padded to 3, 3 and 5 digits: version 0x12, revision 4 and
            // build 0x1A give 012.004.0001a.
            get { return String.Format("{0:x3}.{1:x3}.{2:x5}", _fwVersion, _fwRevision, _fwBuild); }
        }
    }
}

namespace FenleRix.IPC.Types.DFU
{
    /// <summary>
    /// The low byte of the word is the state and the next byte the event type, so raw 0x0305 gives
    /// state 5 and event type 3.
    /// </summary>
    public class DFUEvent
    {
        private UInt16 _rawDFUEvent;
        private DFUState _dfuState;
        private DFUEventType _dfuEventType;

        public DFUEvent(IntPtr wParam)
        {
            _rawDFUEvent = new Dword(wParam).LoWord;
            _dfuState = (DFUState)(_rawDFUEvent & 0xff);
            _dfuEventType = (DFUEventType)((_rawDFUEvent >> 8) & 0xff);
        }

        public DFUEvent(DFUState dfuState, DFUEventType dfuEventType)
        {
            _dfuState = dfuState;
            _dfuEventType = dfuEventType;
            // Building the raw word from the two parts keeps RawValue consistent with what the
            // wParam constructor would decode.
            _rawDFUEvent = (byte)_dfuState;
            _rawDFUEvent |= (UInt16)(((byte)_dfuEventType) << 8);
        }

        public DFUState DFUState
        {
            get { return _dfuState; }
        }

        public DFUEventType DFUEventType
        {
            get { return _dfuEventType; }
        }

        public UInt16 RawValue
        {
            get { return _rawDFUEvent; }
        }
    }

    /// <summary>
    /// Interprets the lParam of a DFU message according to the state of its paired event; accessors
    /// whose state does not match return 0 or null instead of reading the bits.
    /// </summary>
    public class DFUParameter
    {
        private DFUEvent _dfuEvent;
        private Dword _rawParameter;

        public DFUParameter(DFUEvent dfuEvent, IntPtr lParam)
        {
            _dfuEvent = dfuEvent;
            _rawParameter = new Dword(lParam);
        }

        public DFUParameter(DFUEvent dfuEvent, UInt32 deviceId, ButtonClickEvent buttonClickEvent)
        {
            _dfuEvent = dfuEvent;
            UInt32 lp = deviceId;
            // The button click event sits in bits 16 to 23 above the device id, so id 7 and event
            // value 1 give 0x00010007.
            lp |= ((UInt32)(byte)buttonClickEvent) << 16;
            _rawParameter = new Dword((IntPtr)lp);
        }

        public UInt32 RawValue
        {
            get { return _rawParameter.Value; }
        }

        public UInt32 DeviceId
        {
            get
            {
                switch (_dfuEvent.DFUState)
                {
                    case DFUState.DFU_WELCOME_PAGE_STEP0:
                    case DFUState.DFU_PREREQ_IS_DEVICE_PAIRED_STEP1_WAITING:
                    case DFUState.DFU_PREREQ_IS_DEVICE_ACTIVE_STEP2_WAITING:
                    case DFUState.DFU_ENTER_DFU_MODE_STEP4_WAITING:
                    case DFUState.DFU_ABORT_INTERNAL_ERROR:
                    case DFUState.DFU_ABORT_LOW_BATTERY_ERROR:
                    case DFUState.DFU_SUCCESS:
                    case DFUState.DFU_ABORT_FW_VERSION_UPTO_DATE:
                        // In these states only the low 16 bits hold the device id.
                        return _rawParameter.LoWord;
                    default:
                        return 0;
                }
            }
        }

        public DFUStatus? DFUStatus
        {
            get
            {
                switch (_dfuEvent.DFUState)
                {
                    case DFUState.DFU_PACKET_STEP5_RESPONSE_WAITING:
                        // In the response-waiting state the top byte is the status and the low 24
                        // bits the packet number, so 0x02000010 gives status 2 and packet 16.
                        return (DFUStatus)((_rawParameter.Value & 0xff000000) >> 24);
                    default:
                        return null;
                }
            }
        }

        public Int32? MaximumPacketNumber
        {
            get
            {
                switch (_dfuEvent.DFUState)
                {
                    case DFUState.DFU_SEND_FIRST_DFU_PACKET_STEP5:
                        // In the first-packet state the low 24 bits hold the packet count, so at
                        // most 16,777,215 can be reported.
                        return (Int32)(_rawParameter.Value & 0x00ffffff);
                    default:
                        return null;
                }
            }
        }

        public Int32? PacketNumber
        {
            get
            {
                switch (_dfuEvent.DFUState)
                {
                    case DFUState.DFU_PACKET_STEP5_RESPONSE_WAITING:
                        return (Int32)(_rawParameter.Value & 0x00ffffff);
                    default:
                        return null;
                }
            }
        }
    }

}
