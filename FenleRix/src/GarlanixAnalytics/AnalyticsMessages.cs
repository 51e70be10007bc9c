using System;
using System.Collections.Generic;
using System.Linq;

namespace GarlanixAnalytics.AnalyticsMessages
{
    /// <summary>
    /// Extra information of a "mouse_sensitivity" event: the other pointer speed channel and its
    /// value. Property names are the JSON keys.
    /// </summary>
    public class MouseSensitivityInfo
    {
        public string category { get; set; }

        public string value { get; set; }

        public MouseSensitivityInfo(string category, string value)
        {
            this.category = category;
            this.value = value;
        }
    }

    /// <summary>
    /// Extra information of an "application_profile_added" event: the application's path.
    /// </summary>
    public class BasicAppInfo
    {
        public string app_path { get; set; }

        public BasicAppInfo(string appPath)
        {
            app_path = appPath;
        }
    }

    /// <summary>
    /// Extra information of an "sso_restore_settings" event: each restored application as
    /// (name, type, result).
    /// </summary>
    public class RestoreAppInfo
    {
        public List<RestoredApp> apps { get; set; }

        public RestoreAppInfo(List<Tuple<string, string, string>> restoredApps)
        {
            apps = restoredApps.Select(a => new RestoredApp { name = a.Item1, type = a.Item2, result = a.Item3 }).ToList();
        }

        public class RestoredApp
        {
            public string name { get; set; }

            public string type { get; set; }

            public string result { get; set; }
        }
    }
}
