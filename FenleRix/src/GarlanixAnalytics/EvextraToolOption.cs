using Newtonsoft.Json;

namespace GarlanixAnalytics
{
    /// <summary>
    /// One option of a plugin tool and whether it is on, as reported with a crown event.
    /// </summary>
    public class EvextraToolOption
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }
    }

    /// <summary>
    /// A device's plugin tool options, sent as the JSON text of a crown event's extra information.
    /// </summary>
    public class EvextraToolOptionClass
    {
        public uint Ext_id { get; set; }

        public EvextraToolOption[] EvextraToolOptions { get; set; }

        public static string ToJson(EvextraToolOptionClass toolOptions)
        {
            return JsonConvert.SerializeObject(toolOptions);
        }
    }
}
