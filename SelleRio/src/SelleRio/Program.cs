/*
 * Keeps one instance of the process running, serving a named pipe until a global shutdown event is
 * signalled. Main takes a named mutex and returns if another instance holds it, registers the
 * shutdown event, starts the pipe server, then blocks on that event.
 */
using System;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SelleRio
{
    class Program
    {
        static string appGuid = "3659A592-ADD2-40BA-8055-21005E490C32";

        // Registers an event that is used to signal if fenlerix exits
        static WaitHandle RegisterGlobalShutdownEvent()
        {
            // The Global\ prefix places the event in the machine-wide namespace, so it can be
            // signalled from other sessions.
            var eventName = @"Global\LDeviceManagerGlobal-{FFE5FFA7-0E87-4bd4-B463-88DCA58A0D05}";
            bool ownedByMe;
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            var everyone = new SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
            // Grants every account full control, so processes running under other users can open
            // and set the event.
            security.AddAccessRule(new EventWaitHandleAccessRule(everyone, EventWaitHandleRights.FullControl, AccessControlType.Allow));

            // Manual-reset and initially unset; if the event already exists, this opens it instead
            // of creating it.
            EventWaitHandle shutdownEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out ownedByMe, security);

            // Close the app if fenlerix exit event came
            ThreadPool.RegisterWaitForSingleObject(shutdownEvent, new WaitOrTimerCallback(RegisterGlobalShutdownEvent_Callback), null, Timeout.Infinite, true);

            return shutdownEvent;
        }

        /// <summary>
        /// Ends the whole process with code 0 as soon as the event is set.
        /// </summary>
        static void RegisterGlobalShutdownEvent_Callback(object state, bool timedOut)
        {
            Environment.Exit(0);
        }

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // A second process cannot take a mutex held by the first, so WaitOne(0) returns
                // false at once and Main exits.
                Mutex singleInstanceMutex = new Mutex(true, appGuid);

                if (!singleInstanceMutex.WaitOne(0, false))
                {
                    return;
                }

                bool isShutdown = false;

                // Listen FenleRix shutdown event
                WaitHandle shutdownEvent = RegisterGlobalShutdownEvent();

                // Create Named Pipe server for communication with C# AP
                NamedPipeMgrToAnalyticsService.CreatePipeServer("FenleRixAnalytics{F302FB26-7EF5-4FA3-B128-D6843F00A0A2}");

                do
                {
                    // Wait for the shutdown event
                    isShutdown = shutdownEvent.WaitOne();
                } while (!isShutdown);

                // Keeps the mutex referenced until here, so it is not collected and freed while
                // the process is still running.
                GC.KeepAlive(singleInstanceMutex);
            }
            catch (Exception )
            {
            }
        }
    }
}
