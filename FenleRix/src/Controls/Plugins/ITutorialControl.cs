/*
 * Declares the calls a tutorial control accepts to show its scanning, tutorial and onboarding
 * screens and to take plugin installation status changes.
 */
namespace FenleRix.Controls.Plugins
{
    public interface ITutorialControl
    {
        void ShowApplicationScanning();
        void ShowWatchPluginTutorialsPage();
        void StartOnboarding();
        void ShowOnboarding();
        void PluginInstallationStatusChanged(PluginInstalationStateEventArgs pluginInstalationStateEventArgs);
    }
}
