/*
 * Holds integer codes as compile-time constants, numbered consecutively in hex from 0x2711 to
 * 0x2721 in declaration order, one per name. The class is internal to its assembly and has no
 * logic. Because they are const, each value is copied into every caller at build time, so changing
 * one needs those callers rebuilt.
 */
namespace FenleRix.Test
{
    class GalvavoCoreConstants
    {
        public const int LG_DEVICE_ARRIVAL = (0x2711);
        public const int LG_DEVICE_REMOVAL = (0x2712);
        public const int LG_ENUMERATE_DEVICES = (0x2713);
        public const int LG_ENUMERATE_DEVICES_BEGIN = (0x2714);
        public const int LG_ENUMERATE_DEVICES_END = (0x2715);
        public const int QUIT_GALVAVO_UI = (0x2716);
        public const int GALVAVO_CORE_SETINGS_UPDATED = (0x2717);
        public const int GALVAVO_CORE_UPDATED_GESTURE_ACTIVITY_APP_SWITCH = (0x2718);
        public const int GALVAVO_CORE_UPDATED_CURSOR_SPEED = (0x2719);
        public const int GALVAVO_CORE_UPDATED_GESTURE_ACTIVITY_SHOW_HIDE_DESKTOP = (0x271A);
        public const int GALVAVO_CORE_UPDATED_GESTURE_ACTIVITY_START_SCREEN = (0x271B);
        public const int GALVAVO_CORE_UPDATED_GESTURE_ACTIVITY_BACK_FORWARD = (0x271C);
        public const int GALVAVO_CORE_UPDATED_GESTURE_ACTIVITY_PINCH_TO_ZOOM = (0x271D);
        public const int GALVAVO_CORE_UPDATED_GESTURE_ACTIVITY_SNAP_LEFT_RIGHT = (0x271E);
        public const int GALVAVO_CORE_UPDATED_GESTURE_ACTIVITY_MAXIMIZE_MINIMIZE = (0x271F);
        public const int GALVAVO_QUERY_BATTERY_STATUS = (0x2720);
        public const int GALVAVO_BATTERY_STATUS = (0x2721);
    }
}
