// New object model for a collection of test connection information sent to the UI.
namespace FenleRix.Util
{
    /// <summary>
    /// unit_id ties the batch of host test results to the unit they belong to.
    /// </summary>
    public class FlowTestConnectionFrame : MessageDeviceBase
    {
        public uint unit_id;

        /// <summary>
        /// Entries are located by their host_index, not by their position in this array.
        /// </summary>
        public FlowTestConnectionObject[] hosts;
    }
}
