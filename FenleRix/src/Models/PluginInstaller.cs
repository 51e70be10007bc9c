/*
 * Enums for the level a plugin installer runs at and for each plugin's onboarding status.
 */
namespace FenleRix.Models
{
    public enum PluginInstallerLevel
    {
        NONE,
        ADMIN,
        NON_ADMIN
    };

    public enum PluginOnboardingStates
    {
        NONE,
        FOUND,
        INSTALLING,
        INSTALLED,
        ERROR,
        WATCH_TUTORIAL,
        EXISTING,
        NOT_FOUND,
        DEPRECATED,
        UNAVAILABLE
    }
}
