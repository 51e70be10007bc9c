/*
 * Supplies the fixed strings and small lookup tables that analytics reports use, plus helpers that
 * turn device data into report values. Most members are string constants grouped by event type,
 * event name, button, modal and setting. Each lookup helper maps a raw key through one of the
 * private dictionaries: a setting key with an on/off suffix, a feature number, a gesture id or a
 * plugin state. On a miss the helper logs through GarlanixTracer and returns the key itself, so
 * the report carries the raw key instead. GetUDID builds a device identifier from the device id
 * and a unit id, reading the unit id from a per-user registry cache when none is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using LanbeTro;
using LanbeTro.Helpers;
using Microsoft.Win32;

namespace FenleRix.Util
{
    /// <summary>
    /// Static, with no setup needed before use. The private dictionaries are only read by the
    /// methods here, never modified after their initializers run. GetUDID is an extension method,
    /// so it can be called as someId.GetUDID().
    /// </summary>
    public static class AnalyticsStrings
    {
        #region Event Type Strings
        public const string PARAMS_APP_NAME = "CaltaNex";
        /// <summary>
        /// Event type values. Changing any of them changes the text that every report of that type
        /// carries.
        /// </summary>
        public const string EVENT_TYPE_UI = "ui";
        public const string EVENT_TYPE_EXTERNAL_LINK = "external_web_link_opened";
        public const string EVENT_TYPE_ACTION = "action";
        public const string EVENT_TYPE_STATUS = "status";
        public const string EVENT_TYPE_SETTING = "settings";
        public const string EVENT_TYPE_APP = "app";
        public const string EVENT_TYPE_DEVICE = "device";
        #endregion

        #region Event Names

        /// <summary>
        /// Event names for window, pane, modal, tab and button activity. EVENT_STRING_ENABLED and
        /// EVENT_STRING_DISABLED sit in this block although their prefix differs.
        /// </summary>
        public const string EVENT_NAME_OPEN = "open";
        public const string EVENT_NAME_EXIT = "exit";
        public const string EVENT_NAME_CLOSE = "close";
        public const string EVENT_STRING_ENABLED = "enabled";
        public const string EVENT_STRING_DISABLED = "disabled";
        public const string EVENT_NAME_MODAL = "modal";
        public const string EVENT_NAME_OPEN_WINDOW = "open_window";
        public const string EVENT_NAME_CLOSE_WINDOW = "close_window";
        public const string EVENT_NAME_OPEN_PANE = "open_pane";
        public const string EVENT_NAME_CLOSE_PANE = "close_pane";
        public const string EVENT_NAME_BUTTON_CLICK = "button_click";
        public const string EVENT_NAME_TAB_CHANGE = "tab_change";

        public const string EVENT_NAME_EXTERNAL_HELP  = "external_help_click";
        #endregion

        #region Buttons
        /// <summary>
        /// Button identifiers. Several values repeat values used elsewhere. BUTTON_ADD_DEVICES and
        /// MODAL_ADD_DEVICES are both "add_devices", and BUTTON_ADD_UNIFYING_DEVICE equals
        /// MODAL_ADD_UNIFYING_DEVICE. A reported value alone therefore does not show which constant
        /// produced it.
        /// </summary>
        public const string BUTTON_CHECK_FOR_UPDATES = "check_for_updates";
        public const string BUTTON_ADD_APPLICATION_PROFILE = "add_application_profile";
        public const string BUTTON_RESTORE_DEFAULTS_CANCEL = "restore_defaults_cancel";
        public const string BUTTON_RESTORE_DEFAULTS_CONTINUE = "restore_defaults_continue";
        public const string BUTTON_ADD_FLOW_HOST = "add_flow_host";
        public const string BUTTON_REMOVE_FLOW_HOST = "remove_flow_host";
        public const string BUTTON_REMOVE_FLOW_HOST_CANCEL = "remove_flow_host_cancel";
        public const string BUTTON_REMOVE_FLOW_HOST_CONTINUE = "remove_flow_host_continue";
        public const string BUTTON_FLOW_RESTORE_DEFAULTS = "flow_restore_defaults";
        public const string BUTTON_FLOW_RESTORE_DEFAULTS_CONTINUE = "flow_restore_defaults_continue";
        public const string BUTTON_FLOW_RESTORE_DEFAULTS_CANCEL = "flow_restore_defaults_cancel";
        public const string BUTTON_RESTORE_DEFAULTS = "restore_defaults";
        public const string BUTTON_MORE = "more";
        public const string BUTTON_OK = "ok";
        public const string BUTTON_CANCEL = "cancel";
        public const string BUTTON_ON = "on";
        public const string BUTTON_OFF = "off";
        public const string BUTTON_WATCH_TUTORIALS = "watch_tutorials";
        public const string BUTTON_ADD_DEVICES = "add_devices";
        public const string BUTTON_ADD_UNIFYING_DEVICE = "add_unifying_device";
        public const string BUTTON_ADD_UNIFYING_CANCEL = "add_unifying_device_cancel";
        public const string BUTTON_ADVANCED_UNIFYING_APP = "advanced_unifying_app";
        public const string BUTTON_GARLANIX_BOLT_APP = "garlanix_bolt_app";
        public const string BUTTON_ADD_BLUETOOTH_DEVICE = "add_bluetooth_device";
        public const string BUTTON_SMARTSHIFT_LEARNMORE = "smartshift_learn_more";
        public const string BUTTON_GESTURES_LEARNMORE = "gestures_learn_more";
        /// <summary>
        /// The names of this and the next constant do not follow their values.
        /// BUTTON_DJ_FAILED_TRY_AGAIN reports "add_unifying_try_again", and reports carry only the
        /// value.
        /// </summary>
        public const string BUTTON_DJ_FAILED_TRY_AGAIN = "add_unifying_try_again";
        public const string BUTTON_DJ_TOO_MANY_DEVICES_CONTINUE = "too_many_devices_continue";
        public const string BUTTON_PLUGIN_INSTALL = "plugin_install";
        public const string BUTTON_PLUGIN_CANCEL = "plugin_cancel";
        public const string BUTTON_PLUGIN_CONTINUE = "plugin_continue";
        public const string BUTTON_PLUGIN_NOTHANKS_INSTALL = "plugin_nothanks_install";
        public const string BUTTON_PLUGIN_INSTALL_TRYAGAIN = "plugin_install_tryagain";
        public const string BUTTON_PLUGIN_CONTINUE_WITHOUT_INSTALLING = "plugin_continue_without_installing";

        #endregion

        #region Modals
        /// <summary>
        /// Modal identifiers. MODAL_REMOVE_FLOW_HOST shares its value with BUTTON_REMOVE_FLOW_HOST,
        /// and MODAL_DJ_FAILED reports "add_unifying_failed".
        /// </summary>
        public const string MODAL_ADD_DEVICES = "add_devices";
        public const string MODAL_ADD_UNIFYING_DEVICE = "add_unifying_device";
        public const string MODAL_MULTIPLE_RECEIVERS = "multiple_receivers_warning";
        public const string MODAL_REMOVE_FLOW_HOST = "remove_flow_host";
        public const string MODAL_TOO_MANY_DEVICES = "too_many_devices";
        public const string MODAL_DJ_FAILED = "add_unifying_failed";
        #endregion

        #region Profiles
        /// <summary>
        /// Profile events come as added/deleted and enabled/disabled pairs, one constant per state
        /// rather than one name plus a flag.
        /// </summary>
        public const string EVENT_NAME_APP_PROFILE_ADDED = "application_profile_added";
        public const string EVENT_NAME_APP_PROFILE_DELETED = "application_profile_deleted";
        public const string EVENT_NAME_APP_SPECIFIC_SETTINGS_ENABLED = "application_specific_settings_enabled";
        public const string EVENT_NAME_APP_SPECIFIC_SETTINGS_DISABLED = "application_specific_settings_disabled";
        #endregion

        #region Restore Defaults
        public const string EVENT_NAME_APP_SPECIFIC_POINT_SCROLL_SETTINGS_ENABLED = "application_specific_point_scroll_settings_enabled";
        public const string EVENT_NAME_APP_SPECIFIC__POINT_SCROLL_SETTINGS_DISABLED = "application_specific_point_scroll_settings_disabled";
        /// <summary>
        /// These two values equal BUTTON_RESTORE_DEFAULTS and BUTTON_FLOW_RESTORE_DEFAULTS
        /// respectively, so the event and the button report identical text.
        /// </summary>
        public const string EVENT_NAME_RESTORE_DEFAULTS = "restore_defaults";
        public const string EVENT_NAME_FLOW_RESTORE_DEFAULTS = "flow_restore_defaults";
        #endregion

        #region Settings Strings
        /// <summary>
        /// A setting is reported as one of a pair of values, one per state, rather than as a name
        /// plus a boolean. Swapping the buttons reports "left_right_swapped" and undoing it reports
        /// "left_right_normal".
        /// </summary>
        public const string SETTING_NAME_LEFT_RIGHT_SWAPPED = "left_right_swapped";
        public const string SETTING_NAME_LEFT_RIGHT_NORMAL = "left_right_normal";
        public const string SETTING_NAME_F_KEY_AS_STANDARD_FUNC_KEYS = "use_f1_f12_as_standard_function";
        public const string SETTING_NAME_F_KEY_AS_PROGRAMMED_FUNC_KEYS = "use_f1_f12_as_programmed_function";
        public const string SETTING_NAME_KEEP_IN_WINDOWS_LAYOUT = "keep_in_windows_layout";
        public const string SETTING_NAME_DONT_KEEP_IN_WINDOWS_LAYOUT = "keep_in_windows_layout_dont";
        public const string SETTING_NAME_BUTTON_REMAP = "button_remap";
        public const string SETTING_NAME_DUOLINK_BUTTON_REMAP = "button_remap_duolink";
        public const string SETTING_NAME_KEYSTROKE_ASSIGNMENT = "keystroke_assignment";
        public const string SETTING_NAME_UNICODE_EMOJI_ASSIGNMENT = "unicode_emoji_assignment";
        public const string SETTING_NAME_WECHAT_EMOJI_ASSIGNMENT = "wechat_emoji_assignment";
        public const string EVENT_NAME_BLUETOOTH_BUG_REPORT = "bluetooth_bug_report";
        /// <summary>
        /// Thumbwheel direction and sensitivity values, all three sharing the "thumbwheel_" prefix.
        /// </summary>
        public const string SETTING_NAME_DROPDOWN_VALUE_INVERTED = "thumbwheel_inverted";
        public const string SETTING_NAME_DROPDOWN_VALUE_REGULAR = "thumbwheel_regular"; 
        public const string SETTING_NAME_SLIDER_VALUE_SENSITIVITY = "thumbwheel_sensitivity";

        //Flow settings
        #region Flow
        public const string SETTING_NAME_FLOW_BRIDGES = "bridges_changed";
        public const string SETTING_DATA_FLOW_BRIDGES = "";
        /// <summary>
        /// Flow toggles follow the same one-value-per-state pattern. The negative form is sometimes
        /// a "_dont" suffix and sometimes a "_disabled" or opposite word, so each pair must be
        /// looked up, not derived from its partner.
        /// </summary>
        public const string SETTING_NAME_FLOW_CONTROL_FLOW_DISABLED = "use_control_to_flow_dont";
        public const string SETTING_NAME_FLOW_CONTROL_FLOW_ENABLED = "use_control_to_flow";
        public const string SETTING_NAME_FLOW_COPY_PASTE_ENABLED = "copy_paste_enabled";
        public const string SETTING_NAME_FLOW_COPY_PASTE_DISABLED = "copy_paste_disabled";
        public const string SETTING_NAME_FLOW_KEYBOARD_LINKED = "keyboard_linked";
        public const string SETTING_NAME_FLOW_KEYBOARD_UNLINKED = "keyboard_unlinked";
        public const string SETTING_NAME_FLOW_SCREEN_CORNERS_BLOCKED = "screen_corners_blocked";
        public const string SETTING_NAME_FLOW_SCREEN_CORNERS_ALLOWED = "screen_corners_allowed";
        public const string SETTING_NAME_SHOW_FLOW_ICON = "show_flow_icon";
        public const string SETTING_NAME_SHOW_FLOW_ICON_DONT = "show_flow_icon_dont";
        public const string SETTING_NAME_FLOW_ENABLED = "flow_enabled";
        public const string SETTING_NAME_FLOW_DISABLED = "flow_disabled";
        public const string SETTING_FLOW_HOST_REMOVED = "flow_host_removed";
        public const string SETTING_FLOW_HOST_DISABLED = "flow_host_disabled";
        public const string SETTING_FLOW_HOST_ENABLED = "flow_host_enabled";
        /// <summary>
        /// "num_hosts" is a data field name, unlike the event names around it.
        /// </summary>
        public const string SETTING_DATA_DISCOVERY_NUM_HOSTS = "num_hosts";
        public const string EVENT_NAME_DISCOVERY_STARTED = "discovery_started";
        public const string EVENT_NAME_DISCOVERY_ENDED = "discovery_ended";
        public const string EVENT_NAME_DISCOVERY_CANCELED = "discovery_canceled";
        #endregion

        // Keyboard 
        public const string SETTING_NAME_KEYBOARD_KEY_DISABLED = "key_disabled";
        /// <summary>
        /// Per-key enable and disable values for keyboards.
        /// </summary>
        public const string SETTING_NAME_KEYBOARD_KEY_ENABLED = "key_enabled";

        //Trackpad
        #region Trackpad
        public const string EVENT_NAME_TRACKPAD_POINTER_SPEED = "trackpad_pointer_speed";
        #endregion

        // Thumbable
        #region Thumbable
        public const string KEY_NAME_SHIFT = "shift";
        /// <summary>
        /// Modifier key names, all lower case.
        /// </summary>
        public const string KEY_NAME_CTRL = "ctrl";
        public const string KEY_NAME_ALT = "alt";
        public const string KEY_NAME_SUPER = "super";
        #endregion

        //Onboarding

        #region Onboarding
        public const string EVENT_NAME_ONBOARDING_OPENED = "onboarding_opened";
        /// <summary>
        /// Onboarding lifecycle events. The open and close values use the past tense, unlike
        /// EVENT_NAME_ONBOARDING_SSO_CLOSE further down.
        /// </summary>
        public const string EVENT_NAME_ONBOARDING_CLOSE = "onboarding_closed";
        public const string EVENT_NAME_ONBOARDING_COMPLETED = "onboarding_completed";

        /// <summary>
        /// Onboarding data values, distinct from the event names above them.
        /// </summary>
        public const string EVENT_DATA_ONBOARDING_FLOW = "flow";
        public const string EVENT_DATA_ONBOARDING_SSO = "sso";


        #endregion

        #region Hybrid Settings
        /// <summary>
        /// "cala_thumbwheel" differs from what BuildFeatureStringFromkey("6501") returns
        /// ("thumbwheel_6501"), so the two paths report this feature under different strings.
        /// </summary>
        public const string SETTING_NAME_FEATURE_6501 = "cala_thumbwheel";
        public const string SETTING_NAME_FEATURE_FN_GESTURE = "duolink_gesture";
        public const string SETTING_NAME_DEVMODE_DISABLE_BUTTON = "global_setting_developer_mode_disable_button";
        public const string SETTING_NAME_DEVMODE_ENABLE_BUTTON = "global_setting_developer_mode_enable_button";
        public const string SETTING_NAME_MOUSE_SENSITIVITY = "mouse_sensitivity";

        #endregion

        #region Tarva
        //Plugin 

        public const string TRAVA_EVENT_TYPE_PLUGIN = "plugin";

        /// <summary>
        /// Differs from the "application_not_found" value in
        /// _travaStringsApplicationPluginStateDict by its "init_" prefix.
        /// </summary>
        public const string TRAVA_EVENT_INIT_PLUGIN_NOT_FOUND = "init_application_not_found";
        public const string TRAVA_EVENT_TUTORIAL_OPENED = "plugin_tutorial_opened";


        /// <summary>
        /// Crown setting values, reported as plain strings without an event type prefix.
        /// </summary>
        public const string SETTING_CROWN_REMAP = "crown_remap";
        public const string SETTING_CROWN_LIGHTROOM_CONTEXTUAL = "crown_lightroom_contextual";

        #endregion

        #region Screen Backlighting

        /// <summary>
        /// Backlighting uses an enabled/disabled pair, like the battery saving pair below.
        /// </summary>
        public const string TRAVA_SETTING_BACKLIGHTING_ENABLED = "backlight_enabled";
        public const string TRAVA_SETTING_BACKLIGHTING_DISABLED = "backlight_disabled";

        #endregion

        public const string SETTING_BATTERY_SAVING_ENABLED = "battery_saving_enabled";
        public const string SETTING_BATTERY_SAVING_DISABLED = "battery_saving_disabled";
        #endregion

        #region Event Names

        // Login
        public const string EVENT_NAME_LOGIN_MODE = "sso_login_mode";
        /// <summary>
        /// Login and signup mode events. The mode values for both follow the comment below.
        /// </summary>
        public const string EVENT_NAME_SIGNUP_MODE = "sso_signup_mode";

        // Data for the above EVENT_NAME_LOGIN_MODE and EVENT_NAME_SIGNUP_MODE events.
        // For EVENT_NAME_LOGIN_MODE, those values have been renamed as authentication_mode.
        // This is just to avoid break any existing dashboard for signups.
        public const string EVENT_NAME_MODE_FACEBOOK = "facebook";
        public const string EVENT_NAME_MODE_GOOGLE = "google";
        public const string EVENT_NAME_MODE_EMAIL = "email";

        // Restore Settings
        public const string EVENT_NAME_RESTORE_SETTINGS = "sso_restore_settings";
        /// <summary>
        /// Outcome values for the restore settings event: full success, partial success and
        /// failure.
        /// </summary>
        public const string EVENT_NAME_RESTORE_SUCCESS = "success";
        public const string EVENT_NAME_RESTORE_PARTIAL = "partial_success";
        public const string EVENT_NAME_RESTORE_FAIL = "failure";

        // Backup
        public const string EVENT_NAME_AUTOMATIC_BACKUP_SETTINGS = "sso_automatic_backup_settings";
        /// <summary>
        /// Automatic and manual backups report different event names rather than sharing one with a
        /// data field.
        /// </summary>
        public const string EVENT_NAME_MANUAL_BACKUP_SETTINGS = "sso_manual_backup_settings";
        public const string EVENT_NAME_PROFILE_CLICK = "sso_profile_click";

        // SSO More Settings Backup
        public const string EVENT_NAME_MORE_SETTINGS_BACKUP = "sso_more_settings_backup";
        // Onboarding SSO screen activity
        public const string EVENT_NAME_ONBOARDING_SSO_LOGIN = "onboarding_login";
        public const string EVENT_NAME_ONBOARDING_SSO_CLOSE = "onboarding_close";

        // Logout
        public const string EVENT_NAME_USER_LOGOUT = "sso_user_logout";
        public const string EVENT_NAME_LOGIN_PAGE_ENTRY = "sso_login_page_entry";

        // Redirect App Footer Link
        public const string EVENT_NAME_APP_FOOTER = "app_footer";

        // Open Tabs 
        public const string EVENT_NAME_BACKUP_PAGE = "backup";
        /// <summary>
        /// Page names for the open tab events.
        /// </summary>
        public const string EVENT_NAME_LOGIN_PAGE = "login";
        public const string EVENT_NAME_SIGNUP_PAGE = "signup";
        public const string EVENT_NAME_SUBSCRIPTION_PAGE = "subscription";
        public const string EVENT_NAME_RESET_PASSWORD_PAGE = "reset_password";
        public const string EVENT_NAME_PROFILE_PAGE = "profile";

        // Login Result
        public const string EVENT_NAME_LOGIN_RESULT = "sso_login_result";
        /// <summary>
        /// "NETWORK" is upper case while the values around it are lower snake case, and it is
        /// reported exactly as written.
        /// </summary>
        public const string EVENT_NAME_NETWORK_ERROR = "NETWORK";

        // Sign Up Result
        public const string EVENT_NAME_SIGNUP_RESULT = "sso_signup_result";

        // SSO Page Events
        public const string EVENT_NAME_KEEP_CURRENT_SETTINGS = "sso_keep_current_settings";
        /// <summary>
        /// Restore flow page names, without the "sso_" prefix the surrounding events carry.
        /// </summary>
        public const string EVENT_NAME_RESTORE_CONFIRMATION_PAGE = "restore_confirmation_page";
        public const string EVENT_NAME_RESTORE_ERROR_PAGE = "restore_error_page";

        /// <summary>
        /// User actions on the account pages, each reported as its own event name.
        /// </summary>
        public const string EVENT_NAME_RETRY_RESTORATION = "sso_retry_restoration";
        public const string EVENT_NAME_RESEND_VERIFICATION_EMAIL = "sso_resend_verification_email";
        public const string EVENT_NAME_RESET_PASSWORD = "sso_reset_password";
        public const string EVENT_NAME_SIGNUP_VIA_LOGIN = "sso_signup_via_login";

        /// <summary>
        /// Dismiss events, one general and one per page.
        /// </summary>
        public const string EVENT_NAME_DISMISS_PAGE = "sso_dismiss_page";
        public const string EVENT_NAME_DISMISS_BACKUP_LISTS_PAGE = "sso_dismiss_backup_lists_page";
        public const string EVENT_NAME_DISMISS_RESTORE_CONFIRMATION_PAGE = "sso_dismiss_restore_confirmation_page";
        public const string EVENT_NAME_DISMISS_RESTORE_FAILURE_PAGE = "sso_dismiss_restore_failure_page";

        public const string EVENT_NAME_LEARN_MORE_LOGIN = "sso_learn_more_login";
        public const string EVENT_NAME_LEARN_MORE_SIGNUP = "sso_learn_more_signup";

        public const string EVENT_NAME_PRIVACY_POLICY_LOGIN = "sso_privacy_policy_login";

        public const string EVENT_NAME_PRIVACY_POLICY_SIGNUP = "sso_privacy_policy_signup";

        public const string EVENT_NAME_HERZOG_ONBOARDING_SKIP_AT_SCREEN = "herzog_onboarding_skip_at_screen";
        public const string EVENT_NAME_HERZOG_ONBOARDING_DISMISS = "herzog_onboarding_dismiss";

        public const string EVENT_DISMISS_APP_PROFILES_INTRODUCTION_SCREEN = "dismiss_app_profiles_introduction_screen";
        public const string EVENT_DISMISS_PLUGIN_INSTALL = "dismiss_plugin__install";

        public const string EVENT_NAME_HERZOG_ONBOARDING_APP_REVIEW = "herzog_onboarding_app_review";
        public const string EVENT_NAME_PLUGIN_SUMMARY = "plugin_summary";
        public const string EVENT_NAME_POINT_SCROLL_SETTINGS_TOGGLE = "point_scroll_settings_toggle";
        public const string EVENT_NAME_APPLY_SETTINGS_TO_ALL_PROFILES = "apply_settings_to_all_profiles";
        public const string EVENT_NAME_ONBOARDING_FEATURE_TOUR = "onboarding_feature_tour";

        /// <summary>
        /// Thumbwheel keystroke assignment event, separate from SETTING_NAME_KEYSTROKE_ASSIGNMENT.
        /// </summary>
        public const string EVENT_NAME_THUMBWHEEL_KEYSTROKE_ASSIGNMENT =  "thumbwheel_keystroke_assignment";

        #endregion

        /// <summary>
        /// Converts a tutorial enum value to its report string with a switch. Most cases return the
        /// member's own name, but Craft returns "Trava". Any value not listed, including an integer
        /// cast to the enum, falls to default and yields an empty string rather than throwing.
        /// </summary>
        public static string GetOnBoardingTutorial(OnboardingTutorials tutorial)
        {
            string ret;
            switch (tutorial)
            {
                case OnboardingTutorials.Flow:
                    ret = "Flow";
                    break;
                case OnboardingTutorials.FlowDisabled:
                    ret = "FlowDisabled";
                    break;
                case OnboardingTutorials.GeneralDevices:
                    ret = "GeneralDevices";
                    break;
                case OnboardingTutorials.Craft:
                    // Craft is reported as "Trava", not as its member name.
                    ret = "Trava";
                    break;
                case OnboardingTutorials.DuoLink:
                    ret = "DuoLink";
                    break;
                case OnboardingTutorials.GeneralPlugin:
                    ret = "GeneralPlugin";
                    break;
                case OnboardingTutorials.SSO:
                    ret = "SSO";
                    break;
                default:
                    ret = "";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Builds the lookup key by appending "_1" when modifier is true and "_0" otherwise, then
        /// maps it through _analyticsStringsDict. For example, ("automaticCheckForUpdates", true)
        /// becomes "automaticCheckForUpdates_1" and returns
        /// "global_option_automatic_check_for_updates". The suffix that yields the "_dont" string
        /// is set per entry: "_1" for showLowBatteryNotifications, "_0" for showLockNotifications.
        /// </summary>
        public static string GetReportStringForKey(string key, bool modifier = false)
        {
            if (modifier)
            {
                key += "_1";
            }
            else
            {
                key += "_0";
            }

            // On a miss the returned value is the suffixed key, e.g. "unknownKey_0", not the key
            // the caller passed. A null key becomes "_0", since string concatenation treats null
            // as empty.
            if (_analyticsStringsDict.Keys.Contains(key))
            {
                return _analyticsStringsDict[key];
            }
            GarlanixTracer.TraceError($"[Analytics] Request for string with key {key} but no match was found. Returning {key} as the value.");
            return key;
        }

        /// <summary>
        /// Prefixes the feature key with its dictionary name, joined by an underscore: "6501" gives
        /// "thumbwheel_6501" and "2110" gives "smartshift_2110". "2201" and "2205" share a name but
        /// still give distinct results because the key is appended. An unknown key is logged and
        /// returned unchanged, with no prefix.
        /// </summary>
        public static string BuildFeatureStringFromkey(string key)
        {
            if (_analyticsStringsFeaturesDict.Keys.Contains(key))
            {
                return string.Format("{0}_{1}", _analyticsStringsFeaturesDict[key], key);
            }
            GarlanixTracer.TraceError(string.Format("[Analytics] Was not able to find a string for feature {0}. Returning {1} for the report.", key, key));
            return key;
        }

        /// <summary>
        /// Maps a gesture id to its trackpad report string, e.g. 33 gives "trackpad_tap_to_click".
        /// An unknown id is logged, with a message that calls it a feature, and returned as decimal
        /// text, e.g. 99 gives "99".
        /// </summary>
        public static string BuildGestureStringFromKey(int key)
        {
            if (_analyticsStringsGesturesDict.Keys.Contains(key))
            {
                return _analyticsStringsGesturesDict[key];
            }
            GarlanixTracer.TraceError(string.Format("[Analytics] Was not able to find a string for feature {0}. Returning {1} for the report.", key.ToString(), key.ToString()));
            return key.ToString();
        }

        /// <summary>
        /// Maps a plugin state name to its report value, e.g. "ERROR" gives
        /// "plugin_install_failure". The dictionary uses the default string comparer, so matching
        /// is case-sensitive and "error" misses. On a miss the input is logged and returned as is,
        /// since ToString on a string returns the same string.
        /// </summary>
        public static string GetStringForPluginOnboardingStateEnum(string key)
        {
            if (_travaStringsApplicationPluginStateDict.Keys.Contains(key))
            {
                return _travaStringsApplicationPluginStateDict[key];
            }
           
            GarlanixTracer.TraceError(string.Format("[Analytics] Was not able to find a string for key {0}. Returning {1} for the report.", key.ToString(), key.ToString()));
            return key.ToString();
        }

        /// <summary>
        /// Returns a fresh random GUID in the default "D" format: 32 hexadecimal digits in five
        /// hyphen-separated groups, 36 characters in all. Each call gives a new value, and nothing
        /// is cached.
        /// </summary>
        public static string GenerateNewGuid()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Table read only by GetDPIValue for the one device id it checks. Keys run from 1 to 11,
        /// and GetDPIValue returns 0 for any setting outside that range.
        /// </summary>
        private static Dictionary<UInt32, UInt32> _cardeaDPIValueDict = new Dictionary<uint, uint>()
        {
            { 0x01, 0x20 },
            { 0x02, 0x30 },
            { 0x03, 0x40 },
            { 0x04, 0x80 },
            { 0x05, 0xC0 },
            { 0x06, 0x100 },
            { 0x07, 0x140 },
            { 0x08, 0x180 },
            { 0x09, 0x200 },
            { 0x0a, 0x280 },
            { 0x0b, 0x300 }
        };

        /// <summary>
        /// Feature key to name table for BuildFeatureStringFromkey. Keys are compared exactly as
        /// strings, so "06501" or " 6501" would miss.
        /// </summary>
        static private Dictionary<string, string> _analyticsStringsFeaturesDict = new Dictionary<string, string>()
        {
            { "2121", "scrolling" },
            { "2205", "pointer_speed" },
            { "2201", "pointer_speed" },
            { "6501", "thumbwheel" },
            { "2110", "smartshift" },
            { "1983", "illumination"},
            { "2111", "smartShiftWithTunableTorque"}
        };

        /// <summary>
        /// Gesture id to report string table for BuildGestureStringFromKey. The ids are not
        /// contiguous, and only the ten listed map to a string.
        /// </summary>
        static private Dictionary<int, string> _analyticsStringsGesturesDict = new Dictionary<int, string>()
        {
            { 45 ,"trackpad_scroll_direction_natural" },
            { 44 ,"trackpad_smooth_scrolling" },
            { 43 ,"trackpad_vertical_scrolling" },
            { 42 ,"trackpad_horizontal_scrolling" },
            { 20 ,"trackpad_pointer_speed" },
            { 33 ,"trackpad_tap_to_click" },
            { 64 ,"trackpad_switch_applications" },
            { 65 ,"trackpad_show_charms" },
            { 67 ,"trackpad_application_menu" },
            { 84 ,"trackpad_zoom" }
        };

        /// <summary>
        /// Plugin state names to report values for GetStringForPluginOnboardingStateEnum.
        /// </summary>
        static private Dictionary<string, string> _travaStringsApplicationPluginStateDict = new Dictionary<string, string>()
        {
            { "FOUND", "application_found"},
            { "NOT_FOUND", "application_not_found"},
            { "INSTALLED", "plugin_installed"},
            { "ERROR", "plugin_install_failure"}
        };
        /// <summary>
        /// Keys here carry the "_0" or "_1" suffix that GetReportStringForKey appends. A new
        /// setting needs both suffixed entries, or one of its states falls back to the raw suffixed
        /// key.
        /// </summary>
        static private Dictionary<string, string> _analyticsStringsDict = new Dictionary<string, string>()
        {
            // Settings Tab
            {"showLowBatteryNotifications_0", "global_setting_show_battery_notification"},
            {"showLowBatteryNotifications_1", "global_setting_show_battery_notification_dont"},
            {"showBacklightingAdjustments_0", "global_setting_show_backlighting_adjustments"},
            {"showBacklightingAdjustments_1", "global_setting_show_backlighting_adjustments_dont"},
            {"showLockNotifications_1", "global_setting_show_lock_notification"},
            {"showLockNotifications_0", "global_setting_show_lock_notification_dont"},

            // Global Tab 
            {"automaticCheckForUpdates_1", "global_option_automatic_check_for_updates"},
            {"automaticCheckForUpdates_0", "global_option_automatic_check_for_updates_dont"}

        };

        #region Bits for registry reading

        /// <summary>
        /// Passes straight through to CryptographyHelper.GetSHA256Hash, so the text form of the
        /// hash, and the UDID built from it, is whatever that helper returns.
        /// </summary>
        static public string GetSHA256Hash(string input)
        {
            return CryptographyHelper.GetSHA256Hash(input);
        }

        /// <summary>
        /// Converts a DPI setting to a reported value. For the one device id checked below, the
        /// setting is a table index: 4 gives 0x80 (128), and anything outside 1 to 11 gives 0. For
        /// any other device the setting is multiplied by 46.54, so 10 gives 465.4.
        /// </summary>
        static public UInt32 GetDPIValue(UInt32 device_id, UInt32 dpi)
        {
            UInt32 ret;

            if (device_id == 438301)
            {
                if (_cardeaDPIValueDict.Keys.Contains(dpi))
                {
                    ret = _cardeaDPIValueDict[dpi];
                }
                else
                {
                    ret = 0;
                }
            }
            else
            {
                // The double product is cast back to UInt32, which drops the fractional part
                // instead of rounding: 465.4 becomes 465.
                ret = (UInt32)(dpi * 46.54);
            }
            return ret;
        }

        /// <summary>
        /// Reads a device's unit id from the current user's registry cache, opening the subkey
        /// read-only under the default view. The device id is the last path segment, so it must
        /// match the cache's naming; GetUDID passes it as lowercase hex. Returns "0" when the key
        /// is absent or no value name matches.
        /// </summary>
        static private string GetUnitIdFromCache(string deviceId)
        {
            string unitIdString = "0";
            try
            {
                const string FenleRixRootDir = @"SOFTWARE\Calbelia\FenleRix";
                string strBaseDir = FenleRixRootDir + @"\Cache\" + deviceId;

                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var key = rk.OpenSubKey(strBaseDir, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
                    {
                        if (key == null)
                        {
                            unitIdString = "0";
                        }
                        else
                        {
                            string[] sNames = key.GetValueNames();

                            // Every value name containing "_fw" overwrites the result, so with
                            // several matches the last one in enumeration order wins. The unit id
                            // is the second underscore-separated part: "dev_4f2a_fw" gives "4f2a",
                            // while "x_fw" gives "fw". Indexing cannot fail, because a matching
                            // name always contains an underscore.
                            foreach (string sName in sNames)
                            {
                                if (sName.Contains("_fw"))
                                {
                                    unitIdString = sName.Split('_')[1];
                                }

                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any registry failure is logged and swallowed. The method then returns whatever
                // it had set before the failure, which is "0" unless a value name had already
                // matched.
                GarlanixTracer.TraceError(string.Format("Exception occurred when analytics optIn registry value is accessed: {0}", ex.Message));
            }

            return unitIdString;
        }

        /// <summary>
        /// Extension on UInt32 that builds "hexId,base64" for a device. The id is formatted as
        /// lowercase hex without padding, e.g. 4660 gives "1234". When unit_id is "0", the default,
        /// the registry cache is consulted. If that also yields "0", the hash of "0" is used, so
        /// every such device with the same id gets the same UDID.
        /// </summary>
        static public string GetUDID(this UInt32 device_id, string unit_id = "0")
        {
            string devIDString = device_id.ToString("x");
            if (unit_id == "0")
            {
                unit_id = GetUnitIdFromCache(devIDString);
            }

            // The Base64 part encodes the UTF-8 bytes of the hash's text form, not the raw digest
            // bytes, so its length follows the length of that text.
            string shaString = GetSHA256Hash(unit_id);
            byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(shaString);
            return devIDString + "," + System.Convert.ToBase64String(stringBytes);
        }
        #endregion

    }

    /// <summary>
    /// Carries a device's extended id and an optional name. The one-argument constructor leaves
    /// name null, while the two-argument constructor sets both.
    /// </summary>
    public class ExtIDDeviceExtraInfo
    {
        public UInt32 ext_id { get; set; }

        public string name { get; set; }

        public ExtIDDeviceExtraInfo(UInt32 ExtID)
        {
            if ( 0 > ExtID)
            {
                GarlanixTracer.TraceError(string.Format("[Analytics] Got a reported extended id and it is less than 0! Setting the string to 'error'. It is {0}", ExtID.ToString()));
                return;
            }

            ext_id = ExtID;
        }

        public ExtIDDeviceExtraInfo(UInt32 ExtID, string Name)
        {
            if (0 > ExtID)
            {
                GarlanixTracer.TraceError(string.Format("[Analytics] Got a reported extended id and it is less than 0! Setting the string to 'error'. It is {0}", ExtID.ToString()));
                return;
            }
            ext_id = ExtID;
            name = Name;
        }
    }
}
