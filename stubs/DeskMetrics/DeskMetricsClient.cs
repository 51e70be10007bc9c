// Stand-in for the analytics cloud's client library (Com.DeskMetrics), which no registry serves.
// Instead of sending each event to the cloud, it appends it to a local file: one JSON line a
// sent event, holding its category and the event object's JSON. The file's folder is a setting
// (EventsFolder; the environment variable DESKMETRICS_EVENTS_FOLDER sets its start value).
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.DeskMetrics
{
    /// <summary>
    /// Records the analytics events that the program sends.
    /// </summary>
    public class DeskMetricsClient
    {
        private static readonly Lazy<DeskMetricsClient> _instance = new Lazy<DeskMetricsClient>(() => new DeskMetricsClient());
        private readonly object _lock = new object();

        public static DeskMetricsClient Instance => _instance.Value;

        /// <summary>
        /// Folder of the events file.
        /// </summary>
        public string EventsFolder { get; set; } =
            Environment.GetEnvironmentVariable("DESKMETRICS_EVENTS_FOLDER")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DeskMetrics");

        public string EventsFile => Path.Combine(EventsFolder, "events.jsonl");

        /// <summary>
        /// Records one event of the category.
        /// </summary>
        public void Send(string category, object evt)
        {
            var line = new JObject
            {
                ["category"] = category,
                ["event"] = evt == null ? JValue.CreateNull() : JToken.FromObject(evt),
            };
            lock (_lock)
            {
                Directory.CreateDirectory(EventsFolder);
                File.AppendAllText(EventsFile, line.ToString(Formatting.None) + Environment.NewLine);
            }
        }
    }
}
