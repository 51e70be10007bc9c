namespace FenleRix.Models
{
    public class DpiShiftTracking
    {
        public uint FeatureId;
        public uint ControlId;
        public string ActionId;
        public uint ChannelId;
        public int Value;
        public bool IsDuolink;

        public DpiShiftTracking(uint fetId, uint conId, string gesId, uint chnId, int val, int isDuolink)
        {
            FeatureId = fetId;
            ControlId = conId;
            ActionId = gesId;
            ChannelId = chnId;
            Value = val;
            // Only an exact 1 sets the flag; 0, 2 or any negative value all leave IsDuolink false.
            IsDuolink = isDuolink == 1;
        }
    }
}
