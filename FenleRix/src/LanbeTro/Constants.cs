namespace LanbeTro
{
    public static class Constants
    {
        /// <summary>
        /// Feature 0x2150: one action group in its configuration (Standard and Duolink) rather than
        /// per-control gestures.
        /// </summary>
        public const ushort FEATURE_WINDOWS_HOT_SETTINGS = 0x2150;
    }
}
