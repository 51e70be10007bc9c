using System.Globalization;

namespace LanbeTro
{
    /// <summary>
    /// The codes of one UI culture: "fr-CA" gives LanguageCode "fr", CultureCode "ca" and
    /// FullNameCode "fr-CA". A neutral culture ("fr") has an empty CultureCode and FullNameCode
    /// "fr".
    /// </summary>
    public class CultureObject
    {
        public string LanguageCode { get; private set; }

        public string CultureCode { get; private set; }

        public string FullNameCode { get; private set; }

        public CultureObject(CultureInfo culture)
        {
            LanguageCode = culture.TwoLetterISOLanguageName;
            CultureCode = string.Empty;

            if (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture))
            {
                CultureCode = new RegionInfo(culture.Name).TwoLetterISORegionName.ToLowerInvariant();
            }

            FullNameCode = string.IsNullOrEmpty(CultureCode) ? LanguageCode : LanguageCode + "-" + CultureCode.ToUpperInvariant();
        }
    }

    /// <summary>
    /// Gives the codes of the user's UI culture.
    /// </summary>
    public sealed class CultureHelper
    {
        private static readonly CultureHelper _instance = new CultureHelper();

        public static CultureHelper Instance { get { return _instance; } }

        private CultureHelper() { }

        /// <summary>
        /// Read on each use, so it follows a change of the thread's UI culture.
        /// </summary>
        public CultureObject CultureObject
        {
            get { return new CultureObject(CultureInfo.CurrentUICulture); }
        }
    }
}
