/*
 * Receives analytics messages over a named pipe and routes them to handlers on a separate thread.
 * The pipe-server thread accepts one client at a time and rebuilds each pipe message from 256-byte
 * reads. It puts the text in a shared queue and signals an AutoResetEvent. The dispatcher thread
 * waits on that event, drains the queue and passes each string to ProcessMessage. ProcessMessage
 * reads the JSON "id" and routes the message to auto-discovery, connection-lag, clipboard-transfer
 * or flow handlers; flow events go through SendEventToDeskMetrics, which sends them and may append
 * a copy to a local file. StopPipeServer relies on the thread fields set by CreatePipeServer, so
 * it must run after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO.Pipes;
using System.IO;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AnalyticsPipeMessages;

//The pipe's channel
// \\   .\pipe  \   [pipename]
using Com.DeskMetrics;
using Microsoft.Win32;

namespace SelleRio
{
    public static class NamedPipeMgrToAnalyticsService
    {
        /// <summary>
        /// Shared client that SendEventToDeskMetrics uses for every event it sends.
        /// </summary>
        public static DeskMetricsClient dma = DeskMetricsClient.Instance;
        public static String version = "";

        /// <summary>
        /// Size of each read from the pipe and of both decode buffers. A longer message is gathered
        /// over several reads.
        /// </summary>
        private readonly static int _bufferSize = 256;

        private static NamedPipeServerStream _pipeServer = null;
        private static Thread _pipeServerThread = null;
        private static Thread _messageDispatcherThread = null;

        /// <summary>
        /// Auto-reset, so each wait consumes one signal. Several messages queued before the
        /// dispatcher wakes still leave only one signal, which is why the dispatcher drains the
        /// whole queue each time it wakes.
        /// </summary>
        private static AutoResetEvent _serverMessageAvailableEvent =
            new AutoResetEvent(false);
        /// <summary>
        /// Non-generic queue shared by both threads and guarded by its SyncRoot. PipeServer
        /// enqueues strings and MessageDispatcher dequeues them.
        /// </summary>
        private static Queue _serverMessages = new Queue();

        /// <summary>
        /// Both threads run in the background, so they do not keep the process alive at exit. The
        /// pipe name reaches PipeServer as its thread-start argument.
        /// </summary>
        public static void CreatePipeServer(string pipeName)
        {
            _messageDispatcherThread = new Thread(MessageDispatcher);
            _messageDispatcherThread.SetApartmentState(ApartmentState.STA);
            _messageDispatcherThread.IsBackground = true;
            _messageDispatcherThread.Start();

            _pipeServerThread = new Thread(PipeServer);
            _pipeServerThread.SetApartmentState(ApartmentState.STA);
            _pipeServerThread.IsBackground = true;
            _pipeServerThread.Start(pipeName);
        }

        /// <summary>
        /// Abort raises ThreadAbortException in each thread, which its handler absorbs so the loop
        /// ends. Join then blocks until both threads have finished.
        /// </summary>
        public static void StopPipeServer(string pipeName)
        {
            _pipeServerThread.Abort();
            _messageDispatcherThread.Abort();

            _pipeServerThread.Join();
            _messageDispatcherThread.Join();
        }

        private static void MessageDispatcher()
        {
            try
            {
                while (true)
                {
                    _serverMessageAvailableEvent.WaitOne();
                    // Empties the queue completely after one wake-up, because a single signal can
                    // stand for several enqueued messages.
                    while (_serverMessages.Count > 0)
                    {
                        string messageToProcess = null;
                        lock (_serverMessages.SyncRoot)
                        {
                            messageToProcess = (string)_serverMessages.Dequeue();
                        }
                        if (messageToProcess != null)
                        {
                            // Exceptions from one message are swallowed here, so a malformed
                            // message does not end the dispatch loop.
                            try
                            {
                                ProcessMessage(messageToProcess);
                            }
                            catch (NullReferenceException nre)
                            {

                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }

            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Thread body. Thread.Start passes the pipe name in as an object, so it is cast back to
        /// string.
        /// </summary>
        private static void PipeServer(object pipeName)
        {
            Decoder decoder = Encoding.Default.GetDecoder();
            Byte[] readBuffer = new Byte[_bufferSize];
            char[] charBuffer = new char[_bufferSize];
            int bytesRead = 0;
            StringBuilder messageContainer = new StringBuilder();

            try
            {
                // Inbound-only pipe with a single server instance. Message mode makes
                // IsMessageComplete mark where each message sent by the client ends.
                _pipeServer = new NamedPipeServerStream((string)pipeName, PipeDirection.In,
                    1, // max number of streams this pipe will let us create
                    PipeTransmissionMode.Message, PipeOptions.Asynchronous);

                // Serves clients one after another. When a client's session ends, Disconnect frees
                // the single instance so WaitForConnection can accept the next client.
                while (true)
                {
                    //Block until we have a connection
                    _pipeServer.WaitForConnection();

                    // One pass per message within a session. The loop ends when Read returns 0,
                    // meaning the client has closed its end.
                    do
                    {
                        //We must assume that messages can arrive in fragments
                        //so we aggregate and wait for the terminator
                        messageContainer.Length = 0;
                        // Reads chunks until the message is complete. For example, a 600-byte
                        // message arrives as reads of 256, 256 and 88 bytes, all appended to
                        // messageContainer.
                        do
                        {
                            bytesRead = _pipeServer.Read(readBuffer, 0, _bufferSize);
                            if (bytesRead > 0)
                            {
                                int actualByteCount = decoder.GetCharCount(readBuffer, 0, bytesRead);
                                // Passing flush false keeps an incomplete trailing byte sequence
                                // in the decoder, so it can join the bytes of the next chunk.
                                decoder.GetChars(readBuffer, 0, bytesRead, charBuffer, 0, false);
                                messageContainer.Append(charBuffer, 0, actualByteCount);
                            }
                        }
                        while ((bytesRead > 0) && (!_pipeServer.IsMessageComplete));
                        // Clears decoder state between messages, so leftover partial bytes cannot
                        // bleed into the next message.
                        decoder.Reset();

                        // Queues the text only if the last read returned data. A final read of 0
                        // means the client closed, and any partly gathered text is dropped.
                        if (bytesRead > 0)
                        {
                            //Queue the message for processing and signal the dispatcher
                            lock (_serverMessages.SyncRoot)
                            {
                                _serverMessages.Enqueue(messageContainer.ToString());
                            }
                            // Signals after the lock is released, so the dispatcher can dequeue at
                            // once.
                            _serverMessageAvailableEvent.Set();
                        }

                    }//keep reading for the same session
                    while (bytesRead != 0);

                    _pipeServer.Disconnect();

                }//until service shutsdown 
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A null or empty string returns at once. The whole message is first parsed into a
        /// dictionary only to read "id"; each case then parses the raw string again into its own
        /// message type. Invalid JSON, or a missing "id" (KeyNotFoundException), throws to the
        /// caller; inside the dispatcher that exception is caught. Ids without a case fall through
        /// to default and do nothing.
        /// </summary>
        public static void ProcessMessage(string msg)
        {
            if (String.IsNullOrEmpty(msg))
                return;

            Dictionary<String, Object> json = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<String, Object>>(msg);

            // Json.NET stores integers in the dictionary as boxed longs, which Convert.ToUInt32
            // accepts. For example, {"id":2008} gives 2008, which selects the ANALYTICS_FLOW case.
            uint id = Convert.ToUInt32(json["id"]);
            switch (id)
            {
                // All four auto-discovery cases follow the same pattern: build the typed message
                // from the raw JSON, then pass its kind, Unit_ID, Device_ID and the object itself
                // to AutoDiscoveryProcess.MessageReceived.
                case (uint)AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_STARTED:
                    try
                    {
                        AutoDiscoveryStarted adStarted = new AutoDiscoveryStarted(msg);
                        AutoDiscoveryProcess.MessageReceived(AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_STARTED, adStarted.Unit_ID, adStarted.Device_ID, adStarted);
                    }
                    catch (Exception e)
                    {
                    }
                    break;

                case (uint)AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_CLOUD:
                    try
                    {
                        AutoDiscoveryTriedCloud adTriedCloud = new AutoDiscoveryTriedCloud(msg);
                        AutoDiscoveryProcess.MessageReceived(AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_CLOUD, adTriedCloud.Unit_ID, adTriedCloud.Device_ID, adTriedCloud);
                    }
                    catch (Exception e)
                    {
                    }
                    break;

                case (uint)AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_NUMBER_HOSTS:
                    try
                    {
                        AutoDiscoveryReportNumHosts adReportNumHosts = new AutoDiscoveryReportNumHosts(msg);
                        AutoDiscoveryProcess.MessageReceived(AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_NUMBER_HOSTS,
                            adReportNumHosts.Unit_ID, adReportNumHosts.Device_ID, adReportNumHosts);
                    }
                    catch (Exception e)
                    {
                    }
                    break;

                case (uint)AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_SUCCESS:
                    try
                    {
                        AutoDiscoverySucceeded adDiscoverySucceeded = new AutoDiscoverySucceeded(msg);
                        AutoDiscoveryProcess.MessageReceived(AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_SUCCESS, adDiscoverySucceeded.Unit_ID, adDiscoverySucceeded.Device_ID, adDiscoverySucceeded);
                    }
                    catch (Exception e)
                    {
                    }
                    break;

                case (uint)AnalyticsMgrMessages.ANALYTICS_FLOW:
                    try
                    {
                        FlowEvent flow = new FlowEvent(msg);
                        // Flow is the only case here that sends to analytics directly, under the
                        // category "Flow".
                        SendEventToDeskMetrics("Flow", flow);
                    }
                    catch(Exception e)
                    {
                        
                    }
                    break;

                case (uint)AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_CONNECTION_START:
                    try
                    {
                        ConnectionReport report = new ConnectionReport(msg);
                        ConnectionLagReports.ConnectionStarted(report);
                    }
                    catch(Exception e)
                    {

                    }
                    break;

                case (uint)AnalyticsMgrMessages.ANALYTICS_AUTO_DISCOVERY_DISCOVERY_REPORT_CONNECTION_END:
                    try
                    {
                        // The end report needs only unit_id. If the field is missing, the indexer
                        // returns null and the uint cast throws; the catch below absorbs that
                        // exception.
                        JObject json2 = JObject.Parse(msg);
                        ConnectionLagReports.ConnectionEnded((uint)json2["unit_id"]);
                    }
                    catch(Exception e)
                    {
                        
                    }
                    break;

                case (uint)AnalyticsMgrMessages.ANALYTICS_CLIPBOARD_END_DATA_REQUEST:
                    try
                    {
                        // The clipboard cases deserialize straight into their message types with
                        // Json.NET and hand the result to the matching DataTransfer method.
                        DataTransfer.ReportTransferEnded(JsonConvert.DeserializeObject<ClipboardDataEnded>(msg));
                    }
                    catch(Exception)
                    {
                        
                    }
                    break;
                case (uint)AnalyticsMgrMessages.ANALYTICS_CLIPBOARD_BEGIN_DATA_REQUEST:
                    try
                    {
                        DataTransfer.NewTransfer(JsonConvert.DeserializeObject<NewClipboardData>(msg));
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case (uint)AnalyticsMgrMessages.ANALYTICS_CLIPBOARD_DATA_RECEIVED:
                    try
                    {
                        DataTransfer.DataReceived(JsonConvert.DeserializeObject<ClipboardDataReceived>(msg));
                    }
                    catch (Exception)
                    {

                    }
                    break;
                case (uint)AnalyticsMgrMessages.ANALYTICS_CLIPBOARD_FILE_COUNT:
                    try
                    {
                        DataTransfer.NumFilesReport(JsonConvert.DeserializeObject<ClipboardReportNumFiles>(msg));
                    }
                    catch (Exception)
                    {
                    }
                    break;
                default: break;
            }
        }
        #region DeskMetrics send
        //We Run all the events to be sent through this function
        //it prints it out to a text file if the registry tells it to
        public static void SendEventToDeskMetrics(String Category, Object Event)
        {
            // Sends first and then writes the file copy, so the copy is made only if Send returns
            // without throwing.
            dma.Send(Category, Event);
            SaveJSONForQA(Category, JsonConvert.SerializeObject(Event, Formatting.Indented));
        }

        /// <summary>
        /// This writes the deskmetrics event to a txt file for QA
        /// to use
        /// </summary>
        /// <param name="JSON"> The serialized event to write</param>
        public static void SaveJSONForQA(String category, String JSON)
        {
            
            // The registry value should name a directory. If it is missing or not a string, "as"
            // yields null and nothing is written.
            String path = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Logishrd\\Analytics", "PrintAnalyticsToLocation", null) as String;
            if (String.IsNullOrEmpty(path))
            {
                return;
            }
            // A path that is not an existing directory is skipped, not created.
            if (Directory.Exists(path))
            {
                // AppendText creates the file if it does not exist, otherwise appends to it. Each
                // entry is a header line with local time and category, then the JSON, then a
                // separator line.
                using (StreamWriter w = File.AppendText(path + "\\" + "AnalyticsCalls.txt"))
                {
                    w.WriteLine("---------------- "+DateTime.Now.ToString() + ": " + category + " ------------------------------------");
                    w.Write(JSON);
                    w.WriteLine("\n-------------------------------------------------------------");
                }
            }
        }
        #endregion DeskMetrics Send
    }
}
