using System;
using System.Windows;
using FenleRix.Util.MgrToUiMessages;

namespace FenleRix.Models
{
    /// <summary>
    /// One edge link of a Flow host to another host, from the manager's Bridge. Setting
    /// SwitchEdge asks the screen arrangement to move the link to that side; Edge follows once
    /// it has moved.
    /// </summary>
    public class BridgeObject : DependencyObject
    {
        public static readonly DependencyProperty SwitchEdgeProperty =
            DependencyProperty.Register("SwitchEdge", typeof(Side), typeof(BridgeObject), new PropertyMetadata(Side.None));

        public BridgeObject()
        {
            Edge = Side.None;
        }

        public BridgeObject(Bridge bridge)
        {
            Side edge;
            // The manager names the edge in lower case ("left", "top", "right", "bottom").
            Edge = Enum.TryParse(bridge.edge, true, out edge) ? edge : Side.None;
            SwitchEdge = Edge;
            TargetHostIndex = bridge.target_host_index;
            OffsetStart = bridge.offset_start;
            OffsetEnd = bridge.offset_end;
            OffsetStartPercent = bridge.offset_start_percent;
            OffsetEndPercent = bridge.offset_end_percent;
            IsInterpolated = bridge.interpolated != 0;
        }

        public Side Edge { get; set; }

        public Side SwitchEdge
        {
            get { return (Side)GetValue(SwitchEdgeProperty); }
            set { SetValue(SwitchEdgeProperty, value); }
        }

        /// <summary>
        /// Zero-based index of the host this edge leads to.
        /// </summary>
        public uint TargetHostIndex { get; set; }
        public uint OffsetStart { get; set; }
        public uint OffsetEnd { get; set; }
        public uint OffsetStartPercent { get; set; }
        public uint OffsetEndPercent { get; set; }
        public bool IsInterpolated { get; set; }

        public Bridge ToBridge()
        {
            return new Bridge()
            {
                target_host_index = TargetHostIndex,
                edge = Edge.ToString().ToLowerInvariant(),
                offset_start = OffsetStart,
                offset_end = OffsetEnd,
                offset_start_percent = OffsetStartPercent,
                offset_end_percent = OffsetEndPercent,
                interpolated = IsInterpolated ? 1u : 0u
            };
        }
    }
}
