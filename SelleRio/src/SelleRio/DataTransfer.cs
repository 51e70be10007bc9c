/*
 * Follows clipboard transfers by transfer id, adding up received bytes, and sends one Paste_Report
 * event with the rounded duration in seconds when a transfer completes or is reported ended.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AnalyticsPipeMessages;
using Com.DeskMetrics;

namespace SelleRio
{
    public static class DataTransfer
    {
        public static Dictionary<string, TransferData> FileTransfers = new Dictionary<string, TransferData>();

        /// <summary>
        /// Duplicate ids are ignored. A count of 0 is stored as -1, meaning the number of files is
        /// unknown.
        /// </summary>
        public static void NewTransfer(NewClipboardData data)
        {
            if (!FileTransfers.Keys.Contains(data.transfer_id))
                FileTransfers.Add(data.transfer_id, new TransferData(data.count == 0 ? -1 : data.count, data.source_host_id));
        }

        public static void DataReceived(ClipboardDataReceived data)
        {
            if (FileTransfers.ContainsKey(data.transfer_id))
            {
                // With an unknown count, bytes only accumulate and the report waits for
                // ReportTransferEnded or a file count.
                if(FileTransfers[data.transfer_id].Count == -1)
                {
                    FileTransfers[data.transfer_id].Transferred_Bytes += data.size;
                }
                else
                {
                    // Each received item uses up one of the count; once it drops below 1 the
                    // report is sent as not cancelled and the entry removed. Example: a count of 2
                    // is finished by the second DataReceived.
                    FileTransfers[data.transfer_id].Count -= 1;
                    FileTransfers[data.transfer_id].Transferred_Bytes += data.size;

                    if (FileTransfers[data.transfer_id].Count < 1)
                    {
                        SendOffReport(new CopyPasteEvent(false, Math.Round((float)(DateTime.Now - FileTransfers[data.transfer_id].StartTime).TotalSeconds), FileTransfers[data.transfer_id].Transferred_Bytes, FileTransfers[data.transfer_id].Source_Host_ID));
                        FileTransfers.Remove(data.transfer_id);
                    }
                }

            }

        }

        /// <summary>
        /// Overwrites the count, which also moves a -1 entry into counted mode.
        /// </summary>
        public static void NumFilesReport(ClipboardReportNumFiles data)
        {
            if (FileTransfers.ContainsKey(data.transfer_id))
                FileTransfers[data.transfer_id].Count = data.file_count;
        }

        public static void ReportTransferEnded(ClipboardDataEnded data)
        {
            if (FileTransfers.ContainsKey(data.transfer_id))
            {
                SendOffReport(new CopyPasteEvent(data.cancelled, Math.Round((float)(DateTime.Now - FileTransfers[data.transfer_id].StartTime).TotalSeconds), FileTransfers[data.transfer_id].Transferred_Bytes, FileTransfers[data.transfer_id].Source_Host_ID));
                FileTransfers.Remove(data.transfer_id);
            }
        }

        public static void SendOffReport(CopyPasteEvent cpEvent)
        {
            NamedPipeMgrToAnalyticsService.SendEventToDeskMetrics("Paste_Report", cpEvent);
        }
    }
}
