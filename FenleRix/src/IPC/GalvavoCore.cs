/*
 * Connects this UI process to a separate manager process using window messages. StartGalvavoCore
 * finds the manager's window by class name, or launches its executable and polls for the window,
 * and stores the handle in _GalvavoCoreWindowHandle for every outgoing post. SendUiWindowHandle
 * registers the UI window and process id with the manager. The acknowledgement and later
 * notifications arrive through WindowProc, which unpacks wParam and lParam and passes them to the
 * On handlers. Those handlers trace the data, and many raise a routed event on the application's
 * main window. Replies go through PostMessageToGalvavoCoreWindow, which registers again first when
 * the stored handle is no longer a window.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Calbelia;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types;
using FenleRix.IPC.Types.DFU;
using LanbeTro;

namespace FenleRix.IPC
{
    /// <summary>
    /// All state is static, so every caller in the UI process shares the process object and the
    /// window handle.
    /// </summary>
    public static class GalvavoCore
    {
        /// <summary>
        /// Created on the first start attempt that finds no manager window, then reused. It is
        /// never set back to null, so later attempts call Start again on the same object, with the
        /// executable path chosen the first time.
        /// </summary>
        static Process galvavoCoreProcess = null;

        /// <summary>
        /// Handle of the manager window, or IntPtr.Zero when FindWindow found none.
        /// StartGalvavoCore overwrites it on every call, and all outgoing posts read it without
        /// locking.
        /// </summary>
        public static IntPtr _GalvavoCoreWindowHandle = IntPtr.Zero;

        #region IPC with GalvavoCore

        /// <summary>
        /// Starts FenleRixMgr host process (i.e., GalvavoCore process) if not already running.
        /// </summary>
        /// <returns></returns>
        public static bool StartGalvavoCore()
        {
            // Stays true when the window already exists, so the method reports success without
            // launching anything.
            bool bStarted = true;

            _GalvavoCoreWindowHandle = FindGalvavoCoreWindow();

            if (_GalvavoCoreWindowHandle == IntPtr.Zero)
            {
                // The executable path is chosen only once, when no Process object exists yet; a
                // later call whose window lookup fails reuses that object as it is.
                if (galvavoCoreProcess == null)
                {
                    string mgrExeName = @"\FenleRixMgr.exe";
                    string legacyExeName = @"\FenleRix.exe";

                    string exePath = null;
                    string arguments = string.Empty;

                    // The current executable is preferred, and the legacy one is used only when
                    // the current file is missing; only the legacy one gets the /noui argument. If
                    // neither file exists, FileName stays null, Start throws, and the catch below
                    // turns that into false.
                    if (System.IO.File.Exists(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFiles) + mgrExeName))
                    {
                        exePath = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFiles) + mgrExeName;
                    }
                    else if (System.IO.File.Exists(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFilesLegacy) + legacyExeName))
                    {
                        exePath = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFilesLegacy) + legacyExeName;
                        arguments = " /noui";
                    }

                    galvavoCoreProcess = new Process
                    {
                        StartInfo =
                        {
                            FileName = exePath,
                            Arguments = arguments
                        }
                    };
                }

                try
                {
                    GarlanixTracer.TraceInformation("[IPC] Starting " + galvavoCoreProcess.StartInfo.FileName);
                    // Process.Start returns false when it starts no new process resource, and any
                    // exception is caught below, so bStarted is the only signal of failure.
                    bStarted = galvavoCoreProcess.Start();
                }
                catch (Exception e)
                {
                    GarlanixTracer.TraceError("StartGalvavoCore - Exception : " + e);
                    bStarted = false;
                }

                // Looked up once right after the launch. The new process may not have created its
                // window yet, which is why the loop below polls.
                _GalvavoCoreWindowHandle = FindGalvavoCoreWindow();

                if (bStarted == true)
                {
                    // Wait until FenleRixMgr window handle is found. Then save handle.
                    int retry;
                    // At most 10 polls, 300 ms apart, so the calling thread can block for about 3
                    // seconds. The loop ends early once the window appears. If it never appears,
                    // bStarted stays true while the handle stays zero.
                    for (retry = 0; retry < 10 && _GalvavoCoreWindowHandle == IntPtr.Zero; retry++)
                    {
                        Thread.Sleep(300);
                        _GalvavoCoreWindowHandle = FindGalvavoCoreWindow();
                    }

                    // retry equals the number of sleeps taken: 0 when the window was found
                    // straight after Start, 10 when every poll failed.
                    GarlanixTracer.TraceInformation(String.Format("[IPC] Retry count to retrieve FenleRixMgr Window: {0}", retry));
                }
            }

            return bStarted;
        }

        /// <summary>
        /// Sends UI window handle to FenleRixMgr (i.e., GalvavoCoreIPC process).
        /// </summary>
        /// <param name="uiWindowHandle"></param>
        public static void SendUiWindowHandle(IntPtr? uiWindowHandle = null)
        {
            // Start FenleRixMgr if not already running.
            StartGalvavoCore();

            // Without an argument, the handle of the main window is used; the cast requires
            // Application.Current.MainWindow to be a MainWindow.
            IntPtr windowHandle = uiWindowHandle.HasValue ? uiWindowHandle.Value : ((MainWindow)Application.Current.MainWindow).WindowHandle;
            // The process id travels in lParam next to the handle in wParam. OnUiWindowHandleAck
            // later compares the values echoed back with these.
            int processId = Process.GetCurrentProcess().Id;

            // The process id is printed twice from the same argument, once in hex and once in
            // decimal.
            GarlanixTracer.TraceInformation(String.Format("[OUTIPC] SendUiWindowHandle - FenleRixMgr: 0x{0:x}, UI Window Handle: 0x{1:x}, UI Process Id: 0x{2:x} ({2})",
                (UInt32)_GalvavoCoreWindowHandle, (UInt32)windowHandle, processId));

            // PostMessage() is used to avoid UI freezing.
            Interop.PostMessage(_GalvavoCoreWindowHandle, (uint)WindowMessages.LDEVICEMGR_UI_HWND_SET, windowHandle, (IntPtr)processId);
        }

        /// <summary>
        /// Sends the response to the request for the enumeration status to FenleRixMgr (i.e., GalvavoCoreIPC process).
        /// </summary>
        /// <param name="status">The enumeration status to send in the response.</param>
        public static void SendPrimaryEnumerationStatus(PrimaryEnumerationStatus status)
        {
            // The enum value travels in wParam and lParam is zero. The same message id arrives in
            // WindowProc with both parameters zero as the request that this call answers.
            IntPtr wParam = (IntPtr)status;
            // Goes through PostMessageToGalvavoCoreWindow rather than posting directly, so a stale
            // handle causes re-registration before the post.
            PostMessageToGalvavoCoreWindow((uint)WindowMessages.LDEVICEMGR_PRIMARY_ENUMERATION_STATUS, wParam, IntPtr.Zero);
        }

        #endregion

        #region INIPC

        /// <summary>
        /// WindowProc calls this with wParam as the handle and lParam as the process id. A mismatch
        /// in either value is only traced, and MainWindow_AckResponse is called in every case.
        /// </summary>
        public static void OnUiWindowHandleAck(IntPtr uiWindowHandle, int processId)
        {
            IntPtr windowHandle = ((MainWindow)Application.Current.MainWindow).WindowHandle;
            if (windowHandle != uiWindowHandle)
            {
                GarlanixTracer.TraceError(String.Format("[IPC] ERROR: Received UI Window Handle ACK but UI Window Handle does not match! Expected: {0:x}, Received: {1:x}",
                    (UInt32)windowHandle, (UInt32)uiWindowHandle));
            }
            else
            {
                GarlanixTracer.TraceInformation("[IPC] Received UI Window Handle acknowledgment.");
            }

            int currentProcessId = Process.GetCurrentProcess().Id;
            if (currentProcessId != processId)
            {
                GarlanixTracer.TraceError(String.Format("[IPC] ERROR: Received UI Process Id ACK but UI Process Id does not match! Expected: {0:x}, Received: {1:x}",
                    (UInt32)currentProcessId, (UInt32)processId));
            }
            else
            {
                GarlanixTracer.TraceInformation("[IPC] Received UI Process Id acknowledgment.");
            }

            ((MainWindow)Application.Current.MainWindow).MainWindow_AckResponse();
        }

        /// <summary>
        /// The device id comes from wParam and the BatteryInfo is decoded from lParam by
        /// WindowProc. The event gets a null first argument and true as its last.
        /// </summary>
        public static void OnBatteryStatus(UInt32 deviceId, BatteryInfo batteryInfo)
        {
            GarlanixTracer.TraceInformation(String.Format("[IPC] Received Battery Status Changed. DevId: 0x{0:x4}, BattStat: {1}, BattLev: {2}, BattNumberofLev: {3}",
                deviceId, batteryInfo.batteryStatus, batteryInfo.BatteryLevel, batteryInfo.NumberofBatteryLevels));

            // Both battery handlers report EBatteryKind.Mux.
            Application.Current.MainWindow.RaiseEvent(new BatteryStatusChangedEventArgs(null, deviceId, EBatteryKind.Mux, batteryInfo.batteryStatus, batteryInfo.BatteryLevel,
                batteryInfo.NumberofBatteryLevels, true));
        }

        /// <summary>
        /// Differs from OnBatteryStatus by passing the charging status in place of the battery
        /// status and by also passing StateOfCharge to the event.
        /// </summary>
        public static void OnUnifiedBatteryStatus(UInt32 deviceId, UnifiedBatteryInfo batteryInfo)
        {
            GarlanixTracer.TraceInformation(String.Format("[IPC] Received Battery Status Changed. DevId: 0x{0:x4}, BattStat: {1}, BattLev: {2}, BattNumberofLev: {3}",
                deviceId, batteryInfo.chargingStatus, batteryInfo.BatteryLevel, batteryInfo.NumberofBatteryLevels));

            Application.Current.MainWindow.RaiseEvent(new BatteryStatusChangedEventArgs(null, deviceId, EBatteryKind.Mux, batteryInfo.chargingStatus, batteryInfo.BatteryLevel,
                batteryInfo.NumberofBatteryLevels, batteryInfo.StateOfCharge, true));
        }

        /// <summary>
        /// Only traced; no event is raised for an arrival, so UI state is not updated from here.
        /// </summary>
        public static void OnDeviceArrival(UInt32 deviceId, DeviceInfo deviceInfo)
        {
            GarlanixTracer.TraceInformation(String.Format("[IPC] Received Device Arrival. DevId: 0x{0:x4}, DevType: {1}, ConnStat: {2}, ConnType: {3}, PairMethod: {4}",
                deviceId, deviceInfo.DeviceType, deviceInfo.ConnectionStatus, deviceInfo.ConnectionType, deviceInfo.PairingMethodType));
        }


        /// <summary>
        /// The DeviceInfo built by WindowProc is passed in but only the device id is logged.
        /// </summary>
        public static void OnDeviceRemoval(UInt32 deviceId, DeviceInfo deviceInfo)
        {
            GarlanixTracer.TraceInformation(String.Format("[IPC] Received Device Removal. DevId: 0x{0:x4}", deviceId));
        }

        /// <summary>
        /// Indent and Unindent must stay paired so that later trace lines keep their level.
        /// </summary>
        public static void OnDeviceFirmwareVersion(UInt32 deviceId, FirmwareVersion firmwareVersion)
        {
            GarlanixTracer.TraceInformation("[IPC] Received Device Firmware Version.");
            GarlanixTracer.Indent();

            GarlanixTracer.TraceInformation(String.Format("Device id: 0x{0:x4}", deviceId));
            GarlanixTracer.TraceInformation(String.Format("Firmware version: {0}", firmwareVersion.Value));

            GarlanixTracer.Unindent();
        }

        /// <summary>
        /// This event and the one from OnEnumerateDevicesEnd mark the two ends of one enumeration
        /// pass reported by the manager.
        /// </summary>
        public static void OnEnumerateDevicesBegin()
        {
            GarlanixTracer.TraceInformation("[IPC] Received Start of Device Enumeration.");

            Application.Current.MainWindow.RaiseEvent(new EnumerateDeviceBeginEventArgs());
        }

        public static void OnEnumerateDevicesEnd()
        {
            GarlanixTracer.TraceInformation("[IPC] Received End of Device Enumeration.");
            Application.Current.MainWindow.RaiseEvent(new EnumerateDeviceEndEventArgs());
        }

        
        /// <summary>
        /// The four values come from two packed words that WindowProc splits; the result is passed
        /// to the event without being checked here.
        /// </summary>
        public static void OnSoftwareUpdateResult(UInt32 softwareIdParam, SoftwareUpdateId softwareId, bool automaticCheck, SoftwareUpdateResult result)
        {
            GarlanixTracer.TraceInformation(String.Format("[IPC] Received Software Update Result. Software id parameter: 0x{0:x}, Software id: {1:d} ({1}), Automatic check: {2}, Result: {3:d} ({3})",
                softwareIdParam, softwareId, automaticCheck, result));
            Application.Current.MainWindow.RaiseEvent(new SoftwareUpdateResultsEventArgs(softwareIdParam, softwareId, automaticCheck, result));
        }

        public static void OnGlobalButtonSwapState(GlobalButtonSwapState state)
        {
            GarlanixTracer.TraceInformation("[IPC] Received Global Button Swap State.");
            GarlanixTracer.TraceInformation(String.Format("State: {0}", state));
            Application.Current.MainWindow.RaiseEvent(new ButtonSwapStateEventArgs(state));
        }

        /// <summary>
        /// DFUParameter interprets rawParameter according to the event, so fields that the event
        /// does not carry come back null.
        /// </summary>
        public static void OnSetDFUState(DFUEvent dfuEvent, IntPtr rawParameter)
        {
            DFUParameter convertedParameter = new DFUParameter(dfuEvent, rawParameter);
            UInt32 deviceId = convertedParameter.DeviceId;

            GarlanixTracer.TraceInformation("[IPC] Received DFU State.");
            GarlanixTracer.Indent();

            GarlanixTracer.TraceInformation(String.Format("DFU State: {0}", dfuEvent.DFUState));
            GarlanixTracer.TraceInformation(String.Format("DFU Event Type: {0}", dfuEvent.DFUEventType));
            GarlanixTracer.TraceInformation(String.Format("Raw DFU Parameter: 0x{0:x4}", convertedParameter.RawValue));
            GarlanixTracer.TraceInformation("Converted DFU Parameter (some will be null; depends on DFU Event):");
            GarlanixTracer.Indent();
            GarlanixTracer.TraceInformation(String.Format("Device Id: 0x{0:x4}", deviceId));
            GarlanixTracer.TraceInformation(String.Format("DFU Status: {0}", convertedParameter.DFUStatus));
            GarlanixTracer.TraceInformation(String.Format("Maximum Packet Number: {0}", convertedParameter.MaximumPacketNumber));
            GarlanixTracer.TraceInformation(String.Format("Packet Number: {0}", convertedParameter.PacketNumber));
            GarlanixTracer.Unindent();

            GarlanixTracer.Unindent();

            DFUState state = dfuEvent.DFUState;
            // Missing packet counts become 0 before the event is raised, so listeners see 0 rather
            // than null. For example, an event with neither number gives maxPackets 0 and
            // loadedPackets 0.
            int maxPackets = convertedParameter.MaximumPacketNumber.HasValue ? convertedParameter.MaximumPacketNumber.Value : 0;
            int loadedPackets = convertedParameter.PacketNumber.HasValue ? convertedParameter.PacketNumber.Value : 0;

            Application.Current.MainWindow.RaiseEvent(new FirmwareUpdateStatusEventArgs(deviceId, state, maxPackets, loadedPackets));
        }

        public static void OnPrimaryEnumerationStatus()
        {
             // The status is read from the main window when the request arrives, not cached in
             // this class.
             PrimaryEnumerationStatus status = ((MainWindow)Application.Current.MainWindow).PrimaryEnumerationStatus;

            GarlanixTracer.TraceInformation($"[IPC] Received Request for Primary Enumeration Status. Status: {status}");
            SendPrimaryEnumerationStatus(status);
        }

        /// <summary>
        /// Only traces the two values and sends nothing back.
        /// </summary>
        public static void OnGetHostInfo(uint hostNumber, uint currentHost)
        {
            GarlanixTracer.TraceInformation(String.Format("[IPC] Received Host Info (feature 1814). Host Number: {0}, Current Host: {1} ",
                hostNumber, currentHost));
        }

        #endregion

        /// <summary>
        /// The two TopUI messages are tested with separate ifs, so their handlers run before the
        /// manager messages are matched in one else-if chain. Each message is matched by comparing
        /// msg with a WindowMessages value cast to int.
        /// </summary>
        public static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            // Handle custom application messages.
            if (msg == FenleRix.App.TopUI.WM_DISPLAYUIONTOP)
            {
                // Server process wants us to show up to the front.
                FenleRix.App.TopUI.ShowToFront(hwnd, wParam);
            }
            
            if (msg == FenleRix.App.TopUI.WM_HandleCustomSchemeUri)
            {
                // wParam contains the custom scheme URI command as WPARAM
                // lParam contains the custom scheme URI parameters as LPARAM
                FenleRix.App.TopUI.HandleCustomScheme(hwnd, wParam, lParam);
            }

            // From here on at most one branch runs per message.
            if ((int)WindowMessages.LDEVICEMGR_UI_HWND_ACK == msg)
            {
                OnUiWindowHandleAck(wParam, (Int32)lParam);
            }
            else if ((int)WindowMessages.LDEVICEMGR_BATTERY_STATUS == msg)
            {
                // The whole wParam is the device id, and the whole lParam is decoded as battery
                // data.
                OnBatteryStatus((UInt32)wParam, new BatteryInfo(lParam));
            }
            else if ((int)WindowMessages.LDEVICEMGR_1004_UNIFIED_BATTERY_STATUS == msg)
            {
                OnUnifiedBatteryStatus((UInt32)wParam, new UnifiedBatteryInfo(lParam));
            }
            else if ((int)WindowMessages.LDEVICEMGR_DEVICE_ARRIVAL == msg)
            {
                // Only the low 16 bits of lParam describe the device; the high word is dropped.
                // The removal branch below decodes the same way.
                Dword dword = new Dword(lParam);
                DeviceInfo deviceInfo = new DeviceInfo(dword.LoWord);
                OnDeviceArrival((UInt32)wParam, deviceInfo);
            }
            else if ((int)WindowMessages.LDEVICEMGR_DEVICE_REMOVAL == msg)
            {
                Dword dword = new Dword(lParam);
                DeviceInfo deviceInfo = new DeviceInfo(dword.LoWord);
                OnDeviceRemoval((UInt32)wParam, deviceInfo);
            }
            else if ((int)WindowMessages.LDEVICEMGR_FIRMWARE_VERSION == msg)
            {
                // wParam is used both as the device id and, together with lParam, as input to
                // FirmwareVersion.
                OnDeviceFirmwareVersion((UInt32)wParam, new FirmwareVersion(wParam, lParam));
            }
            else if ((int)WindowMessages.LDEVICEMGR_ENUMERATE_DEVICES_BEGIN == msg)
            {
                OnEnumerateDevicesBegin();
            }
            else if ((int)WindowMessages.LDEVICEMGR_ENUMERATE_DEVICES_END == msg)
            {
                OnEnumerateDevicesEnd();
            }
            else if ((int)WindowMessages.LDEVICEMGR_SOFTWARE_UPDATE_RESULT == msg)
            {
                // lParam holds the software id in its low word and the result in its high word.
                // wParam holds the id parameter in its low word and the automatic-check flag in
                // its high word. For example, wParam 0x00010007 gives parameter 7 with automatic
                // check true; 0x00020007 gives false, because only exactly 1 counts.
                Dword dwordParamIdResult = new Dword(lParam);
                Dword dwordParamIdFlag = new Dword(wParam);
                OnSoftwareUpdateResult(dwordParamIdFlag.LoWord, (SoftwareUpdateId)dwordParamIdResult.LoWord, dwordParamIdFlag.HiWord == 1, (SoftwareUpdateResult)dwordParamIdResult.HiWord);
            }
            else if ((int)WindowMessages.LDEVICEMGR_GET_GLOBAL_BUTTON_SWAP_STATE == msg)
            {
                Dword dwordParamStateAndType = new Dword(wParam);
                // Only the low word of wParam is read; its high word and lParam are ignored.
                OnGlobalButtonSwapState((GlobalButtonSwapState)dwordParamStateAndType.LoWord);
            }
            else if ((int)WindowMessages.LDEVICEMGR_SET_DFU_STATE == msg)
            {
                // The event is decoded from wParam; lParam is passed on raw, and OnSetDFUState
                // decodes it according to that event.
                OnSetDFUState(new DFUEvent(wParam), lParam);
            }
            else if ((int)WindowMessages.LDEVICEMGR_PRIMARY_ENUMERATION_STATUS == msg)
            {
                // Only the form with both parameters zero counts as a request. The form with a
                // status in wParam is what SendPrimaryEnumerationStatus posts to the manager, so
                // any other form is ignored here.
                if (wParam == IntPtr.Zero && lParam == IntPtr.Zero)
                {
                    OnPrimaryEnumerationStatus();
                }
            }

            // Notifications about plugin installations
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_PHOTOSHOP == msg)
            {
                // wParam is truncated to 32 bits before the cast to the state enum. Each
                // install-result branch below differs only in its trace text and the fixed
                // identifier passed to the event.
                var status = (Message.PluginInstalationState) (Int32) wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_PHOTOSHOP message status: {status}"); 

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("b230b36c-c624-40e3-a120-5486fdf4df0e", status));
            }
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_ILLUSTRATOR == msg)
            {
                var status = (Message.PluginInstalationState)(Int32)wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_ILLUSTRATOR message status: {status}");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("74350dfc-af50-4c6d-a794-713241725690", status));
            }
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_LIGHTROOM == msg)
            {
                var status = (Message.PluginInstalationState)(Int32)wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_LIGHTROOM message status: {status}");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("e9710460-cf66-49a2-80ed-5ee8a1b267e5", status));
            }
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_INDESIGN == msg)
            {
                var status = (Message.PluginInstalationState)(Int32)wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_INDESIGN message status: {status}");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("847b44c9-a9c5-45f7-927a-a6e1960ad317", status));
            }
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_EXCEL == msg)
            {
                var status = (Message.PluginInstalationState)(Int32)wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_EXCEL message status: {status}");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("4caa44eb-cdf0-4ecd-b823-38b28187e59a", status));
            }
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_POWERPOINT == msg)
            {
                var status = (Message.PluginInstalationState)(Int32)wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_POWERPOINT message status: {status}");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("abc9594a-1092-4a3a-8a1d-d05e602a10b8", status));
            }
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_WORD == msg)
            {
                var status = (Message.PluginInstalationState)(Int32)wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_WORD message status: {status}");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("ca7c0911-fbf7-4e87-9c23-25987358303b", status));
            }
            else if ((int)WindowMessages.WM_PLUG_IN_INSTALL_RESULT_PREMIERE == msg)
            {
                var status = (Message.PluginInstalationState)(Int32)wParam;
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_PLUG_IN_INSTALL_RESULT_PREMIERE message status: {status}");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("5a41d08c-ea91-4958-8543-8721072c6924", status));
            }

            //Notification when host registry data is restored to normal.  
            else if ((int)WindowMessages.WM_FINISHED_AND_REGISTRY_RESTORED == msg)
            {
                // Shares the plugin install event type, with an empty identifier and a success
                // state.
                GarlanixTracer.TraceInformation($@"[WindowProc] WM_FINISHED_AND_REGISTRY_RESTORED message status: ");

                Application.Current.MainWindow.RaiseEvent(new PluginInstalationStateEventArgs("", PluginInstalationState.SUCCESS));
            }
            // Returned for every message, including messages that match no branch.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Matches a top-level window by class name only; the null title matches any title.
        /// </summary>
        private static IntPtr FindGalvavoCoreWindow()
        {
            return Interop.FindWindow("LOGI_FENLERIXMGR", null);
        }
        
        private static IntPtr PostMessageToGalvavoCoreWindow (uint Msg, IntPtr wParam, IntPtr lParam)
        {
            // When the stored handle is no longer a window, the UI registration is sent again
            // first. That restarts the service if needed and refreshes _GalvavoCoreWindowHandle
            // before the post. The post is still attempted if the window is not found.
            if (!Interop.IsWindow(_GalvavoCoreWindowHandle))
            {
                // SendUiWindowHandle posts through Interop.PostMessage directly, not through this
                // method, so this re-registration cannot recurse.
                SendUiWindowHandle();
            }
            
            GarlanixTracer.TraceInformation("PostMessage");
            GarlanixTracer.Indent();
            GarlanixTracer.TraceInformation(string.Format("hWnd: {0}", _GalvavoCoreWindowHandle));
            GarlanixTracer.TraceInformation(string.Format("Msg: 0x{0:x} ({1})", Msg, (WindowMessages)Msg));
            GarlanixTracer.TraceInformation(string.Format("wParam: {0}", wParam));
            GarlanixTracer.TraceInformation(string.Format("lParam: {0}", lParam));
            GarlanixTracer.Unindent();
            // Returns the result of Interop.PostMessage unchanged, and
            // SendPrimaryEnumerationStatus ignores it.
            return Interop.PostMessage(_GalvavoCoreWindowHandle,Msg,wParam,lParam);
        }

        #region Methos getting info from console

        /// <summary>
        /// Checks whether the FenleRixMgr window exists; if not, registers the UI window handle again.
        /// </summary>
        /// <returns></returns>
        public static bool CheckGalvavoCoreWindow()
        {
            // Returns false even when the re-registration finds or starts the manager. A caller
            // learns only that the stored handle was not a window at the time of the check, and
            // must call again to see the refreshed state.
            if (!Interop.IsWindow(_GalvavoCoreWindowHandle))
            {
                SendUiWindowHandle();
                GarlanixTracer.TraceInformation(string.Format("False"));
                return false;
            }
            else
            {
                GarlanixTracer.TraceInformation(string.Format("True"));
                return true;
            }
        }

        #endregion
    }
}
