using Microsoft.Win32;
using System.Collections.Generic;
using System.Globalization;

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

        /// <summary>
        /// The DPI shift choices as MainWindow.SetActiveDpiChannel stores them, by value name (the
        /// device id in hex, with "_" and the profile guid for an app profile, e.g. "44051"): each
        /// value is "feature:control:gesture:channel:value", with ":duolink" when a channel is set,
        /// feature and control in hex, e.g. "2201:52::1:800:0". A value that does not read so is left out.
        /// </summary>
        public static Dictionary<string, DpiShiftTracking> ReadStored()
        {
            Dictionary<string, DpiShiftTracking> stored = new Dictionary<string, DpiShiftTracking>();
            using (RegistryKey key = Calbelia.RegistryUserKeys.GetRegistryKey(Calbelia.RegistryUserKeys.RegistryKeyId.DPIShift))
            {
                foreach (string name in key == null ? new string[0] : key.GetValueNames())
                {
                    string[] f = (key.GetValue(name) as string ?? string.Empty).Split(':');
                    uint fetId, conId, chnId;
                    int val, isDuolink = 0;
                    if (f.Length >= 5 && uint.TryParse(f[0], NumberStyles.HexNumber, null, out fetId) && uint.TryParse(f[1], NumberStyles.HexNumber, null, out conId)
                        && uint.TryParse(f[3], out chnId) && int.TryParse(f[4], out val) && (f.Length == 5 || int.TryParse(f[5], out isDuolink)))
                    {
                        stored[name] = new DpiShiftTracking(fetId, conId, f[2], chnId, val, isDuolink);
                    }
                }
            }
            return stored;
        }
    }
}
