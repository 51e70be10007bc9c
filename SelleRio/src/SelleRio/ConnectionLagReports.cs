/*
 * Keeps one open ConnectionReport per unit id under ConnectionsLock and closes it when the
 * connection ends.
 */
using System.Collections.Generic;
using AnalyticsPipeMessages;
using Com.DeskMetrics;

namespace SelleRio
{
    public static class ConnectionLagReports
    {
        private static readonly object ConnectionsLock = new object();

        public static Dictionary<long, ConnectionReport> CurrentConnections = new Dictionary<long, ConnectionReport>();

        /// <summary>
        /// Drops the report without calling End.
        /// </summary>
        public static void TimeoutOccured(long Unit_Id)
        {
            lock (ConnectionsLock)
            {
                CurrentConnections.Remove(Unit_Id);
            }
        }

        /// <summary>
        /// A unit still holding a report has it closed with End(false) before the new report
        /// replaces it.
        /// </summary>
        public static void ConnectionStarted(ConnectionReport connReport)
        {
            lock (ConnectionsLock)
            {
                //In case we missed a connection ended msg
                if (CurrentConnections.ContainsKey(connReport.Unit_ID))
                {
                    CurrentConnections[connReport.Unit_ID].End(false);
                    CurrentConnections.Remove(connReport.Unit_ID);
                }

                CurrentConnections.Add(connReport.Unit_ID, connReport);
            }
        }

        /// <summary>
        /// The uint id widens to the long dictionary key; a known unit's report is closed with
        /// End(true) and removed.
        /// </summary>
        public static void ConnectionEnded(uint Unit_Id)
        {
            lock (ConnectionsLock)
            if (CurrentConnections.ContainsKey(Unit_Id))
            {
                CurrentConnections[Unit_Id].End(true);
                CurrentConnections.Remove(Unit_Id);
            }
        }
    }
}
