/*
 * Receives JSON messages from a manager process over a named pipe and turns each one into a routed
 * event on the application's main window, or into a reply or a log line. A background listener
 * thread reads each pipe message in chunks of up to 8192 bytes, decodes it as UTF-8, puts the text
 * in a shared queue and signals an auto-reset event. A second background thread wakes on that
 * event, drains the queue and passes each message to ProcessMessage on the UI thread through the
 * application dispatcher. ProcessMessage reads the numeric id from a base message, parses the full
 * payload into the matching type and picks a case by that id. CreatePipeServer must run before
 * StopPipeServer, which aborts both threads and waits for them to end.
 */
namespace FenleRix.Util
{
    using LanbeTro;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.IO.Pipes;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Linq;

    using FenleRix.IPC.Message;
    using FenleRix.IPC.Types;
    using FenleRix.Models;

    /// <summary>
    /// Every member is static, so the process has one pipe stream, one queue, one event and one
    /// pair of worker threads, shared by every caller.
    /// </summary>
    public class NamedPipeMgrToUiService
    {
        #region Members
        /// <summary>
        /// Byte count for each pipe read, also used as the size of the char buffer. A message
        /// longer than this is built up over several reads: a 20000-byte message arrives as reads
        /// of 8192, 8192 and 3616 bytes, and only the last read reports the message as complete.
        /// </summary>
        private static readonly int _bufferSize = 8192;
        /// <summary>
        /// The single server stream. The listener thread creates it once and reuses it for every
        /// client connection in turn, disconnecting between clients.
        /// </summary>
        private static NamedPipeServerStream _pipeServer = null;
        /// <summary>
        /// Set by CreatePipeServer and later aborted and joined by StopPipeServer.
        /// </summary>
        private static Thread _pipeServerThread = null;
        /// <summary>
        /// Set by CreatePipeServer; the thread it holds is the only consumer of the message queue.
        /// </summary>
        private static Thread _messageDispatcherThread = null;
        /// <summary>
        /// The listener sets this after each enqueue. Being auto-reset, it lets one wait through
        /// and then clears, so several sets before the dispatcher waits again count as one wake.
        /// That is why the dispatcher drains the whole queue on each wake rather than taking one
        /// message.
        /// </summary>
        private static AutoResetEvent _serverMessageAvailableEvent = new AutoResetEvent(false);
        /// <summary>
        /// Non-generic queue of decoded message strings shared by the two threads. Each Enqueue and
        /// Dequeue runs under a lock on its SyncRoot.
        /// </summary>
        private static Queue _serverMessages = new Queue();
        #endregion

        #region Methods

        /// <summary>
        /// Starts the dispatcher thread and then the listener thread and returns at once, before
        /// the pipe has been created. The pipe name reaches the listener only as its thread start
        /// argument. Nothing here blocks or waits for a client.
        /// </summary>
        public static void CreatePipeServer(string pipeName)
        {
            GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Creating Server Message Dispatcher"));
            // create a thread to dispatch the server messages
            _messageDispatcherThread = new Thread(MessageDispatcher);
            // Apartment state can only be set before a thread starts, so it is set here; both
            // worker threads run as STA.
            _messageDispatcherThread.SetApartmentState(ApartmentState.STA);
            // Background threads do not keep the process alive once the foreground UI thread ends.
            _messageDispatcherThread.IsBackground = true;
            // The queue and the event buffer anything the listener enqueues before the dispatcher
            // first waits, because a set event stays set until a wait consumes it. Start order
            // therefore loses no message.
            _messageDispatcherThread.Start();
            GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Creating PipeServer, pipeName={0}", pipeName));
            // create a thread to listen for pipe connections and queue to server message queue
            _pipeServerThread = new Thread(PipeServer);
            // Set before Start for the same reason as the dispatcher thread.
            _pipeServerThread.SetApartmentState(ApartmentState.STA);
            _pipeServerThread.IsBackground = true;
            // The object argument is cast back to string inside PipeServer.
            _pipeServerThread.Start(pipeName);
        }

        /// <summary>
        /// Stops the two worker threads by aborting each and then joining each, so it returns only
        /// after both have run their catch blocks. pipeName is used only in the log line. Both
        /// thread fields must already have been set by CreatePipeServer.
        /// </summary>
        public static void StopPipeServer(string pipeName)
        {
            GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Stopping PipeServer, pipeName={0}", pipeName));
            // The listener is aborted first. Messages still in the queue when the dispatcher is
            // aborted are never processed.
            _pipeServerThread.Abort();
            _messageDispatcherThread.Abort();
            // Both joins come after both aborts, so the two threads wind down side by side rather
            // than one after the other.
            _pipeServerThread.Join();
            _messageDispatcherThread.Join();
            GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] PipeServer stopped"));
        }

        /// <summary>
        /// Dispatcher thread body. It loops until its thread is aborted or an exception escapes the
        /// loop. After that no more messages are handled, though the listener may keep adding to
        /// the queue.
        /// </summary>
        private static void MessageDispatcher()
        {
            try
            {
                while (true)
                {
                    // Blocks until the listener signals; the wait itself resets the event.
                    _serverMessageAvailableEvent.WaitOne();
                    // One wake may stand for several messages, so everything queued is drained
                    // before waiting again.
                    while (_serverMessages.Count > 0)
                    {
                        string msg;
                        // The lock covers only the Dequeue. The UI call below runs outside it, so
                        // the listener can keep enqueueing while a message is being handled.
                        lock (_serverMessages.SyncRoot)
                        {
                            msg = (string)_serverMessages.Dequeue();
                        }
                        // The dispatcher call below is synchronous: this thread waits until the UI
                        // thread has finished the message. Messages are therefore handled one at a
                        // time, in the order they were queued.
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Processing message, length={0}", msg.Length));
                        // Using Dispatcher.Invoke here because that processing of some messages 
                        // includes calls to PresentationFramework methods that throw an InvalidOperationException 
                        // if invoked by a thread unable to access some UI properties.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // Errors from parsing or from event handlers land in the catch
                                // blocks below, so one bad message does not end the dispatcher
                                // loop.
                                ProcessMessage(msg);
                            }
                            catch (NullReferenceException)
                            {
                                // If application was signaled to quit after receiving message, main window may exit while processing messages,
                                // causing MainWindow to become null reference. This could lead to NullReferenceExceptions thrown while stepping
                                // through message processing. Calling dispatcher.Invoke from new threads cannot be completed in sync since the 
                                // app is in shutdown mode and cannot retrieve the main window to invoke new execution. 
                                // This error occurs when UI is aborting with unprocessed message events.
                                if (Application.Current.MainWindow == null)
                                {
                                    // The message was dropped during shutdown, so it is logged at
                                    // information level rather than as a warning.
                                    GarlanixTracer.TraceInformation("[PIPEIPC] PipeServer ProcessMessage aborted processing of current message (MainWindow no longer available)");
                                }
                                else
                                {
                                    // If the main window still exists, the null reference came
                                    // from handling the message itself, and it is reported as a
                                    // warning.
                                    GarlanixTracer.TraceWarning("[PIPEIPC] [WARN]: PipeServer ProcessMessage caught NullReferenceException");
                                }
                            }
                            catch (Exception e)
                            {
                                // Only the exception text and the message length are logged, never
                                // the message body. The loop then goes on with the next message.
                                GarlanixTracer.TraceWarning(string.Format("[PIPEIPC] [WARN] Caught exception in PipeServer ProcessMessage: {0}, Message length: {1}", e.Message, msg.Length));
                            }
                        }));
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // This is the expected path when StopPipeServer aborts the thread.
                GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] PipeServer MessageDispatcher aborted"));
            }
            catch (Exception e)
            {
                // Any other exception that escapes the loop ends the dispatcher for good, since
                // nothing restarts it.
                GarlanixTracer.TraceWarning(string.Format("[PIPEIPC] [WARN] Caught exception in PipeServer MessageDispatcher: {0}", e.Message));
            }
        }

        /// <summary>
        /// Listener thread body. It creates one inbound pipe and serves clients one after another.
        /// A client may send many messages, and each pipe message becomes one string in the queue.
        /// When the client closes its end, the loop disconnects and waits for the next client on
        /// the same stream.
        /// </summary>
        private static void PipeServer(object pipeName)
        {
            // One decoder lives for the whole thread. It holds the bytes of a UTF-8 character that
            // is split across two reads until the rest of that character arrives.
            Decoder _decoder = Encoding.UTF8.GetDecoder();
            // Read buffer, reused for every read of every message.
            byte[] _buffer = new byte[_bufferSize];
            char[] _chars = new char[_bufferSize];
            int len;
            // Reused for every message and cleared at the start of each one.
            StringBuilder msg = new StringBuilder();
            try
            {
                // A maximum of 1 server instance means only one client can be connected at a time.
                // Message mode keeps each client write as a separate message, whose end is
                // reported by IsMessageComplete. The stream is opened for reading only.
                _pipeServer = new NamedPipeServerStream((string)pipeName, PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                while (true)
                {
                    GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] PipeServer thread waiting for connection, pipeName={0}", pipeName));
                    // Blocks until a client connects.
                    _pipeServer.WaitForConnection();
                    do
                    {
                        // Clears text left over from the previous message so it is not sent a
                        // second time.
                        msg.Length = 0;
                        do
                        {
                            // In message mode a read returns bytes from a single message only. A
                            // return of 0 means the client has closed its end of the pipe.
                            len = _pipeServer.Read(_buffer, 0, _bufferSize);
                            if (len > 0)
                            {
                                // GetCharCount does not change the decoder's state. It gives the
                                // number of chars the next GetChars call will write for this
                                // chunk, including any character completed by bytes held back from
                                // the previous read.
                                int decodedLen = _decoder.GetCharCount(_buffer, 0, len);
                                // GetChars advances the decoder and keeps any incomplete trailing
                                // bytes for the next read.
                                _decoder.GetChars(_buffer, 0, len, _chars, 0);
                                // Appends only the decoded count, because the rest of the char
                                // buffer may still hold text from an earlier read.
                                msg.Append(_chars, 0, decodedLen);
                            }
                        }
                        while (len > 0 && !_pipeServer.IsMessageComplete);
                        // Drops any partial character left at the end of a message, so it cannot
                        // join the first bytes of the next message or the next client.
                        _decoder.Reset();
                        // len > 0 means the inner loop stopped on a complete message. len == 0
                        // means the client closed the pipe, and any partial text in the builder is
                        // discarded without being queued.
                        if (len > 0)
                        {
                            lock (_serverMessages.SyncRoot)
                            {
                                // ToString makes a new string, so clearing the builder for the
                                // next message does not change the queued text.
                                _serverMessages.Enqueue(msg.ToString());
                            }
                            // The signal comes after the enqueue and after the lock is released,
                            // so the dispatcher finds the message once it wakes.
                            _serverMessageAvailableEvent.Set();
                        }
                    }
                    while (len != 0);
                    // Disconnect runs after the client has closed its end. It frees the single
                    // instance so WaitForConnection can accept the next client on this same
                    // stream.
                    _pipeServer.Disconnect();
                }
            }
            catch (ThreadAbortException ex)
            {
                // This is the expected path when StopPipeServer aborts the thread.
                GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] MgrToUi pipe server aborted: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown while creating the stream, ends the
                // listener without a restart, so no more messages reach the queue.
                GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] [ERROR] Caught exception in MgrToUi pipe server: {0}", ex.Message));
            }
        }
        #endregion


        #region MgrToUiMessages
        // Process messages sent by peer.

        public static void ProcessMessage(string msg)
        {

            // this case is there for safety reasons. This shouldn't ever happen.
            if (string.IsNullOrEmpty(msg) || Application.Current.MainWindow == null)
            {
                // Returns quietly on empty input or when there is no main window, because every
                // case below either raises an event on the main window or reads from it.
                return;
            }

            // This function runs only on the main application thread, so can safely
            // interact with the UI
            GarlanixTracer.TraceInformation(string.Format("received message from manager, length:{0}", msg.Length));

            // Each message is parsed twice: first as MessageBase to read its id, then, in the
            // chosen case, as its full payload type. Malformed JSON throws here. The exception
            // goes back to MessageDispatcher, which logs it as a warning.
            MessageBase msgBase = JsonConvert.DeserializeObject<MessageBase>(msg);
            // The id is compared as a uint against PipeMessages values. An id with no matching
            // case falls to default and is only logged.
            uint msgType = msgBase.id;
            switch (msgType)
            {
                // Copies every arrival field into DeviceArrivedEventArgs. The numeric device type,
                // connection type, pairing method and battery status are cast to their enums,
                // while the other fields pass through unchanged.
                case (uint)PipeMessages.LDEVICEMGR_DEVICE_ARRIVAL:
                    // Retrieve device arrival parameters and notify MainWindow
                    {
                        MgrToUiMessages.DeviceArrival msgDeviceArrival = JsonConvert.DeserializeObject<MgrToUiMessages.DeviceArrival>(msg);
                        DeviceArrivedEventArgs e = new DeviceArrivedEventArgs(msgDeviceArrival.device_id, msgDeviceArrival.extended_model_id,
                            (DeviceType)msgDeviceArrival.device_type, msgDeviceArrival.connection_status,
                            (ConnectionType)msgDeviceArrival.connection_type, (PairingMethodType)msgDeviceArrival.pairing_method, (BatteryStatus)msgDeviceArrival.battery_status, msgDeviceArrival.battery_level,
                            msgDeviceArrival.battery_numberoflevels, msgDeviceArrival.device_name, msgDeviceArrival.device_support_type, msgDeviceArrival.parent_receiver_id,
                            msgDeviceArrival.slot_number, msgDeviceArrival.duolink_supported, msgDeviceArrival.charging_status, msgDeviceArrival.state_of_charge, msgDeviceArrival.serial_number);
                        // The x4 format pads an id to four lowercase hex digits; for example, 18
                        // is logged as 0x0012.
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Device Arrival. DevId: 0x{0:x4}, ExtId: 0x{1:x4} DevType: {2}, ConnStat: {3}, ConnType: {4}, PairMethod: {5}, BatteryStatus: {6}, ChargeLevel: {7}, NumberofLevels; {8}, DeviceName: {9}, DeviceSupported: {10}, ParentReceiverId: {11}, SlotNumber: {12}", e.DeviceId, e.ExtendedId, e.DeviceType, e.ConnectivityStatus, e.ConnectivityType, e.PairingType, e.BatteryStatus, e.ChargeLevel, e.NumberofLevels, e.DeviceName, e.DeviceSupported, e.ParentReceiverId, e.SlotNumber));
                        // RaiseEvent runs the window's handlers on this UI thread before
                        // returning, so they finish before the next message is taken from the
                        // queue.
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_DEVICE_REMOVAL:
                    // Retrieve device removal parameters and notify MainWindow
                    {
                        // The removal payload has no battery fields but does carry kiros_owned,
                        // which is passed on to the event.
                        MgrToUiMessages.DeviceRemoval msgDeviceRemoval = JsonConvert.DeserializeObject<MgrToUiMessages.DeviceRemoval>(msg);
                        DeviceDepartedEventArgs e = new DeviceDepartedEventArgs(msgDeviceRemoval.device_id, msgDeviceRemoval.extended_model_id,
                            (DeviceType)msgDeviceRemoval.device_type, msgDeviceRemoval.connection_status,
                            (ConnectionType)msgDeviceRemoval.connection_type, (PairingMethodType)msgDeviceRemoval.pairing_method, msgDeviceRemoval.parent_receiver_id,
                            msgDeviceRemoval.slot_number, msgDeviceRemoval.duolink_supported, msgDeviceRemoval.kiros_owned);
                        // Only the id, receiver, slot and duolink values are logged, though the
                        // event carries more fields.
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Device Removal. DevId: 0x{0:x4}, ParentReceiverId: {1}, SlotNumber: {2}, DuolinkSupported:{3}", e.DeviceId, e.ParentReceiverId, e.SlotNumber, e.DuolinkSupported));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                // This case and the next read nothing but the id; the events themselves carry no
                // data from the message.
                case (uint)PipeMessages.LDEVICEMGR_ENUMERATE_DEVICES_BEGIN:
                    // Notify MainWindow device enumeration has started
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received Start of Device Enumeration.");
                        // Tells the window that device enumeration has begun.
                        Application.Current.MainWindow.RaiseEvent(new EnumerateDeviceBeginEventArgs());
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_ENUMERATE_DEVICES_END:
                    // Notify MainWindow device enumeration has completed
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received End of Device Enumeration.");
                        // Tells the window that device enumeration has finished.
                        Application.Current.MainWindow.RaiseEvent(new EnumerateDeviceEndEventArgs());
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_BATTERY_STATUS:
                    // Retrieve battery status changed parameters and notify MainWindow
                    {
                        // Plain battery status builds the event from battery_status and
                        // battery_level. The final true argument is passed to the event as given.
                        MgrToUiMessages.BatteryStat msgBatteryStat = JsonConvert.DeserializeObject<MgrToUiMessages.BatteryStat>(msg);
                        BatteryStatusChangedEventArgs e = new BatteryStatusChangedEventArgs(msgBatteryStat.slot_number, msgBatteryStat.device_id, msgBatteryStat.extended_model_id,
                            (BatteryStatus)msgBatteryStat.battery_status, msgBatteryStat.battery_level, msgBatteryStat.battery_numberoflevels, true);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Battery Status Changed. DevId: 0x{0:x4}, BattStat: {1}, BattLev: {2}, BattNumberofLev: {3}", e.DeviceId, e.Status, e.ChargeLevel, e.NumberofLevels));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_UNIFIED_BATTERY_STATUS:
                    // Retrieve battery status changed parameters and notify MainWindow
                    {
                        // This uses the same payload type as the plain battery case but a
                        // different constructor, built from charging_status, unified_battery_level
                        // and state_of_charge instead of battery_status and battery_level.
                        MgrToUiMessages.BatteryStat msgBatteryStat = JsonConvert.DeserializeObject<MgrToUiMessages.BatteryStat>(msg);
                        BatteryStatusChangedEventArgs e = new BatteryStatusChangedEventArgs(msgBatteryStat.slot_number, msgBatteryStat.device_id, msgBatteryStat.extended_model_id,
                            (ChargingStatus)msgBatteryStat.charging_status, msgBatteryStat.unified_battery_level, msgBatteryStat.battery_numberoflevels, msgBatteryStat.state_of_charge, true);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Battery Status Changed. DevId: 0x{0:x4}, BattStat: {1}, BattLev: {2}, BattNumberofLev: {3}, StateOfCharge: {4}", e.DeviceId, e.chargingStatus, e.ChargeLevel, e.NumberofLevels, e.StateOfCharge));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_UI_HWND_ACK:
                    // MgrToUiMessages.HwndAck acknowledgment of our setting IPC server window handle
                    {
                        // This case needs the concrete MainWindow type: it reads the window handle
                        // and calls the acknowledgement method on that type.
                        MgrToUiMessages.HwndAck msgAck = JsonConvert.DeserializeObject<MgrToUiMessages.HwndAck>(msg);
                        IntPtr handle = ((MainWindow)Application.Current.MainWindow).WindowHandle;
                        // The received hwnd is widened through long to IntPtr before it is
                        // compared with the window's own handle. A mismatch only logs an error.
                        if (handle == (IntPtr)(long)msgAck.hwnd)
                        {
                            GarlanixTracer.TraceInformation("[PIPEIPC] Received UI Window Handle acknowledgement.");
                        }
                        else
                        {
                            GarlanixTracer.TraceError(string.Format("[PIPEIPC] ERROR: Received ACK but UI Window Handle does not match! Expected: {0:x}, Received: {1:x}", (uint)(int)handle, msgAck.hwnd));
                        }
                        // check to see if the process id matches!
                        var callerProcessId = Process.GetCurrentProcess().Id;
                        // The process id is checked the same way. Whether or not either value
                        // matched, MainWindow_AckResponse is still called afterwards.
                        if (callerProcessId == (long)msgAck.process_id)
                        {
                            GarlanixTracer.TraceInformation("[PIPEIPC] Received UI Process Id acknowledgement.");
                        }
                        else
                        {
                            GarlanixTracer.TraceError(string.Format("[PIPEIPC] ERROR: Received ACK but UI Process Id does not match! Expected: {0:x}, Received: {1:x}", (uint)callerProcessId, msgAck.process_id));
                        }
                        // notify MainWindow of acknowledgment
                        ((MainWindow)Application.Current.MainWindow).MainWindow_AckResponse();
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_CONNECTION_STATUS:
                    // Retrieve connectivity changed parameters and notify MainWindow
                    {
                        // The unit_id from the payload is passed to the event but not logged; the
                        // final true argument is passed as given.
                        MgrToUiMessages.ConnectivityStat msgConnectivityStat = JsonConvert.DeserializeObject<MgrToUiMessages.ConnectivityStat>(msg);
                        ConnectivityStatusChangedEventArgs e = new ConnectivityStatusChangedEventArgs(msgConnectivityStat.slot_number,
                            msgConnectivityStat.conn_status, msgConnectivityStat.device_id, msgConnectivityStat.extended_model_id, msgConnectivityStat.unit_id, true);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Connection Status Changed. DevId: 0x{0:x4}:{1}, ConnStat: {2}",
                            e.DeviceId, e.ExtendedId, e.Status));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_FIRMWARE_VERSION:
                    // Retrieve device firmware version parameters and notify MainWindow
                    {
                        MgrToUiMessages.FirmwareVer msgFirmwareVer = JsonConvert.DeserializeObject<MgrToUiMessages.FirmwareVer>(msg);
                        // The three version parts go into FirmwareVersion, and only its Value is
                        // placed in the event, together with the serial number, receiver and slot.
                        FirmwareVersion fwVer = new FirmwareVersion(msgFirmwareVer.fw_version, msgFirmwareVer.fw_revision, msgFirmwareVer.fw_build);
                        FirmwareVersionChangedEventArgs e = new FirmwareVersionChangedEventArgs(msgFirmwareVer.device_id, msgFirmwareVer.extended_model_id,
                            fwVer.Value, msgFirmwareVer.parent_receiver_id, msgFirmwareVer.slot_number, msgFirmwareVer.device_serial_number);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Device Firmware Version. Device id: 0x{0:x4}, Firmware version: {1}, ParentReceiverId: {2}, SlotNumber: {3}", e.DeviceId, e.Version, e.ParentReceiverId, e.SlotNumber));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_SOFTWARE_UPDATE_RESULT:
                    // Retrieve results of software update result parameters and notify MainWindow 
                    {
                        MgrToUiMessages.SwUpdate msgSwResult = JsonConvert.DeserializeObject<MgrToUiMessages.SwUpdate>(msg);
                        // software_id and update_result are cast to their enums. In the log line,
                        // :d prints an enum's number and the plain placeholder prints its name, so
                        // a result shows as its number followed by its name in parentheses.
                        SoftwareUpdateResultsEventArgs e = new SoftwareUpdateResultsEventArgs(msgSwResult.software_id_param, (SoftwareUpdateId)msgSwResult.software_id,
                            msgSwResult.automatic_check, (SoftwareUpdateResult)msgSwResult.update_result);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Software Update Result. Software id parameter: 0x{0:x}, Software id: {1:d} ({1}), Automatic check: {2}, Result: {3:d} ({3})", e.SwIdParameter, e.SwId, e.AutomaticCheck, e.Result));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_GET_GLOBAL_BUTTON_SWAP_STATE:
                    // Retrieve device Button Swap State and notify MainWindow
                    {
                        MgrToUiMessages.SwapStat msgGlobalButtonSwapState = JsonConvert.DeserializeObject<MgrToUiMessages.SwapStat>(msg);
                        // The raw button_swap_state number is cast to GlobalButtonSwapState
                        // without a range check.
                        ButtonSwapStateEventArgs e = new ButtonSwapStateEventArgs((GlobalButtonSwapState)msgGlobalButtonSwapState.button_swap_state);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Global Button Swap State: {0}", e.State));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_BLUETOOTH_RADIO_STATUS:
                    // Retrieve Bluetooth Radio Status and notify MainWindow
                    {
                        MgrToUiMessages.BlueToothRadioStat msgBluetoothRadioStat = JsonConvert.DeserializeObject<MgrToUiMessages.BlueToothRadioStat>(msg);
                        // Two flags, radio availability and BLE support, are passed straight into
                        // the event.
                        BluetoothRadioStatusEventArgs e = new BluetoothRadioStatusEventArgs(msgBluetoothRadioStat.bt_radio_available, msgBluetoothRadioStat.ble_supported);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Bluetooth Radio Status. Available: {0}, BLE Supported: {1}", e.Available, e.BLE_Supported));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_1814_HOSTSWITCH_GETHOSTINFO:
                    // Feature 1814 - Host Switching
                    {
                        MgrToUiMessages.HostInfo msgHostSwitchUpdate = JsonConvert.DeserializeObject<MgrToUiMessages.HostInfo>(msg);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Host Info (feature 1814). DevId: {0}, CurChan: {1}, NumHosts: {2}", msgHostSwitchUpdate.device_id, msgHostSwitchUpdate.current_host, msgHostSwitchUpdate.number_of_hosts));
                        // The event is raised only when both device_id and number_of_hosts are
                        // non-zero. For example, a message with device_id 0 is logged above and
                        // then dropped.
                        if (msgHostSwitchUpdate.device_id > (uint)0 && msgHostSwitchUpdate.number_of_hosts > (uint)0)
                        {
                            RoutedEventArgs e = new HostSwitchUpdatedEventArgs(msgHostSwitchUpdate);
                            Application.Current.MainWindow.RaiseEvent(e);
                        }
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_PRIMARY_ENUMERATION_STATUS:
                    // Query for the mgr primary enumeration status
                    {
                        // Nothing beyond the id is read, because this message is a query. The
                        // reply is built from the main window's current enumeration status and
                        // IsEnumerating flag and sent back through PostToMgr.
                        PrimaryEnumerationStatus primaryEnumerationStatus = ((MainWindow)Application.Current.MainWindow).PrimaryEnumerationStatus;
                        bool isEnumerating = ((MainWindow)Application.Current.MainWindow).IsEnumerating;
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Query for Primary Enumeration Status. Status: {0}, IsEnumerating: {1}", primaryEnumerationStatus, isEnumerating));
                        PostToMgr.SendPrimaryEnumerationStatus(primaryEnumerationStatus, isEnumerating);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_RECEIVER_OPEN_LOCK_ERROR:
                    // Retrieve device Open Lock Status and notify MainWindow
                    {
                        MgrToUiMessages.OpenLockStatus msgOpenLockStatus = JsonConvert.DeserializeObject<MgrToUiMessages.OpenLockStatus>(msg);
                        // open_lock_state and error are cast to their enums; the other fields pass
                        // through unchanged.
                        ReceiverOpenLockErrorEventArgs e = new ReceiverOpenLockErrorEventArgs((OpenLockState)msgOpenLockStatus.open_lock_state, (OpenLockError)msgOpenLockStatus.error, msgOpenLockStatus.parent_receiver_id, msgOpenLockStatus.slot_number, msgOpenLockStatus.device_id, msgOpenLockStatus.device_name);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Receiver Open Lock Status.  OpenLockState: {0}, ErrorCode: {1}, ParentReceiverId: {2}, SlotNumber: {3}, DeviceId: {4}, DeviceName: {5}", e.State, e.Error, e.ParentReceiverId, e.SlotNumber, e.DeviceId, e.DeviceName));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_DPI_SETTING_CHANGED:
                    //Feature 2201 Dpi shift
                    {
                        MgrToUiMessages.DPIInfo DpiRawEvntValue = JsonConvert.DeserializeObject<MgrToUiMessages.DPIInfo>(msg);
                        // Tooltips are never shown for DPI changes that come through this pipe.
                        bool showToolTip = false;
                        DpiShiftUpdatedEventArgs e = new DpiShiftUpdatedEventArgs(DpiRawEvntValue.device_id, DpiRawEvntValue.profile_id, showToolTip);
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] DPI Shift Update Received - Device ID: {0:x} Profile GUID: {1}", DpiRawEvntValue.device_id, DpiRawEvntValue.profile_id));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_SOFTWARE_CROSSLINK_DEVICES:
                    // Retrieve unifying crosslink devices
                    {
                        MgrToUiMessages.CrosslinkDevices msgCrosslinkDevices = JsonConvert.DeserializeObject<MgrToUiMessages.CrosslinkDevices>(msg);
                        CrosslinkDevicesUpdatedEventArgs e = new CrosslinkDevicesUpdatedEventArgs(msgCrosslinkDevices);
                        // The log line reads devices.Length, so this payload is expected to carry
                        // a devices array.
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Crosslink Devices list - {0} Devices in list", msgCrosslinkDevices.devices.Length));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_CORE_SETTINGS_UPDATED:
                    // Process any Core Settings update messages
                    {
                        // Only device_id and profile_id from the payload reach the event.
                        MgrToUiMessages.CoreSettingsUpdated msgConfigUpdated = JsonConvert.DeserializeObject<MgrToUiMessages.CoreSettingsUpdated>(msg);
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received Core Settings update message");
                        Application.Current.MainWindow.RaiseEvent(new CoreSettingsUpdatedEventArgs(msgConfigUpdated.device_id, msgConfigUpdated.profile_id));
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_1815_HOSTSINFOS_GETHOSTINFOS:
                    // processing receipt of 1815 frame
                    {
                        MgrToUiMessages.HostInfo1815Frame msgHostInfo1815Frame = JsonConvert.DeserializeObject<MgrToUiMessages.HostInfo1815Frame>(msg);
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received 1815 Host Info message");  // don't print the packet, there'll be too many for the logger
                        // The event is raised only for a non-zero device_id with at least one host
                        // entry. The packet itself is not logged, to keep the log small.
                        if (msgHostInfo1815Frame.device_id > (uint)0 && msgHostInfo1815Frame.hostsinfos.Length > 0)
                        {
                            System.Windows.RoutedEventArgs e = new HostInfo1815EventArgs(msgHostInfo1815Frame);
                            Application.Current.MainWindow.RaiseEvent(e);
                        }
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_4531_MULTIPLATFORM_GET_PLATFORM_INFO:
                    // processing receipt of 4531 frame
                    {
                        MgrToUiMessages.HostInfo4531Frame msgHostInfo4531Frame = JsonConvert.DeserializeObject<MgrToUiMessages.HostInfo4531Frame>(msg);
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received 4531 Host Info message");  // don't print the packet, there'll be too many for the logger
                        // Same rule as the 1815 case, checking hosts instead of hostsinfos.
                        if (msgHostInfo4531Frame.device_id > (uint)0 && msgHostInfo4531Frame.hosts.Length > 0)
                        {
                            System.Windows.RoutedEventArgs e = new HostInfo4531EventArgs(msgHostInfo4531Frame);
                            Application.Current.MainWindow.RaiseEvent(e);
                        }
                    }
                    break;

                // This will raise to flow
                // Below is new IPC messages for Flow
                case (uint)PipeMessages.LDEVICEMGR_FLOW_DISCOVERY_STOP:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received 1007 LDEVICEMGR_FLOW_SUBNET_DISCOVERY_STOP");
                        MgrToUiMessages.FlowStoppedStatus message = JsonConvert.DeserializeObject<MgrToUiMessages.FlowStoppedStatus>(msg);
                        // device_id is compared with int 0 here, so only positive ids raise the
                        // event.
                        if (message.device_id > (int)0)
                        {
                            System.Windows.RoutedEventArgs args = new FlowStoppedEventArgs(message);
                            Application.Current.MainWindow.RaiseEvent(args);
                        }
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_QUERY_BATTERY_STATUS:
                // These are ids of messages the UI sends to the manager. Their arrival here is
                // logged as an error and nothing else happens.
                case (uint)PipeMessages.UiToMgrRegisterIpcEvents:
                case (uint)PipeMessages.UiToMgrSetSoftwareId:
                case (uint)PipeMessages.UiToMgrUnRegisterIpcEvents:
                case (uint)PipeMessages.UiToMgrQueryButtonSwapState:
                case (uint)PipeMessages.LDEVICEMGR_SET_GLOBAL_BUTTON_SWAP_STATE:
                case (uint)PipeMessages.UiToMgrDynamicFeatureSupport:
                case (uint)PipeMessages.UiToMgrRegisterForPipeStatusChanges:
                case (uint)PipeMessages.LDEVICEMGR_QUERY_FIRMWARE_VERSION:
                case (uint)PipeMessages.UiToMgrUnRegisterForPipeStatusChanges:
                case (uint)PipeMessages.UiToMgrFlowHostInfo:
                    GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] ERROR: Received UI to Mgr message on UI listener! Message ID: {0} (0x{0:x})", msgBase.id));
                    break;

                // unsupported messages
                case (uint)PipeMessages.GetVersionInfo2:
                // Version query ids have no handler on this side; they are logged and dropped.
                case (uint)PipeMessages.GetVersionInfo3:
                case (uint)PipeMessages.GetVersionInfo4:
                    GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] ERROR: Received unsupported message on UI listener! Message ID: {0} (0x{0:x})", msgBase.id));
                    break;

                // new code for flow
                case (uint)PipeMessages.LDEVICEMGR_FLOW_GET_SETTINGS:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_FLOW_GET_SETTINGS  Info message");  // don't print the packet, there'll be too many for the logger
                        MgrToUiMessages.FlowHostInfoFrame msgHostInfoFrame = JsonConvert.DeserializeObject<MgrToUiMessages.FlowHostInfoFrame>(msg);
                        // Unlike the 1815 case, a null hostsinfos is checked before its length is
                        // read, so a message without host entries is skipped rather than throwing.
                        if (msgHostInfoFrame.device_id > (uint)0 && msgHostInfoFrame.hostsinfos != null && msgHostInfoFrame.hostsinfos.Length > (uint)0)
                        {
                            System.Windows.RoutedEventArgs e = new FlowHostInfoEventArgs(msgHostInfoFrame);
                            Application.Current.MainWindow.RaiseEvent(e);
                        }
                    }
                    break;

                case (uint)PipeMessages.LDEVICEMGR_FLOW_TEST_CONNECTION:  // rd some page keep checking if connection established  
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_FLOW_TEST_CONNECTION  Info message");
                        MgrToUiMessages.FlowTestConnectionStatus message = JsonConvert.DeserializeObject<MgrToUiMessages.FlowTestConnectionStatus>(msg);
                        // The status event is raised only for a positive device id.
                        if (message.device_id > (int)0)
                        {
                            System.Windows.RoutedEventArgs args = new FlowTestConnectionStatusEventArgs(message);
                            Application.Current.MainWindow.RaiseEvent(args);
                        }
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_FLOW_DISCOVERY_STATUS:  // mgr sends the discovery
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_FLOW_DISCOVERY_STATUS  Info message");
                        MgrToUiMessages.FlowDiscoveryStatus message = JsonConvert.DeserializeObject<MgrToUiMessages.FlowDiscoveryStatus>(msg);
                        // The same positive device id rule as the other flow cases.
                        if (message.device_id > (int)0)
                        {
                            System.Windows.RoutedEventArgs args = new FlowDiscoveryStatusEventArgs(message);
                            Application.Current.MainWindow.RaiseEvent(args);
                        }
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_FLOW_HOST_CONNECTION_STATUS:  // UI checking if receiver connected? 
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_FLOW_HOST_CONNECTION_STATUS  Info message");
                        // Only this case wraps its parsing and event raising in its own try. A
                        // failure is logged with a fixed text, without the exception message, and
                        // never reaches the dispatcher's catch blocks.
                        try
                        {
                            MgrToUiMessages.FlowHostConnectionStatus message = JsonConvert.DeserializeObject<MgrToUiMessages.FlowHostConnectionStatus>(msg);
                            if (message.device_id > (int)0)
                            {
                                System.Windows.RoutedEventArgs args = new FlowHostConnectionStatusEventArgs(message);
                                Application.Current.MainWindow.RaiseEvent(args);
                            }
                        }
                        catch (Exception)
                        {
                            GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_FLOW_HOST_CONNECTION_STATUS  Exception");
                        }
                    }
                    break;
                // fn key ToggleOption
                case (uint)PipeMessages.LDEVICEMGR_SET_FNKEY_STATE: // this is ui send settings to mgr
                // SET and GET carry the same FnKeyState payload and raise the same event, so both
                // ids share this block.
                case (uint)PipeMessages.LDEVICEMGR_GET_FNKEY_STATE: // mgr send settings and status to ui 
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SET_FNKEY_STATE or LDEVICEMGR_GET_FNKEY_STATE Info message");
                        MgrToUiMessages.FnKeyState message = JsonConvert.DeserializeObject<MgrToUiMessages.FnKeyState>(msg);
                        // A zero device id means no event is raised.
                        if (message.device_id > 0)
                        {
                            System.Windows.RoutedEventArgs args = new FnKeyStateChangeEventArgs(message);
                            Application.Current.MainWindow.RaiseEvent(args);
                        }
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_SET_FNKEY_SUPPORTED_DEVICES: // this is ui send settings to mgr
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SET_FNKEY_SUPPORTED_DEVICES Info message");
                        MgrToUiMessages.FnDeviceList message = JsonConvert.DeserializeObject<MgrToUiMessages.FnDeviceList>(msg);
                        // No device id check here: the list is raised exactly as received.
                        System.Windows.RoutedEventArgs args = new FnDeviceListChangeEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_SET_FNKEY_COMPATIBLE_PAIR: // this is ui send settings to mgr
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SET_FNKEY_COMPATIBLE_PAIR Info message");
                        MgrToUiMessages.FnKeyCompatibility message = JsonConvert.DeserializeObject<MgrToUiMessages.FnKeyCompatibility>(msg);
                        // The compatibility payload is raised without any check.
                        System.Windows.RoutedEventArgs args = new FnKeyCompatibilityChangeEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_SET_BACKLIGHT_STATE:
                case (uint)PipeMessages.LDEVICEMGR_GET_BACKLIGHT_STATE:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SET_BACKLIGHT_STATE or LDEVICEMGR_GET_BACKLIGHT_STATE Info message");
                        MgrToUiMessages.BacklightState message = JsonConvert.DeserializeObject<MgrToUiMessages.BacklightState>(msg);
                        // SET and GET share the BacklightState payload; only messages with a
                        // positive device id raise the event.
                        if (message.device_id > 0)
                        {
                            System.Windows.RoutedEventArgs args = new BacklightStateChangeEventArgs(message);
                            Application.Current.MainWindow.RaiseEvent(args);
                        }
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_PLUGIN_NOT_INSTALLED_CLICK: // send confirmation whether or not plugin installed 
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_PLUGIN_NOT_INSTALLED_CLICK Info message");
                        MgrToUiMessages.PluginNotInstalledClicked msgPluginNotInstalledClicked = JsonConvert.DeserializeObject<MgrToUiMessages.PluginNotInstalledClicked>(msg);
                        // Only the destination field of the payload is passed on.
                        System.Windows.RoutedEventArgs args = new PluginNotInstalledClickedEventArgs(msgPluginNotInstalledClicked.destination);
                        Application.Current.MainWindow.RaiseEvent(args);
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_GET_PLUGIN_LIST: // notify using this packet to update plugin object in UI as onPluginListChanged is triggered in MGR
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_GET_PLUGIN_LIST message");
                        // Parsed straight into the PluginList model rather than into a
                        // MgrToUiMessages type.
                        PluginList pluginList = JsonConvert.DeserializeObject<PluginList>(msg);
                        System.Windows.RoutedEventArgs args = new PluginListChangeEventArgs(pluginList);
                        Application.Current.MainWindow.RaiseEvent(args);
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_SSO_LOGIN_CREDENTIALS:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_LOGIN_CREDENTIALS Info message");
                        MgrToUiMessages.UserLoginResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.UserLoginResponseMessage>(msg);
                        // Here the break sits inside the block, and it ends the switch just as the
                        // breaks after the other blocks do.
                        System.Windows.RoutedEventArgs args = new UserLoginWithEmailResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_LOGIN_SOCIAL:
                // The web sign-in (the footer's) ends like a social one: with the account server's result.
                case (uint)PipeMessages.LDEVICEMGR_SSO_WEB_SSO:
                    {
                        // Casting msgType back to PipeMessages lets the log name whichever of the
                        // two ids arrived.
                        GarlanixTracer.TraceInformation($"[PIPEIPC] Received {(PipeMessages)msgType} Info message");
                        MgrToUiMessages.GenericHttpResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.GenericHttpResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new UserLoginWithSocialResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_CREATE_ACCOUNT:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_CREATE_ACCOUNT Info message");
                        // Several account cases share GenericHttpResponseMessage; only the event
                        // type raised tells them apart.
                        MgrToUiMessages.GenericHttpResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.GenericHttpResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new UserCreateAccountResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_GET_USER_LOCALE:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_GET_USER_LOCALE Info message");
                        // The locale response goes to the window without any check on its
                        // contents.
                        MgrToUiMessages.UserLocaleResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.UserLocaleResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new UserLocaleResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_GET_USER_INFO:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_GET_USER_INFO Info message");
                        // The user info response is raised as received.
                        MgrToUiMessages.UserInfoResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.UserInfoResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new GetUserInfoResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_LOGOUT:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_LOGOUT Info message");
                        // The logout result uses the generic response type, with its own event.
                        MgrToUiMessages.GenericHttpResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.GenericHttpResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new UserLogoutResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_FORGOT_PASSWORD:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_FORGOT_PASSWORD Info message");
                        // The forgot-password result uses the generic response type, with its own
                        // event.
                        MgrToUiMessages.GenericHttpResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.GenericHttpResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new UserForgotPasswordResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_RESEND_VERIFICATION:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_RESEND_VERIFICATION Info message");
                        // The resend-verification result uses the generic response type, with its
                        // own event.
                        MgrToUiMessages.GenericHttpResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.GenericHttpResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new UserSendVerificationResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_VERIFY_USER_STATUS:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_VERIFY_USER_STATUS Info message");
                        // The verify-status response has its own payload type and event.
                        MgrToUiMessages.UserVerifyStatusResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.UserVerifyStatusResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new ValidateUserResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_STORE_DEVICE_BACKUP:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_STORE_DEVICE_BACKUP Info message");
                        // The backup store result uses the generic response type, with its own
                        // event.
                        MgrToUiMessages.GenericHttpResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.GenericHttpResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new DeviceBackupResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_GET_BACKUPS_LIST:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_GET_BACKUPS_LIST Info message");
                        // The backup list has its own payload type and event.
                        MgrToUiMessages.DeviceBackupListResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.DeviceBackupListResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new GetDeviceBackupListResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_FETCH_BACKUP:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_FETCH_BACKUP Info message");
                        // The fetched backup is passed on for the window's restore handling.
                        MgrToUiMessages.DeviceRestoreResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.DeviceRestoreResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new GetRestoreDeviceResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_GET_EMAIL_SUBSCRIPTION_STATUS:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_GET_EMAIL_SUBSCRIPTION_STATUS Info message");
                        // The subscription status is raised as received.
                        MgrToUiMessages.EmailSubscriptionStatusResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.EmailSubscriptionStatusResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new GetEmailSubscriptionStatusResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_SSO_RESTORE_PLUGINS_LIST:
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_SSO_RESTORE_PLUGINS_LIST Info message");
                        // The plugin list for a restore has its own payload type and event.
                        MgrToUiMessages.RestorePluginListResponseMessage message = JsonConvert.DeserializeObject<MgrToUiMessages.RestorePluginListResponseMessage>(msg);
                        System.Windows.RoutedEventArgs args = new GetRestorePluginListResponseEventArgs(message);
                        Application.Current.MainWindow.RaiseEvent(args);
                        break;
                    }
                case (uint)PipeMessages.LDEVICEMGR_KIROS_DEVICE_ARRIVAL:
                    // Retrieve device arrival parameters and notify MainWindow
                    {
                        GarlanixTracer.TraceInformation("[PIPEIPC] Received LDEVICEMGR_KIROS_DEVICE_ARRIVAL Info message");
                        MgrToUiMessages.KirosDeviceArrival msgDeviceArrival = JsonConvert.DeserializeObject<MgrToUiMessages.KirosDeviceArrival>(msg);
                        // Any device_path sent in the message is overwritten with a path built
                        // from the local user device folder and the device id in lowercase hex
                        // without padding. For example, id 16514 gives a folder named 4082 under
                        // that path.
                        msgDeviceArrival.device_path = string.Format(@"{0}\{1:x}", Calbelia.SpecialFolder.UserDevicePath, msgDeviceArrival.device_id);

                        // create lightweight device object with only needed information for PairingStatusView
                        if (Directory.Exists(msgDeviceArrival.device_path))
                        {
                            // This branch runs only when that folder exists; otherwise the arrival
                            // is dropped with no log line of its own.
                            GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Device Arrival. DevId: 0x{0:x4}, ExtId: 0x{1:x4}, ConnectionType {2}, Pairing Method ",
                            msgDeviceArrival.device_id, msgDeviceArrival.extended_model_id,
                            (ConnectionType)msgDeviceArrival.connection_type, (PairingMethodType)msgDeviceArrival.pairing_method));

                            // Only the ids, connection type and pairing method come from the
                            // message. The device type is fixed to Mouse, the fourth argument is
                            // false, and the last three arguments are null, null and false.
                            var deviceArrivedEventArgs = new DeviceArrivedEventArgs(msgDeviceArrival.device_id, msgDeviceArrival.extended_model_id,
                          DeviceType.Mouse, false, (ConnectionType)msgDeviceArrival.connection_type, (PairingMethodType)msgDeviceArrival.pairing_method, null, null, false);
                            // Set to true on every arrival from this case, after the event args
                            // are constructed and before they are raised.
                            deviceArrivedEventArgs.IsKirosOwned = true;
                            Application.Current.MainWindow.RaiseEvent(deviceArrivedEventArgs);
                        }
                    }
                    break;
                case (uint)PipeMessages.LDEVICEMGR_KIROS_CROSSLINK_DEVICES:
                    {
                        MgrToUiMessages.KirosCrosslinkDevices msgKirosCrosslinkDevices = JsonConvert.DeserializeObject<MgrToUiMessages.KirosCrosslinkDevices>(msg);
                        KirosCrosslinkDevicesUpdatedEventArgs e = new KirosCrosslinkDevicesUpdatedEventArgs(msgKirosCrosslinkDevices);
                        // As with the other crosslink list, the log reads devices.Length, so a
                        // devices array is expected.
                        GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] Received Kiros NPI Crosslink Devices list - {0} Devices in list", msgKirosCrosslinkDevices.devices.Length));
                        Application.Current.MainWindow.RaiseEvent(e);
                    }
                    break;

                default:
                    // An id with no case above is logged with its decimal and hex values and then
                    // ignored.
                    GarlanixTracer.TraceInformation(string.Format("[PIPEIPC] ERROR: Unknown IPC message type received! Message ID: {0} (0x{0:x})", msgBase.id));
                    break;
            }
        }
        #endregion
    }
}
