/*
 * Defines string identifiers for gesture activities as internal constants. The first group covers
 * clicks, start screen, app switching, desktop and window actions, scrolling, navigation, zoom and
 * rotation; an ad-hoc group of extra behaviours follows. Each value is the constant's name without
 * the prefix, written in PascalCase.
 */
namespace FenleRix.Test
{
    class GestureActivitiesConstants
    {
        // Gesture activities
        public const string GESTURE_ACTIVITY_LEFT_CLICK = "LeftClick";
        /// <summary>
        /// Being const, each string is copied into callers at compile time. Whether a match is
        /// case-sensitive depends on the comparison each caller uses.
        /// </summary>
        public const string GESTURE_ACTIVITY_RIGHT_CLICK = "RightClick";
        public const string GESTURE_ACTIVITY_MIDDLE_CLICK = "MiddleClick";

        public const string GESTURE_ACTIVITY_START_SCREEN = "StartScreen";

        public const string GESTURE_ACTIVITY_APP_SWITCH = "AppSwitch";

        public const string GESTURE_ACTIVITY_SHOW_DESKTOP = "ShowDesktop";
        public const string GESTURE_ACTIVITY_SHOW_CHARMS = "ShowCharms";
        public const string GESTURE_ACTIVITY_SHOW_APP_MENU = "ShowAppMenu";
        public const string GESTURE_ACTIVITY_SNAP_WINDOWS_LEFT_RIGHT = "SnapWindowsLeftRight";

        public const string GESTURE_ACTIVITY_SCROLL_VERTICAL = "ScrollVertical";
        public const string GESTURE_ACTIVITY_SCROLL_HORIZONTAL = "ScrollHorizontal";

        public const string GESTURE_ACTIVITY_BACK_FORWARD = "BackForward";
        public const string GESTURE_ACTIVITY_BACK_FORWARD_HORZ_SCROLL = "BackForwardHorzScroll";

        public const string GESTURE_ACTIVITY_SEMANTIC_ZOOM = "SemanticZoom";
        public const string GESTURE_ACTIVITY_ZOOM_IN_OUT = "ZoomInOut";
        public const string GESTURE_ACTIVITY_ROTATE = "Rotate";

        public const string GESTURE_ACTIVITY_MAX_MIN_WINDOWS = "MaxMinWindows";

        // Ad-Hoc
        public const string GESTURE_ACTIVITY_ENABLE_POINTER_MOVEMENT = "EnablePointerMovement";
        /// <summary>
        /// These follow the same naming pattern as the main group and add no logic.
        /// </summary>
        public const string GESTURE_ACTIVITY_PAGE_UP_DOWN = "PageUpDown";
        public const string GESTURE_ACTIVITY_SWAP_BUTTONS = "SwapButtons";
        public const string GESTURE_ACTIVITY_ALT_TAB_APP_SWITCH = "AltTabAppSwitch";
        public const string GESTURE_ACTIVITY_ENABLE_DRAGGING = "EnableDragging";
        public const string GESTURE_ACTIVITY_APP_BAR = "AppBar";
    }
}
