/*
 * Wraps three kernel32 calls that read the user's geographic settings: the nation GEOID, its
 * friendly name in the user's default locale, and the default LCID. IsJapanRegion compares the
 * nation id with the single constant in GEOID. Each call asks Windows again, and nothing is
 * stored.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FenleRix.Util
{
    public static class RegionHelper
    {
        #region Pinvoke APIs

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetUserGeoID(GeoClass geoClass);

        [DllImport("kernel32")]
        private static extern int GetUserDefaultLCID();

        [DllImport("kernel32")]
        private static extern int GetGeoInfo(int geoid, int geoType, StringBuilder lpGeoData, int cchData,
            int langid);

        #endregion

        #region Public Methods

        public static string GetMachineLocation()
        {
            const int GEO_FRIENDLYNAME = 0x00000008;

            int nGeoId = GetUserGeoID(GeoClass.Nation);
            // The user's default LCID is passed as the language in which the name is returned.
            int nLCID = GetUserDefaultLCID();

            // The name is written into a 100-character buffer whose capacity is passed as its
            // size. The result is trimmed of surrounding whitespace.
            var sbBuffer = new StringBuilder(100);
            GetGeoInfo(nGeoId, GEO_FRIENDLYNAME, sbBuffer, sbBuffer.Capacity, nLCID);

            return sbBuffer.ToString().Trim();
        }

        public static int GetDefaultLCID()
        {
            return GetUserDefaultLCID();
        }

        public static int GetUserGeoId()
        {
            return GetUserGeoID(GeoClass.Nation);
        }

        public static bool IsJapanRegion()
        {
            return GetUserGeoId() == GEOID.GEO_ID_JAPAN;
        }

        #endregion
 
        #region Nested Enum

        private enum GeoClass
        {
            Nation = 16,
            Region = 14
        }

        #endregion
    }

    /// <summary>
    /// Windows geographical location ids (GEOID) the program checks for.
    /// </summary>
    public static class GEOID
    {
        public const int GEO_ID_JAPAN = 122;
    }
}
