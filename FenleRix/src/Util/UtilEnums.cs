/*
 * Value sets for click kinds, configurable action options and conflicting task kinds.
 */
namespace FenleRix.Util
{
    /// <summary>
    /// Starts at 1, so default(ClickTypes), which is 0, has no name and matches no member.
    /// </summary>
    public enum ClickTypes
    {
        SingleClick = 1,
        DoubleClick = 2,
        TripleClick = 3,
        RightClick = 4,
        MiddleClick = 5,
    }

    public enum ConfigurableOptions
    {
        None = 0,
        KeySelect = 1,
        WebLaunch = 2,
        FileLaunch = 3,
        FolderLaunch = 4,
        DpiAdjustment = 5,
        DpiShift = 6,
        EasySwitch = 7,
        TiltLeftSpeed = 8,
        TiltRightSpeed = 9,
        AdvancedClick = 10,
        ModifierKeys = 11,
        LeftRightKeystroke = 12,
        CrownCustomActions = 13,
        Emoji = 14,
        EmojiWeChat = 15,
    }

    public enum ConflictTasks
    {
        None = 0,
        GestureTask = 1,
        DPISwitchTask = 2,
        ModifiersTask = 3,
        PluginPanTask = 4,
    }
}
