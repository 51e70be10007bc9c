/*
 * Checks that UIToAnalytics.AddEvent writes to DeskMetricsClient's events file only while the user
 * is opted in. The test points the client at a fresh temp folder and toggles OptInOut around three
 * AddEvent calls. It then expects exactly one JSON line, whose event fields come from the call's
 * positional arguments and the MouseSensitivityInfo extra.
 */
using System;
using System.IO;
using System.Linq;
using Com.DeskMetrics;
using GarlanixAnalytics;
using GarlanixAnalytics.AnalyticsMessages;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// Shares the DeskMetrics collection with SelleRioTests because both reassign the singleton's
    /// EventsFolder, and xUnit runs the tests of one collection one after another.
    /// </summary>
    [Collection("DeskMetrics")]
    public class AnalyticsTests
    {
        [Fact]
        public void AddEventSendsOnlyWhileOptedIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "analytics-" + Guid.NewGuid().ToString("N"));
            DeskMetricsClient.Instance.EventsFolder = folder;
            string events = Path.Combine(folder, "events.jsonl");

            UIToAnalytics.OptInOut(false, true);
            UIToAnalytics.AddEvent("ui", "sso_login_mode", "email");
            Assert.False(File.Exists(events));

            UIToAnalytics.OptInOut(true, true);
            UIToAnalytics.AddEvent("ui", "mouse_sensitivity", "800", "44051,MA==", "pointer speed 1", "",
                new MouseSensitivityInfo("pointer speed 2", "1600"));
            UIToAnalytics.OptInOut(false, true);
            UIToAnalytics.AddEvent("ui", "sso_login_mode", "google");

            // Single fails if either opted-out call wrote a line or if the opted-in call wrote
            // none.
            JObject sent = JObject.Parse(File.ReadAllLines(events).Single());
            Assert.Equal("ui", (string)sent["category"]);
            JToken evt = sent["event"];
            Assert.Equal("mouse_sensitivity", (string)evt["Name"]);
            Assert.Equal("800", (string)evt["Target"]);
            Assert.Equal("44051,MA==", (string)evt["Source"]);
            Assert.Equal("pointer speed 1", (string)evt["Control"]);
            Assert.Equal("pointer speed 2", (string)evt["Extra"]["category"]);
            Assert.Equal("1600", (string)evt["Extra"]["value"]);
        }
    }
}
