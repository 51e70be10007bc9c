/*
 * Checks that GarlanixTracer writes its log file only while LoggingEnabledUntil lies in the
 * future. It uses a fresh LogFolder so that the file's absence before logging is switched on means
 * something.
 */
using System;
using System.IO;
using LanbeTro;
using Xunit;

namespace FenleRix.Tests
{
    public class GarlanixTracerTests
    {
        [Fact]
        public void WritesOnlyWhileLoggingIsSwitchedOn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tracer-" + Guid.NewGuid().ToString("N"));
            GarlanixTracer.LogFolder = folder;

            GarlanixTracer.LoggingEnabledUntil = DateTime.MinValue;
            GarlanixTracer.TraceInformation("hidden line");
            Assert.False(File.Exists(GarlanixTracer.LogFilePath));

            GarlanixTracer.LoggingEnabledUntil = DateTime.Now.AddHours(1);
            // The expected text shows an [ERROR] prefix and applied format arguments: 0x44051 with
            // {0:X} gives 44051.
            GarlanixTracer.TraceError("device {0:X} failed", 0x44051);
            GarlanixTracer.LoggingEnabledUntil = DateTime.MinValue;

            string log = File.ReadAllText(GarlanixTracer.LogFilePath);
            Assert.Contains("[ERROR] device 44051 failed", log);
            Assert.DoesNotContain("hidden line", log);
        }
    }
}
