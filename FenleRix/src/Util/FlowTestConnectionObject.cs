// New object model for test connection information sent to the UI.
namespace FenleRix.Util
{
    /// <summary>
    /// One entry per host under test; the UI maps each result onto a button by host_index.
    /// </summary>
    public class FlowTestConnectionObject
    {
        // A zero-indexed value used for assigning connection test results to the correct button in the UI.
        public uint host_index;

        // A string field containing the IP address under test.
        public string host;

        /// <summary>
        /// Parameterless constructor left in place so the message can be built field by field when
        /// the frame is read.
        /// </summary>
        public FlowTestConnectionObject() { }
    }
}
