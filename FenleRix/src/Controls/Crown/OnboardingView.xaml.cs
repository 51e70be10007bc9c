/*
 * Defines the ordered states of a crown tutorial flow, from closed through scanning, plugin
 * installation and completion.
 */
using System.Windows.Controls;

namespace FenleRix.Controls.Crown
{
    public enum CrownTutorialStates
    {
        CLOSED,
        WELCOME,
        HTML_ONBOARDING,
        SCANNING,
        FOUND_PLUGINS,
        INSTALLING_PLUGINS,
        PROBLEMS_INSTALLING_PLUGINS,
        INSTALATION_FINISHED,
        WATCH_PLUGIN_TUTORIALS,
        ALL_DONE
    }
}
