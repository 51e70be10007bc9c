using System;
using Com.DeskMetrics;
using LanbeTro;
using Calbelia;
using Microsoft.Win32;

namespace GarlanixAnalytics
{
    /// <summary>
    /// Sends the program's own events (type "ui", "settings", "button_remap", ...) to the analytics
    /// cloud. Events are sent only while the user has opted in; the others are dropped.
    /// </summary>
    public static class UIToAnalytics
    {
        /// <summary>
        /// Null until first needed. The start value is the choice stored under the Analytics
        /// registry key (value "Enabled", "1" or "0", written by the installer and by the settings
        /// page); with no stored choice the user has not opted in.
        /// </summary>
        private static bool? _optedIn;

        /// <summary>
        /// Switches sending on (optIn true) or off. userChoice is true when the user changed the
        /// setting on the settings page.
        /// </summary>
        public static void OptInOut(bool optIn, bool userChoice)
        {
            GarlanixTracer.TraceInformation("[Analytics] OptInOut optIn:{0} userChoice:{1}", optIn, userChoice);
            _optedIn = optIn;
        }

        /// <summary>
        /// Sends one event of the type (the category) to the analytics cloud, if the user has
        /// opted in. The arguments go out as they are given; extra, when not null, goes out as
        /// its own JSON object.
        /// </summary>
        public static void AddEvent(string type, string name, string target = "", string source = "", string control = "", string additionalInfo = "", object extra = null)
        {
            GarlanixTracer.TraceInformation("[Analytics] AddEvent type:{0} name:{1}", type, name);

            if (!IsOptedIn())
            {
                return;
            }

            DeskMetricsClient.Instance.Send(type, new UIEvent
            {
                Name = name,
                Target = target,
                Source = source,
                Control = control,
                Additional_Info = additionalInfo,
                Extra = extra
            });
        }

        private static bool IsOptedIn()
        {
            if (_optedIn == null)
            {
                string enabled = null;
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.AnalyticsKey)))
                    {
                        enabled = key?.GetValue(@"Enabled") as string;
                    }
                }
                catch (Exception ex)
                {
                    GarlanixTracer.TraceError("[Analytics] Can't read the opt-in registry value: {0}", ex.Message);
                }
                _optedIn = enabled == "1";
            }
            return _optedIn.Value;
        }

        /// <summary>
        /// The event as sent: its property names are the report's keys.
        /// </summary>
        private class UIEvent
        {
            public string Name { get; set; }
            public string Target { get; set; }
            public string Source { get; set; }
            public string Control { get; set; }
            public string Additional_Info { get; set; }
            public object Extra { get; set; }
        }
    }
}
