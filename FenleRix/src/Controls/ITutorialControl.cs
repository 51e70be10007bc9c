/*
 * Contract for controls that start onboarding and show scanning or plugin-tutorial pages.
 */
namespace FenleRix.Controls
{
    public interface ITutorialControl
    {
        void ShowApplicationScanning();
        void ShowWatchPluginTutorialsPage();
        void StartOnboarding();
    }
}
