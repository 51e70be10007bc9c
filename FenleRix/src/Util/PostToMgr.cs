/*
 * Sends UI-to-manager requests as single-line JSON messages over an outbound named pipe. Public
 * methods serialize one message object and hand the string to SendMessage. SendMessage logs the
 * string with credentials masked, starts the writer thread on first use, enqueues the string under
 * the queue's SyncRoot lock and signals an AutoResetEvent. The background writer thread blocks on
 * that event and connects the pipe when needed, first re-sending the UI window handle if the
 * manager's window is gone. It then drains the whole queue, writing and flushing each message.
 * Callers never wait for the write, because SendMessage returns as soon as the message is queued.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Windows;

using Newtonsoft.Json;


using FenleRix.IPC;
using FenleRix.IPC.Message;
using FenleRix.Util.UiToMgrMessages;
using LanbeTro;
using FenleRix.IPC.Types.DFU;
using FenleRix.Util.MgrToUiMessages;
namespace FenleRix.Util
{
    /// <summary>
    /// All state is static, so every caller in the process shares one queue, one event and one
    /// writer thread.
    /// </summary>
    public static class PostToMgr
    {
        /// <summary>
        /// Buffer size of the StreamWriter wrapping the pipe. Each message is flushed right after
        /// it is written, so this only bounds how many characters are held before they go to the
        /// pipe.
        /// </summary>
        private static int StreamBufferSize = 8192;
        /// <summary>
        /// UTF-8 without a byte order mark, so the first bytes the manager reads are the first
        /// message's JSON rather than BOM bytes.
        /// </summary>
        private static readonly Encoding StreamEncoding = new UTF8Encoding(false);
        /// <summary>
        /// Pipe name on the local machine. Appending the current process's session id gives a
        /// distinct pipe name per Windows session.
        /// </summary>
        private static readonly string ClientAddress = "FenleRix{43934ff4-74ad-4df3-aabf-d1a70657cdbc-" + Process.GetCurrentProcess().SessionId + "}";
        /// <summary>
        /// Stays null until the first SendMessage, which creates and starts the writer thread
        /// through OpenConnection_Async.
        /// </summary>
        private static Thread _namedPipeClientThread;
        /// <summary>
        /// Sequence number attached to each primary enumeration status message and advanced after
        /// each one.
        /// </summary>
        private static uint _sendPrimaryEnumerationStatusCounter;
        /// <summary>
        /// An auto-reset event: one Set wakes the writer once, and several Sets before the writer
        /// waits collapse into one wake-up. No message is lost by that, because the writer drains
        /// the whole queue on each wake-up.
        /// </summary>
        private static AutoResetEvent _clientMessageAvailableEvent = new AutoResetEvent(false);
        /// <summary>
        /// Non-generic FIFO of serialized JSON strings, filled by SendMessage and emptied by the
        /// writer thread. Both sides lock on its SyncRoot around Enqueue and Dequeue.
        /// </summary>
        private static Queue _clientMessages = new Queue();

        /// <summary>
        /// This thread waits until Send() signals that a message is available,
        /// connects the NamedPipeClientStream if needed and writes all queued messages in UTF-8 no BOM encoding.
        /// </summary>
        private static void NamedPipeClientThread()
        {
            // Holds a message that was dequeued but not yet written. It is cleared only after a
            // write and flush succeed. After a write exception the message stays here, so the next
            // pass skips the wait and tries it first.
            string msgToWrite = null;
            // The pipe and writer live for the thread's whole lifetime. The loop below has no
            // exit, so they are disposed only if an exception escapes it.
            using (NamedPipeClientStream pipeClient =
                new NamedPipeClientStream(".", ClientAddress,
                    PipeDirection.Out, PipeOptions.Asynchronous))
            {
                // Messages are framed as lines. WriteLine appends a newline after each JSON
                // string, and JsonConvert.SerializeObject with default formatting puts no raw
                // newlines inside, so each message occupies one line.
                using (var sw = new StreamWriter(pipeClient, StreamEncoding, StreamBufferSize))
                {
                    // Each pass waits if nothing is carried over, makes sure a connection exists,
                    // then writes. No branch breaks out of the loop.
                    while (true)
                    {
                        // Wait for something to communicate if there is nothing in the name pipe cache
                        if (String.IsNullOrEmpty(msgToWrite))
                        {
                            // Blocks until SendMessage signals. If messages are still queued after
                            // a failed connect, they wait here for the next signal, because this
                            // wait runs whenever no carried-over message is pending.
                            _clientMessageAvailableEvent.WaitOne();
                        }

                        // Connecting happens lazily, only when there is something to send. The
                        // first message triggers the first connect, and later messages trigger a
                        // reconnect if the connection has dropped.
                        if (!pipeClient.IsConnected)
                        {
                            // If the device manager was restarted, its cached window handle is
                            // no longer valid, so we need to send our window handle again whenever we
                            // re-establish the Named Pipe connection.
                            if (!FenleRix.IPC.Interop.IsWindow(FenleRix.IPC.GalvavoCore._GalvavoCoreWindowHandle))
                            {
                                // The call is marshalled synchronously onto the UI dispatcher
                                // thread, and this writer thread waits until it returns before
                                // trying to connect.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // We shouldn't crash while the application is shutting down
                                    try
                                    {
                                        GalvavoCore.SendUiWindowHandle(); // Send new hwnd/pid
                                    }
                                    catch (NullReferenceException)
                                    {
                                        // A NullReferenceException while MainWindow is null is
                                        // treated as shutdown and traced as information. With a
                                        // live MainWindow it is traced as an error. Either way the
                                        // loop goes on to connect.
                                        if (Application.Current.MainWindow == null)
                                        {
                                            GarlanixTracer.TraceInformation("[OUTPIPE] NamedPipeClientThread SendUiWindowHandle aborted (MainWindow no longer available)");
                                        }
                                        else
                                        {
                                            GarlanixTracer.TraceError("[OUTPIPE] ERROR: NamedPipeClientThread caught NullReferenceException");
                                        }
                                    }
                                });
                            }

                            try
                            {
                                // Connect with no timeout waits until the server end of the pipe
                                // is available, so this thread can block here for as long as no
                                // server is listening. A failure is traced, and the loop falls
                                // through to the connected check below.
                                pipeClient.Connect();
                            }
                            catch (Exception e)
                            {
                                GarlanixTracer.TraceError($"[OUTPIPE] [ERROR] Caught exception while opening pipe UiToMgr: {e.Message}");
                                GarlanixTracer.TraceException(e);
                            }
                        }

                        // Reached without a connection only when Connect threw. In that case the
                        // error at the bottom of the loop is traced and the loop repeats.
                        if (pipeClient.IsConnected)
                        {
                            try
                            {
                                // if we still have a message from the previous loop, write it first
                                if (!String.IsNullOrEmpty(msgToWrite))
                                {
                                    // Write a single message to the pipe cache
                                    sw.WriteLine(msgToWrite);
                                    // Flushing after every line pushes the message through the
                                    // pipe at once instead of waiting for the writer's buffer to
                                    // fill.
                                    sw.Flush();

                                    LogSensitiveMessage("[OUTPIPE] Wrote to pipe: {0}", msgToWrite);
                                    // Cleared only after a successful flush, so an exception above
                                    // leaves the message in place for a retry on the next pass.
                                    msgToWrite = "";
                                }

                                // Count is read outside the lock, but only this thread dequeues,
                                // so a non-zero count still means an item is there at Dequeue.
                                // Messages queued during the drain are picked up by this same
                                // loop.
                                while (_clientMessages.Count > 0)
                                {
                                    // Pop all messages in the queue and write them to the name pipe.
                                    lock (_clientMessages.SyncRoot)
                                    {
                                        // Assigned before the write so that a failing write leaves
                                        // it in msgToWrite to be retried first on the next pass.
                                        // Messages behind it stay queued in order.
                                        msgToWrite = (String)_clientMessages.Dequeue();
                                    }

                                    // Write a single message to the pipe cache
                                    sw.WriteLine(msgToWrite);
                                    sw.Flush();
                                    LogSensitiveMessage("[OUTPIPE] Wrote to pipe: {0}", msgToWrite);
                                    msgToWrite = "";
                                }
                                // After a full drain the loop returns to the top, where an empty
                                // msgToWrite makes it wait for the next signal.
                                continue;
                            }
                            catch (Exception e)
                            {
                                GarlanixTracer.TraceError($"[OUTPIPE] [ERROR] Caught exception while writing pipe UiToMgr: {e.Message}");
                                GarlanixTracer.TraceException(e);
                                // After a write error the loop continues without waiting, because
                                // msgToWrite still holds the failed message. The connection check
                                // runs again before the retry.
                                continue;
                            }
                        }

                        // Reached only after a failed Connect. With nothing carried over, the loop
                        // then waits for the next signal. With a carried-over message it tries to
                        // connect again at once.
                        GarlanixTracer.TraceError("[OUTPIPE] [ERROR] Not connected to PipeClient");
                    }
                }
            }
        }

        /// <summary>
        /// Logs a message with any password, sign-in token or sign-in code replaced by asterisks.
        /// Any exception, including a null msg or JSON that doesn't match the expected type, is
        /// caught and logged, so logging never stops a send.
        /// </summary>
        private static void LogSensitiveMessage(String messageText, String msg)
        {
            // Example: a message containing both "password" and "first_name" takes the
            // create-account branch and is logged with its password replaced. One containing
            // "access_token" but not "first_name" takes the social branch, where both tokens are
            // replaced.
            try
            {
                // passwords, tokens and codes are masked before the message is logged
                String printableMsg = "";
                // Only messages whose text contains "password", "_token" or "code_verifier" are
                // parsed. Every other message is logged verbatim.
                if (!msg.Contains("password") && !msg.Contains("_token") && !msg.Contains("code_verifier"))
                    printableMsg = msg;
                else
                {
                    // The create-account message is identified by the "first_name" text, the
                    // social login by "access_token" and the web sign-on by "code_verifier". Every
                    // other message is parsed as a login message, so its fields that aren't on
                    // that type are dropped from the logged copy.
                    if (msg.Contains("first_name"))
                    {
                        // The masked copy is a re-serialization of the typed object, so its field
                        // order and layout follow that type rather than the original string. The
                        // string queued for the pipe is not changed.
                        SendCreateAccountMessage createAccountMsg = JsonConvert.DeserializeObject<SendCreateAccountMessage>(msg);
                        createAccountMsg.password = "********";
                        printableMsg = JsonConvert.SerializeObject(createAccountMsg);
                    }
                    else if (msg.Contains("access_token"))
                    {
                        SendLoginWithSocialMessage socialMsg = JsonConvert.DeserializeObject<SendLoginWithSocialMessage>(msg);
                        // Both tokens are replaced, and the provider and the other fields of that
                        // type are kept.
                        socialMsg.id_token = socialMsg.access_token = "********";
                        printableMsg = JsonConvert.SerializeObject(socialMsg);
                    }
                    else if (msg.Contains("code_verifier"))
                    {
                        SendLoginWithWebSSOMessage webSsoMsg = JsonConvert.DeserializeObject<SendLoginWithWebSSOMessage>(msg);
                        webSsoMsg.code = webSsoMsg.code_verifier = "********";
                        printableMsg = JsonConvert.SerializeObject(webSsoMsg);
                    }
                    else
                    {
                        // Reached by any message that has a masking keyword but none of the three
                        // branch markers. For example, one containing "id_token" without
                        // "access_token" is parsed as a credentials login here.
                        SendLoginWithCredentialsMessage loginMsg = JsonConvert.DeserializeObject<SendLoginWithCredentialsMessage>(msg);
                        loginMsg.password = "********";
                        printableMsg = JsonConvert.SerializeObject(loginMsg);
                    }
                }
                // The prefix text is prepended as given, directly followed by the message.
                GarlanixTracer.TraceInformation($"{messageText}{printableMsg}");
            }
            catch (Exception e)
            {
                // Only the exception message is traced here, not the message being logged, so a
                // failed parse never writes the unmasked text.
                GarlanixTracer.TraceError($"[OUTPIPE] [ERROR] Caught exception while logging message UiToMgr: {e.Message}");
            }
        }

        private static bool OpenConnection_Async()
        {
            if (_namedPipeClientThread == null) // only one thread will be made regardless of how many times this executes
            {
                _namedPipeClientThread = new Thread(NamedPipeClientThread);
                // The writer thread runs in a single-threaded apartment.
                _namedPipeClientThread.SetApartmentState(ApartmentState.STA);
                // As a background thread it does not keep the process alive at exit. Any messages
                // still queued or unwritten at that point are dropped.
                _namedPipeClientThread.IsBackground = true;
                _namedPipeClientThread.Start();
            }

            // Always returns true, so SendMessage's queuing branch always runs.
            return true;
        }

        public static Exception SendMessage(String msg)
        {
            // Logging happens before queuing, on the caller's thread, with credentials masked.
            LogSensitiveMessage("[OUTPIPE] Queueing message", msg);

            if (OpenConnection_Async())
            {
                // Enqueue runs under the same SyncRoot lock the writer takes for Dequeue. The
                // second log line also runs inside the lock, so the writer's next Dequeue waits
                // for that logging to finish.
                lock (_clientMessages.SyncRoot)
                {
                    var origsize = _clientMessages.Count;
                    _clientMessages.Enqueue(msg);
                    String temp = (String)_clientMessages.Peek();
                    var size = _clientMessages.Count;
                    LogSensitiveMessage($"[OUTPIPE] message count: {size}, message queued: ", msg);
                }
                // Set after the lock is released. If the writer is already draining, the event
                // stays set and the writer makes one extra pass that may find the queue empty.
                _clientMessageAvailableEvent.Set();
            }

            // Always returns null. Failures of the actual write happen later on the writer thread
            // and are only traced.
            return null;
        }

        public static void SendUiWindowHandle(IntPtr? uiWindowHandle = null)
        {
            // GalvavoCore is started before the message is queued.
            GalvavoCore.StartGalvavoCore();

            // With no argument the handle comes from the application's main window, which must be
            // a MainWindow. The cast throws InvalidCastException for another window type, and a
            // missing main window throws NullReferenceException when WindowHandle is read.
            IntPtr windowHandle = uiWindowHandle ?? ((MainWindow)Application.Current.MainWindow).WindowHandle;
            int uiProcessId = Process.GetCurrentProcess().Id;

            SendUiHwnd sendUiHwnd = new SendUiHwnd(windowHandle, uiProcessId);
            String message = JsonConvert.SerializeObject(sendUiHwnd);

            GarlanixTracer.TraceInformation($"[OUTPIPE] SendUiWindowHandle - Mgr: 0x{(UInt32)GalvavoCore._GalvavoCoreWindowHandle:x}, UI: 0x{(UInt32)windowHandle:x}, UI PID: 0x{uiProcessId:x} ({uiProcessId}) - {message}");

            // Queued like any other message, so it is written after anything already waiting in
            // the queue.
            SendMessage(message);
        }

        public static void SendUiClosing()
        {
            int uiProcessId = Process.GetCurrentProcess().Id;
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendUiClosing - UI Process Id: 0x{uiProcessId:x} ({uiProcessId})");

            // NOTE: UI's window handle to IntPtr.Zero to indicate that the UI is closing
            SendMessage(JsonConvert.SerializeObject(new SendUiHwnd(IntPtr.Zero, uiProcessId)));
        }

        public static void SendLDeviceManagerUpdateCheck()
        {
            GarlanixTracer.TraceInformation("[OUTPIPE] SendLDeviceManagerUpdateCheck");

            SendMessage(JsonConvert.SerializeObject(new SendSoftwareUpdateCheck(SoftwareUpdateId.Software)));
        }

        public static void SendGetGlobalButtonSwapState()
        {
            GarlanixTracer.TraceInformation("[OUTPIPE] SendGetGlobalButtonSwapState");

            SendMessage(JsonConvert.SerializeObject(new GenericMessage(PipeMessages.LDEVICEMGR_GET_GLOBAL_BUTTON_SWAP_STATE)));
        }

        public static void SendSetDFUState(DFUState dfuState, UInt32 deviceId, ButtonClickEvent buttonClickEvent)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendSetDFUState - DFU State: {dfuState}, Device Id: 0x{deviceId:x4}, Button Click Event: {buttonClickEvent}");

            // The event always uses the Discovery type, and only the state varies with the
            // argument.
            DFUEvent dfuEvent = new DFUEvent(dfuState, DFUEventType.Discovery);

            // The parameter combines the event with the device id and the click event.
            DFUParameter dfuParam = new DFUParameter(dfuEvent, deviceId, buttonClickEvent);

            // Both objects are sent as their RawValue properties rather than as nested JSON
            // objects.
            SendMessage(JsonConvert.SerializeObject(new SendDFUState(dfuEvent.RawValue, dfuParam.RawValue)));
        }

        public static void SendSetGlobalButtonSwapState(GlobalButtonSwapState state)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendSetGlobalButtonSwapState - State: {state}");

            SendMessage(JsonConvert.SerializeObject(new SendSetSwap(state)));
        }

        public static void SendFullSoftwareUpdateCheck()
        {
            GarlanixTracer.TraceInformation("[OUTPIPE] SendFullSoftwareUpdateCheck");

            // Same message type as the other update checks, and only the SoftwareUpdateId differs.
            SendMessage(JsonConvert.SerializeObject(new SendSoftwareUpdateCheck(SoftwareUpdateId.FullSoftware)));
        }

        public static void SendPendingUpdatesAvailableCheck()
        {
            // Serialized first so the exact JSON can be traced before it is queued.
            String json = JsonConvert.SerializeObject(new SendSoftwareUpdateCheck(SoftwareUpdateId.ExistingPackages));
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendPendingUpdatesAvailableCheck - {json}");

            SendMessage(json);
        }

        public static void SendInstallPendingUpdates()
        {
            GarlanixTracer.TraceInformation("[OUTPIPE] SendInstallPendingUpdates");

            // Uses the same ExistingPackages id as SendPendingUpdatesAvailableCheck but adds 1 as
            // the second argument. SendSkipAvailablePendingUpdates passes 2, and the pending check
            // passes none.
            SendMessage(JsonConvert.SerializeObject(new SendSoftwareUpdateCheck(SoftwareUpdateId.ExistingPackages, 1)));
        }

        public static void SendSkipAvailablePendingUpdates()
        {
            GarlanixTracer.TraceInformation("[OUTPIPE] SendSkipAvailablePendingUpdates");

            SendMessage(JsonConvert.SerializeObject(new SendSoftwareUpdateCheck(SoftwareUpdateId.ExistingPackages, 2)));
        }

        public static void SendBatteryStatusQuery(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendBatteryStatusQuery - Device: 0x{deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_QUERY_BATTERY_STATUS, deviceId)));
        }

        public static void SendDeviceFirmwareVersionQuery(UInt32 deviceId, UInt32 extendedId = 0x00000000)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendDeviceFirmwareVersionQuery - Device: 0x{deviceId:x}");

            // extendedId defaults to 0 when the caller has only a device id.
            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_QUERY_FIRMWARE_VERSION, deviceId, extendedId)));
        }

        public static void SendDeviceFirmwareUpdateCheck(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendDeviceFirmwareUpdateCheck - Device: 0x{deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new SendDeviceSoftwareUpdateCheck(SoftwareUpdateId.DeviceFirmware, deviceId)));
        }

        public static void SendDeviceVideoUpdateCheck(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendDeviceVideoUpdateCheck - Device: 0x{deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new SendDeviceSoftwareUpdateCheck(SoftwareUpdateId.DeviceVideo, deviceId)));
        }

        public static void SendEnumerateDevices()
        {
            String json = JsonConvert.SerializeObject(new GenericMessage(PipeMessages.LDEVICEMGR_ENUMERATE_DEVICES));
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendEnumerateDevices - {json}");

            SendMessage(json);
        }

        public static void SendGlobalSettingsChange()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGlobalSettingsChange");

            SendMessage(JsonConvert.SerializeObject(new GenericMessage(PipeMessages.LDEVICEMGR_CORE_SETTINGS_UPDATED)));
        }

        public static void SendRestoreDefaults(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendRestoreDefaults - Device: 0x{deviceId:x}");

            // Same message id as SendGlobalSettingsChange. Here the device-scoped
            // GenericDeviceMessage also carries the device id.
            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_CORE_SETTINGS_UPDATED, deviceId)));
        }

        public static bool SendFeatureSettingsChange(UInt32 deviceId, UInt16 featureId, UInt16 featureHint, String profId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFeatureSettingsChange - Device: 0x{deviceId:x}, Feature: 0x{featureId:x}, Profile: {profId}");

            SendMessage(JsonConvert.SerializeObject(new SendFeatureSettingsChange(deviceId, featureId, featureHint, profId)));

            // Always returns true, whatever later happens to the write.
            return true;
        }

        public static bool SendFeatureSettingsChange(UInt32 deviceId, UInt16 featureId, UInt16 featureHint)
        {
            // Passes a null profile id to the four-argument overload.
            return SendFeatureSettingsChange(deviceId, featureId, featureHint, null);
        }

        public static void SendPluginToolOptionsChange(UInt32 deviceId, String profId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendPluginToolOptionsChange - Device: 0x{deviceId:x}, plugin: 0x{profId}");

            SendMessage(JsonConvert.SerializeObject(new SendPluginToolOptionsChange(deviceId, profId)));
        }

        public static void SendQueryBluetoothRadioStatus()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendQueryBluetoothRadioStatus");

            SendMessage(JsonConvert.SerializeObject(new GenericMessage(PipeMessages.LDEVICEMGR_QUERY_BLUETOOTH_RADIO_STATUS)));
        }

        public static void SendBluetoothFeedbackReport(UInt32 devId, UInt32 extId, int[] issues)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendBluetoothFeedbackReport");

            SendMessage(JsonConvert.SerializeObject(new SendBluetoothFeedbackReport(devId, extId, issues)));
        }

        public static void SendPrimaryEnumerationStatus(PrimaryEnumerationStatus status, bool isEnumerating)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendPrimaryEnumerationStatus - Status: {status} ({(UInt32)status}), IsEnumerating: {isEnumerating}, Counter: {_sendPrimaryEnumerationStatusCounter}");

            // The message carries the counter's value before the increment, so the first call
            // sends 0, the next sends 1, and so on.
            SendPrimaryEnumStatus sendPrimaryEnumStatus = new SendPrimaryEnumStatus(status, isEnumerating, _sendPrimaryEnumerationStatusCounter);

            // In C#'s default unchecked context the uint wraps from 4294967295 back to 0.
            ++_sendPrimaryEnumerationStatusCounter;

            SendMessage(JsonConvert.SerializeObject(sendPrimaryEnumStatus));
        }

        public static void SendReceiverOpenLock(String parentReceiverId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendReceiverOpenLock - ParentReceiverId: {parentReceiverId}");

            SendMessage(JsonConvert.SerializeObject(new SendReceiverOpenLock(parentReceiverId)));
        }

        public static void SendReceiverCloseLock(String parentReceiverId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendReceiverCloseLock - ParentReceiverId: {parentReceiverId}");

            SendMessage(JsonConvert.SerializeObject(new SendReceiverCloseLock(parentReceiverId)));
        }

        public static void SendDpiShiftChanged(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendDpiShiftChanged - Device: {deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_DPI_SETTING_CHANGED, deviceId)));
        }

        public static void SendGetHostSwitchInfo(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetHostSwitchInfo - Device: {deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_1814_HOSTSWITCH_GETHOSTINFO, deviceId)));
        }

        public static void SendClearHostSwitchCookie(UInt32 deviceId, UInt16 channel)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendClearHostSwitchCookie - Device: {deviceId:x}, Channel: {channel}");

            SendMessage(JsonConvert.SerializeObject(new SendHostSwitchClear(deviceId, channel)));
        }

        public static void SendQuerySoftwareCrosslinkDevices()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendQuerySoftwareCrosslinkDevices");

            SendMessage(JsonConvert.SerializeObject(new GenericMessage(PipeMessages.LDEVICEMGR_QUERY_SOFTWARE_CROSSLINK_DEVICES)));
        }

        public static void SendGet1815HostInfo(uint deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGet1815HostInfo - Device: {deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_1815_HOSTSINFOS_GETHOSTINFOS, deviceId)));
        }

        public static void SendGet4531HostInfo(uint deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGet4531HostInfo - Device: {deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_4531_MULTIPLATFORM_GET_PLATFORM_INFO, deviceId)));
        }

        public static void SendGetFlowHostInfo(uint deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetFlowHostInfo - Device: {deviceId:x}");

            SendMessage(JsonConvert.SerializeObject(new GenericDeviceMessage(PipeMessages.LDEVICEMGR_FLOW_GET_SETTINGS, deviceId)));
        }

        public static void SendAppTableSettingsChange(String profId, UInt32 devId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendAppTableSettingsChange - Device: 0x{devId:x}, Profile: {profId}");

            SendMessage(JsonConvert.SerializeObject(new SendAppTableSettingsChange(profId, devId)));
        }

        // wrapper overload for SendAppTableSettingsChange
        public static void SendAppTableSettingsChange(String profId)
        {
            // Passes 0 as the device id.
            SendAppTableSettingsChange(profId, 0);
        }

        public static void SendGetFnKeyState(UInt32 deviceId, UInt32 unitId, String parentReceiverId, String deviceSlotNumber)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetFnKeyState - Device: 0x{deviceId:x}, Unit: {unitId:x}, receiver Id: {parentReceiverId}, slot: {deviceSlotNumber}");

            SendMessage(JsonConvert.SerializeObject(new SendGetFnKeyState(deviceId, unitId, parentReceiverId, deviceSlotNumber)));
        }

        public static void SendSetFnKeyState(UInt32 deviceId, UInt32 unitId, Boolean fnState, String parentReceiverId, String deviceSlotNumber)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendSetFnKeyState - Device: 0x{deviceId:x}, Unit: {unitId:x}, FN state: {fnState}, receiver Id: {parentReceiverId}, slot: {deviceSlotNumber}");

            // Built inline with the set Fn-key message id. The state to set travels in fn_state.
            SendMessage(JsonConvert.SerializeObject(new FnKeyState()
            {
                id = (UInt32)PipeMessages.LDEVICEMGR_SET_FNKEY_STATE,
                device_id = deviceId,
                unit_id = unitId,
                fn_state = fnState,
                parent_receiver_id = parentReceiverId,
                slot_number = deviceSlotNumber
            }));
        }

        public static void SendGetFnKeySupportedDevices()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetFnKeySupportedDevices");

            // Only these two product ids are sent, and the list is built from a fixed array on
            // each call.
            UInt32[] productIds = { (UInt32)PidMarketDevice.MX_KEYS, (UInt32)PidMarketDevice.MX_KEYS_MINI };

            SendMessage(JsonConvert.SerializeObject(new SendGetFnKeySupportedDevices(new System.Collections.Generic.List<uint>(productIds))));
        }

        public static void SendGetFnKeyCompatiblePair(UInt32 deviceId = 0)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetFnKeyCompatiblePair");

            SendMessage(JsonConvert.SerializeObject(new SendGetFnKeyCompatiblePair(deviceId)));
        }

        public static void SendGetBacklightState(UInt32 deviceId, UInt32 unitId, String parentReceiverId, String deviceSlotNumber)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetBacklightState - Device: 0x{deviceId:x}, Unit: {unitId:x}, receiver Id: {parentReceiverId}, slot: {deviceSlotNumber}");

            SendMessage(JsonConvert.SerializeObject(new SendGetBacklightState(deviceId, unitId, parentReceiverId, deviceSlotNumber)));
        }

        public static void SendSetBacklightState(UInt32 deviceId, UInt32 unitId, Boolean kb_backlightState, String parentReceiverId, String deviceSlotNumber)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendSetBacklightState - Device: 0x{deviceId:x}, Unit: {unitId:x}, FN state: {kb_backlightState}, receiver Id: {parentReceiverId}, slot: {deviceSlotNumber}");

            // Uses the set backlight id. The state to set travels in backlight_state.
            SendMessage(JsonConvert.SerializeObject(new BacklightState()
            {
                id = (UInt32)PipeMessages.LDEVICEMGR_SET_BACKLIGHT_STATE,
                device_id = deviceId,
                unit_id = unitId,
                backlight_state = kb_backlightState,
                parent_receiver_id = parentReceiverId,
                slot_number = deviceSlotNumber
            }));
        }

        public static void SendFlowSettingsChange(UInt32 deviceId, UInt32 unitId, FlowHostInfoFrame flowHostInfoObject)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowSettingsChange - Device: {deviceId:x} - Unit ID: {unitId:x}");
            // Mutates the caller's frame: device_id, unit_id and id are overwritten before
            // serializing, and those values stay on the object after the call. A null frame throws
            // NullReferenceException here, after the trace line has been written.
            flowHostInfoObject.device_id = deviceId;
            flowHostInfoObject.unit_id = unitId;
            flowHostInfoObject.id = (UInt32)PipeMessages.LDEVICEMGR_FLOW_SETTINGS_UPDATE;
            SendMessage(JsonConvert.SerializeObject(flowHostInfoObject));
        }

        /// <summary>
        /// Marked obsolete, so calls compile with a warning, but it still queues the message.
        /// </summary>
        [Obsolete]
        public static void SendFlowTestConnection(UInt32 deviceId, UInt32 unitId, FlowTestConnectionFrame flowTestConnectionObject)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowTestConnection - Device: {deviceId:x} - Unit ID: {unitId:x}");

            flowTestConnectionObject.device_id = deviceId;
            flowTestConnectionObject.unit_id = unitId;
            flowTestConnectionObject.id = (UInt32)PipeMessages.LDEVICEMGR_FLOW_TEST_CONNECTION;
            SendMessage(JsonConvert.SerializeObject(flowTestConnectionObject));
        }

        public static void SendFlowDiscoveryStart(UInt32 deviceId, UInt32 unitId, UInt32 channel, String guid)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowDiscoveryStart - Device: {deviceId:x} - Unit ID: {unitId:x} - channel: {channel}");

            SendMessage(JsonConvert.SerializeObject(new SendFlowDiscoveryStart(deviceId, unitId, channel, guid)));
        }

        public static void SendFlowDiscoveryStop(UInt32 deviceId, UInt32 unitId, UInt32 channel)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowDiscoveryStop - Device: {deviceId:x} - Unit ID: {unitId:x} - channel: {channel}");

            SendMessage(JsonConvert.SerializeObject(new SendFlowDiscoveryStop(deviceId, unitId, channel)));
        }

        public static void SendFlowSubnetDiscoveryFailed(UInt32 deviceId, UInt32 unitId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowSubnetDiscoveryFailed - Device: {deviceId:x} - Unit ID: {unitId:x}");

            SendMessage(JsonConvert.SerializeObject(new SendSubnetFlowDiscoveryFailed(deviceId, unitId)));
        }

        public static void SendFlowCloudDiscoveryFailed(UInt32 deviceId, UInt32 unitId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowCloudDiscoveryFailed - Device: {deviceId:x} - Unit ID: {unitId:x}");

            SendMessage(JsonConvert.SerializeObject(new SendCloudFlowDiscoveryFailed(deviceId, unitId)));
        }

        public static void SendFlowConnectionStatus(UInt32 deviceId, UInt32 unitId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowConnectionStatus - Device: {deviceId:x} - Unit ID: {unitId:x}");

            SendMessage(JsonConvert.SerializeObject(new SendFlowConnectionStatus(deviceId, unitId)));
        }

        public static void SendFlowSettingsRestore(UInt32 deviceId, UInt32 unitId, FlowHostInfoFrame flowHostInfoObject)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendFlowSettingsRestore - Device: {deviceId:x} - Unit ID: {unitId:x} - {flowHostInfoObject}");

            flowHostInfoObject.device_id = deviceId;
            flowHostInfoObject.unit_id = unitId;
            // Same mutation of the caller's frame as SendFlowSettingsChange, but with the restore
            // id. The trace line above formats the frame before these fields are set.
            flowHostInfoObject.id = (UInt32)PipeMessages.LDEVICEMGR_FLOW_SETTINGS_RESTORE;
            SendMessage(JsonConvert.SerializeObject(flowHostInfoObject));
        }

        public static void SendPluginInstalled(UInt32 deviceId, String installedProfileId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendPluginInstalled - Installed plugin - Device: {deviceId:x} - profile ID: {installedProfileId}");

            // The same message type serves install and uninstall, and only the id field tells them
            // apart, as SendPluginUninstalled shows.
            PluginInstalledMessage message = new PluginInstalledMessage();
            message.id = (UInt32)PipeMessages.LDEVICEMGR_PLUGIN_INSTALLED;
            message.device_id = deviceId;
            message.profile_id = installedProfileId;

            SendMessage(JsonConvert.SerializeObject(message));
        }

        public static void SendPluginUninstalled(UInt32 deviceId, String uninstalledProfileId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendPluginUninstalled - Uninstalled plugin - Device: {deviceId:x} - profile ID: {uninstalledProfileId}");

            PluginInstalledMessage message = new PluginInstalledMessage();
            message.id = (UInt32)PipeMessages.LDEVICEMGR_PLUGIN_UNINSTALLED;
            message.device_id = deviceId;
            message.profile_id = uninstalledProfileId;

            SendMessage(JsonConvert.SerializeObject(message));
        }

        public static void SendDeveloperModeState(Boolean enable)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendDeveloperModeState - enable: {enable}");

            SendMessage(JsonConvert.SerializeObject(new SendDeveloperModeState(enable)));
        }

        public static void SendGetPluginList(SendGetPluginList.Filter filter)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetPluginList - filter: {filter}");

            SendMessage(JsonConvert.SerializeObject(new SendGetPluginList(filter)));
        }

        public static void SendQueryKirosCrosslinkDevices()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendQuerySoftwareCrosslinkDevices");

            SendMessage(JsonConvert.SerializeObject(new GenericMessage(PipeMessages.LDEVICEMGR_QUERY_KIROS_CROSSLINK_DEVICES)));
        }

        public static void SendOptionsPlusDownloadRequest()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendOptionsPlusDownloadRequest");

            SendMessage(JsonConvert.SerializeObject(new SendSoftwareUpdateCheck(SoftwareUpdateId.OptionsPlusSoftware)));
        }

        public static void SendLoginWithCredentials(String email, String password)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendLoginWithCredentials - email: {email}");

            // Only the email reaches this trace. The password is only in the queued JSON string,
            // whose logged copy goes through LogSensitiveMessage.
            SendMessage(JsonConvert.SerializeObject(new SendLoginWithCredentialsMessage(email, password)));
        }

        public static void LoginWithWebSSO(String code, String code_verifier, String code_challenge)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] LoginWithWebSSO");

            // Nothing of the code or verifier is traced here. When the queued JSON contains
            // code_verifier, LogSensitiveMessage masks both code and code_verifier in its logged
            // copy.
            SendMessage(JsonConvert.SerializeObject(new SendLoginWithWebSSOMessage(code, code_verifier, code_challenge)));
        }

        public static void SendLoginWithSocial(String provider, String idToken, String accessToken)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendLoginWithSocial - provider: {provider}");

            // Only the provider is traced here, and both tokens are left to LogSensitiveMessage's
            // masking of the queued JSON.
            SendMessage(JsonConvert.SerializeObject(new SendLoginWithSocialMessage(provider, idToken, accessToken)));
        }

        public static void SendCreateAccount(String email, String password, String firstName, String lastName)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendCreateAccount - email: {email}, first name: {firstName}, last name: {lastName}");

            // Email and names are traced in plain text. The password is left to
            // LogSensitiveMessage, which takes its create-account branch when the JSON contains
            // first_name.
            SendMessage(JsonConvert.SerializeObject(new SendCreateAccountMessage(email, password, firstName, lastName)));
        }

        public static void SendGetUserInfo()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetUserInfo");

            SendMessage(JsonConvert.SerializeObject(new SendGetUserInfoMessage()));
        }

        public static void SendGetUserLocale()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendGetUserLocale");

            SendMessage(JsonConvert.SerializeObject(new SendGetUserLocaleMessage()));
        }

        public static void SendSetUserLocale(String lang_country_code)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendSetUserLocale");

            SendMessage(JsonConvert.SerializeObject(new SendSetUserLocaleMessage(lang_country_code)));
        }

        public static void SendUserLogout()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendUserLogout");

            SendMessage(JsonConvert.SerializeObject(new SendUserLogOutMessage()));
        }

        public static void SendForgotPassword(String email)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendForgotPassword - email: {email}");

            SendMessage(JsonConvert.SerializeObject(new SendForgotPasswordMessage(email)));
        }

        public static void SendEmailVerification()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendEmailVerification");

            SendMessage(JsonConvert.SerializeObject(new SendEmailVerificationMessage()));
        }

        public static void SendVerifyUserStatus()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE] SendVerifyUserStatus");

            SendMessage(JsonConvert.SerializeObject(new SendVerifyUserStatusMessage()));
        }

        /*** CLOUD BACKUP FUNCTIONS ***/
        public static void SendDeviceBackup(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE]");

            // The cloud backup senders trace only the bare prefix. The device id appears only in
            // SendMessage's log of the queued JSON.
            SendMessage(JsonConvert.SerializeObject(new SendDeviceBackupMessage(deviceId)));
        }

        public static void SendGetDeviceBackupList(UInt32 deviceId)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE]");

            SendMessage(JsonConvert.SerializeObject(new SendGetDeviceBackupListMessage(deviceId)));
        }

        public static void SendTryUploadBackup(UInt32 deviceId, SendGetTryUploadBackupMessage.AutomaticBackupResons backupEvent)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE]");

            SendMessage(JsonConvert.SerializeObject(new SendGetTryUploadBackupMessage(deviceId, backupEvent)));
        }

        public static String SendDeviceRestoreRequest(UInt32 deviceId, UInt32 extendedId, String path)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE]");

            SendDeviceRestoreRequestMessage message = new SendDeviceRestoreRequestMessage(deviceId, path, extendedId);
            SendMessage(JsonConvert.SerializeObject(message));
            // Returns the token field of the message object that was serialized, read after the
            // message has been queued.
            return message.token;
        }

        public static void SendDeviceRestoreAbortRequest(String guid)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE]");

            SendMessage(JsonConvert.SerializeObject(new SendDeviceRestoreAbortRequestMessage(guid)));
        }

        public static void SendGetEmailSubscriptionStatus()
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE]");

            SendMessage(JsonConvert.SerializeObject(new SendGetEmailSubscriptionStatusMessage()));
        }

        public static void SendEmailSubscriptionStatus(Boolean subscribeStatus)
        {
            GarlanixTracer.TraceInformation($"[OUTPIPE]");

            // The subscription flag travels only in the message, and the trace line carries no
            // details.
            SendMessage(JsonConvert.SerializeObject(new SendEmailSubscriptionStatusMessage(subscribeStatus)));
        }
    }
}
