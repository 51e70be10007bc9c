/*
 * Plain message classes for JSON serialization: every message carries an id, and device messages
 * add a device id plus receiver and slot strings.
 */
using System;
using Newtonsoft.Json;

namespace FenleRix.Util
{
    public class MessageBase:Object
    {
        public UInt32 id;
        public MessageBase() { }
    }

    public class MessageDeviceBase:MessageBase
    {
        [JsonProperty("device_id")]
        public UInt32 device_id;
        public string parent_receiver_id;
        public string slot_number;
        public MessageDeviceBase()
        {
        }

    }
}
