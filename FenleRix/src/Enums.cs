/*
 * Collects app-wide value sets: profile item kinds, dialog button and modal kinds, onboarding
 * tutorials and installer states, platform and host types, update kinds, plus a keyboard hook
 * record. ModalTypes and OnboardingTutorials are the argument types of ICoreUI.ShowModal and
 * ICoreUI.MainWindow_ShowOnboarding.
 */
namespace FenleRix
{
    public enum AppProfileItemType
    {
        Default = 0,
        Add = 1,
        Custom = 2,
    }

    public enum ButtonTypes
    {
        None = 0,
        Cancel = 1,
        Continue = 2,
        Skip = 3,
        Ok = 4,
        LearnMore = 5,
        ConfigureNow = 6,
        Download = 7,
        Dismiss = 8,
        AddDvice = 9,
        Install = 10,
        LaunchOptionsPlus = 11,
    }

    public enum DeviceNavDestinations
    {
        None = 0,
        Onboarding = 1,
    }

    public enum DownloadBoltIcons
    {
        GarlanixBolt = 0,
        GarlanixUnifying = 1,
    }

    /// <summary>
    /// Feature1815Platforms and Feature4351Platforms agree on 0 to 7, so a value from one reads as
    /// the same platform in the other; only Feature4351Platforms names 8 and 9.
    /// </summary>
    public enum Feature1815Platforms
    {
        Unknown = 0,
        Windows = 1,
        WinEmb = 2,
        Linux = 3,
        Chrome = 4,
        Android = 5,
        MacOS = 6,
        IOS = 7,
    }

    public enum Feature4351Platforms
    {
        Unknown = 0,
        Windows = 1,
        WinEmb = 2,
        Linux = 3,
        Chrome = 4,
        Android = 5,
        MacOS = 6,
        IOS = 7,
        WEBOS = 8,
        Tizen = 9,
    }

    public enum HostInfoHostTypes
    {
        /// <summary>
        /// Unset (0) is what an unassigned field holds, and it stays distinct from Unknown (1).
        /// </summary>
        Unset = 0,
        Unknown = 1,
        Windows = 2,
        Win7 = 3,
        Win8 = 4,
        Win10 = 5,
        MacOS = 6,
        Mac107 = 7,
        Mac108 = 8,
        Mac109 = 9,
    }

    /// <summary>
    /// Matches the Win32 low-level keyboard hook record field by field. A C# struct keeps
    /// sequential layout by default, so any reading of native data into it depends on this field
    /// order staying as declared.
    /// </summary>
    public struct KBDLLHOOKSTRUCT
    {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public int dwExtraInfo;
    }

    /// <summary>
    /// Numbered 0 to 26 without gaps; None (0) is the default.
    /// </summary>
    public enum ModalTypes
    {
        None = 0,
        RestoreDefaults = 1,
        GenericMessage = 2,
        InstallUpdates = 3,
        InteractiveUpdates = 4,
        LaterInstallUpdates = 5,
        OkayMessage = 6,
        RelaunchUI = 7,
        CrosslinkDevices = 8,
        ClearHostChannel = 9,
        UnknownFeatures = 10,
        AppProfileDelete = 11,
        RemoveFlowHost = 12,
        RestoreFlowDefaults = 13,
        EnableDeveloperMode = 14,
        DisableDeveloperMode = 15,
        Login = 16,
        ApplyTaskToAllProfiles = 17,
        UseGlobalPointAndScrollSettings = 18,
        UseAppSpecificPointAndScrollSettings = 19,
        HorizontalScrollWarning = 20,
        HorizontalScrollEnableDisable = 21,
        KirosWarning = 22,
        KirosAvailable = 23,
        DownloadBolt = 24,
        KirosNPICrosslinkDevices = 25,
        KirosReleaseAvailable = 26,
    }

    public enum OnboardingTutorials
    {
        None = 0,
        Craft = 1,
        Flow = 2,
        FlowDisabled = 3,
        GeneralDevices = 4,
        DuoLink = 5,
        GeneralPlugin = 6,
        SSO = 7,
    }

    /// <summary>
    /// CLOSED is 0, so a new or reset state variable starts closed; the other names run from 1 to 9
    /// in listing order.
    /// </summary>
    public enum PluginOnboardingInstallerStates
    {
        CLOSED = 0,
        WELCOME = 1,
        HTML_ONBOARDING = 2,
        SCANNING = 3,
        FOUND_PLUGINS = 4,
        INSTALLING_PLUGINS = 5,
        PROBLEMS_INSTALLING_PLUGINS = 6,
        INSTALATION_FINISHED = 7,
        WATCH_PLUGIN_TUTORIALS = 8,
        ALL_DONE = 9,
    }

    public enum UpdateTypes
    {
        None = 0,
        Manual = 1,
        Video = 2,
    }
}
