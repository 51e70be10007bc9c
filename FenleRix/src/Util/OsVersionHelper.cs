/*
 * Reports the running Windows version and bitness from Environment.OSVersion and the processor
 * environment variables. It offers a display string such as "Windows 7 Service Pack 1 64-bit", a
 * number for comparisons, and 32 or 64. The friendly string calls the architecture check to build
 * its suffix, and the other two methods stand alone. Nothing is cached, so each call reads the
 * environment again.
 */
using System;

namespace FenleRix.Util
{
    public static class OsVersionHelper
    {
        /// <summary>
        /// The function determines whether the current operating system is a 
        /// 32-bit or 64-bit system.
        /// </summary>
        /// <returns>Returns the result only if it could be successfully assessed, 
        /// otherwise 32 by default </returns>
        public static int getOSArchitecture()
        {
            // PROCESSOR_ARCHITEW6432 is set only for a 32-bit process on 64-bit Windows, so
            // reading it first reports the system rather than the process; otherwise
            // PROCESSOR_ARCHITECTURE is used.
            string EnvVariables = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            if (String.IsNullOrEmpty(EnvVariables))
                EnvVariables = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // Compares up to the first three characters ignoring case. "x86" or "X86" gives 32,
            // any other non-empty value such as "AMD64" gives 64, and both variables empty gives
            // 32.
            if (!String.IsNullOrEmpty(EnvVariables) && (String.Compare(EnvVariables, 0,
                "x86", 0, 3, true) != 0))
            {
                return 64;
            }
            return 32;
        }

        /// <summary>
        /// Returns an empty string, with no bitness suffix, for any platform or version not listed
        /// below.
        /// </summary>
        public static String getFriendlyOsVersion()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            Version osVersion = osInfo.Version;
            String sOsVersion = "";

            if (osInfo.Platform == PlatformID.Win32Windows)
            {
                // Test for the Windows 95 product family.
                switch (osVersion.Minor)
                {
                    case 0:
                        sOsVersion = "95";
                        break;
                    case 10:
                        if (osVersion.Revision.ToString() == "2222A")
                            sOsVersion = "98SE";
                        else
                            sOsVersion = "98";
                        break;
                    case 90:
                        sOsVersion = "Me";
                        break;
                }
            }
            else if (osInfo.Platform == PlatformID.Win32NT)
            {
                // Test for the Windows NT product family.
                switch (osVersion.Major)
                {
                    case 3:
                        sOsVersion = "NT 3.51";
                        break;
                    case 4:
                        sOsVersion = "NT 4.0";
                        break;
                    // NT 5.0 becomes 2000 and any other 5.x becomes XP. For 6.x, minors 0 to 3 map
                    // to Vista, 7, 8 and 8.1, and other minors stay empty.
                    case 5:
                        if (osVersion.Minor == 0)
                            sOsVersion = "2000";
                        else
                            sOsVersion = "XP";
                        break;
                    case 6:
                        if (osVersion.Minor == 0)
                            sOsVersion = "Vista";
                        else if (osVersion.Minor == 1)
                            sOsVersion = "7";
                        else if (osVersion.Minor == 2)
                            sOsVersion = "8";
                        else if (osVersion.Minor == 3)
                            sOsVersion = "8.1";
                        break;
                    case 10:
                        if (osVersion.Minor == 0)
                            sOsVersion = "10";
                        break;
                }
            }
            // For NT 6.1 with ServicePack "Service Pack 1" on a 64-bit system this builds "Windows
            // 7 Service Pack 1 64-bit". An empty ServicePack adds nothing.
            if (sOsVersion != "")
            {
                sOsVersion = "Windows " + sOsVersion;
                if (osInfo.ServicePack != "")
                {
                    // Append Service Pack version.
                    sOsVersion = sOsVersion + " " + osInfo.ServicePack;
                }


                sOsVersion = sOsVersion + " " + getOSArchitecture().ToString() + "-bit";

            }
            return sOsVersion;
        }

        /// <summary>
        /// Returns a number that grows with each release, so callers can compare with &lt; or
        /// &gt;=. 2000 is 5, any other 5.x is 5.1 and Vista is 6; 6.1, 6.2 and 6.3 become 7, 8 and
        /// 8.1, and 10.0 is 10. Win9x, other platforms and unlisted versions give -1.
        /// </summary>
        public static double getDoubleOsVersion()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            Version osVersion = osInfo.Version;

            //Insert a default double flag that indicates that the major version was not found
            double doubleOsVersion = -1;

            // get major and minor version
            if (osInfo.Platform == PlatformID.Win32Windows)
            {
            }
            else if (osInfo.Platform == PlatformID.Win32NT)
            {
                // Test for the Windows NT product family.
                switch (osVersion.Major)
                {
                    case 3:
                        return 3;
                    case 4:
                        return 4;
                    case 5:
                        if (osVersion.Minor == 0)
                        {
                            return 5;
                        }
                        else
                        {
                            return 5.1;
                        }
                    case 6:
                        if (osVersion.Minor == 0)
                        {
                            return 6;
                        }
                        else if (osVersion.Minor == 1)
                        {
                            return 7;
                        }
                        else if (osVersion.Minor == 2)
                        {
                            return 8;
                        }
                        else if (osVersion.Minor == 3)
                        {
                            return 8.1;
                        }
                        break;
                    case 10:
                        if (osVersion.Minor == 0)
                        {
                            return 10;
                        }
                        break;
                }
            }
            return doubleOsVersion;
        }

    }
}
