/*
 * Holds the onboarding texts for one device, identified by device id and extended id. Each text is
 * read through a property that returns a fixed key string when the stored text is null, empty or
 * only whitespace, so callers never get a blank value.
 */
namespace FenleRix.Models
{
    public class OnBoardingDeviceResourceHelper
    {
        public uint DeviceId;
        public uint DeviceExtendedId;
        private string _onboardingWelcome;
        private string _onboardingSearchDescription;
        private string _onboardingDoneDescription;

        public OnBoardingDeviceResourceHelper(uint deviceId, uint deviceExtendedId, string onboardingWelcome, string onboardingSearchDescription, string onboardingDoneDescription)
        {
            DeviceId = deviceId;
            DeviceExtendedId = deviceExtendedId;
            _onboardingWelcome = onboardingWelcome;
            _onboardingSearchDescription = onboardingSearchDescription;
            _onboardingDoneDescription = onboardingDoneDescription;
        }

        /// <summary>
        /// A whitespace-only welcome counts as missing, so the fallback string is returned rather
        /// than a blank text.
        /// </summary>
        public string OnboardingWelcome => !string.IsNullOrWhiteSpace(_onboardingWelcome) ? _onboardingWelcome : "Herzog:OnboardingWelcome";

        public string OnboardingSearchDescription => !string.IsNullOrWhiteSpace(_onboardingSearchDescription)
            ? _onboardingSearchDescription
            : "Herzog:OnboardingSearchDescription";

        public string OnboardingDoneDescription => !string.IsNullOrWhiteSpace(_onboardingDoneDescription)
            ? _onboardingDoneDescription
            : "Herzog:OnboardingDoneDescription";
    }
}
