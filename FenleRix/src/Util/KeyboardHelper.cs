/*
 * Turns a WPF key into the character it types: the key becomes a Windows virtual key and scan
 * code, and ToUnicode renders it with the current keyboard layout and key state.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace FenleRix.Util
{
    public static class KeyboardHelper
    {
        private const uint MAPVK_VK_TO_VSC = 0;

        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll")]
        private static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr, SizeParamIndex = 4)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        /// <summary>
        /// The character the key types in the current keyboard layout and shift state; '\0' for a
        /// key that types none (arrows, function keys, dead keys).
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = '\0';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            // GetKeyboardState fills one byte per virtual key, so the Shift and Caps Lock state
            // shape the character.
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MAPVK_VK_TO_VSC);
            StringBuilder buffer = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, buffer, buffer.Capacity, 0);
            // ToUnicode returns 2 when it writes two characters, and only the first is kept; 0 (no
            // character) or a negative value (dead key) leaves '\0'.
            if (result == 1 || result == 2)
            {
                ch = buffer[0];
            }

            return ch;
        }
    }
}
