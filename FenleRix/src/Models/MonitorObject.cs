/*
 * Copies one monitor's size and work-area offsets out of the manager's FlowMonitor record;
 * ToMonitor builds a fresh record holding the same four values.
 */
using FenleRix.Util.MgrToUiMessages;

namespace FenleRix.Models
{
    /// <summary>
    /// One monitor of a Flow host, from the manager's FlowMonitor.
    /// </summary>
    public class MonitorObject
    {
        /// <summary>
        /// The record must not be null, since its fields are read without a check.
        /// </summary>
        public MonitorObject(FlowMonitor monitor)
        {
            Width = monitor.width;
            Height = monitor.height;
            WorkOffsetX = monitor.work_offset_x;
            WorkOffsetY = monitor.work_offset_y;
        }

        public uint Width { get; set; }
        public uint Height { get; set; }
        public uint WorkOffsetX { get; set; }
        public uint WorkOffsetY { get; set; }

        public FlowMonitor ToMonitor()
        {
            return new FlowMonitor() { width = Width, height = Height, work_offset_x = WorkOffsetX, work_offset_y = WorkOffsetY };
        }
    }
}
