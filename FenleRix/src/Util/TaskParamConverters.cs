/*
 * Turns a TaskParams into display text for one-way WPF bindings. The two keystroke converters pick
 * the left or the right set of modifier flags and key fields and pass them to the shared Format.
 * Format builds localized modifier names, then a Windows key name looked up from the key's scan
 * code, or a fallback. ModKeyParamsToStringConverter instead joins modifiers and a click type with
 * the joiner only between items. Every localized piece comes through MetaKeyHelper, which looks up
 * string resources on the main window, and every ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using FenleRix.Models.Assignments;

namespace FenleRix.Util
{
    /// <summary>
    /// Formats the keystroke of a task as localized text: modifiers first, each followed by the
    /// joiner, then the key name. The left twin of RightTaskParamKeystrokeToStringConverter, reading
    /// the task's own (left) keystroke parameters.
    /// </summary>
    public class TaskParamKeystrokeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Returns an empty string for anything that is not a TaskParams. A null VirtualKey shows the
        /// converter parameter in place of a key name.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TaskParams taskParams = value as TaskParams;
            if (taskParams == null)
            {
                return string.Empty;
            }
            return RightTaskParamKeystrokeToStringConverter.Format(taskParams.CtrlKey, taskParams.AltKey, taskParams.WinKey,
                taskParams.ShiftKey, taskParams.VirtualKey, taskParams.ExtKey, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class RightTaskParamKeystrokeToStringConverter : IValueConverter
    {
        /// <summary>
        /// uMapType values for MapVirtualKey; Format uses the virtual-key-to-scan-code mapping.
        /// </summary>
        public const uint MAPVK_VK_TO_VSC = 0;
        public const uint MAPVK_VSC_TO_VK = 1;
        public const uint MAPVK_VK_TO_CHAR = 2;
        public const uint MAPVK_VSC_TO_VK_EX = 3;

        /// <summary>
        /// Returns the number of characters written to lpString, or 0 when no name is found; Format
        /// treats 0 as failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetKeyNameTextW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetKeyNameTextW(uint lParam, StringBuilder lpString, int nSize);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TaskParams taskParams = value as TaskParams;
            if (taskParams == null)
            {
                return string.Empty;
            }
            return Format(taskParams.RightCtrlKey, taskParams.RightAltKey, taskParams.RightWinKey,
                taskParams.RightShiftKey, taskParams.RightVirtualKey, taskParams.RightExtKey, parameter);
        }

        /// <summary>
        /// The text of one keystroke; TaskParamKeystrokeToStringConverter shows the left one with it.
        /// </summary>
        internal static string Format(bool? ctrlKey, bool? altKey, bool? winKey, bool? shiftKey, int? virtualKey, bool? extKey, object parameter)
        {
            StringBuilder result = new StringBuilder();
            // Resources are looked up on the application's main window, cast to MainWindow.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

            // Modifiers are appended in the fixed order Ctrl, Alt, Win, Shift, and a null flag
            // counts as off. Each carries a trailing joiner, so with resources Ctrl and Shift, the
            // default joiner and key A, the text is "Ctrl + Shift + A".
            if (ctrlKey.HasValue && ctrlKey.Value)
            {
                result.Append(MetaKeyHelper.GetMetaKeyWithJoin(mainWindow, "TaskSelect:ModKeyCtl"));
            }
            if (altKey.HasValue && altKey.Value)
            {
                result.Append(MetaKeyHelper.GetMetaKeyWithJoin(mainWindow, "TaskSelect:ModKeyAlt"));
            }
            if (winKey.HasValue && winKey.Value)
            {
                result.Append(MetaKeyHelper.GetMetaKeyWithJoin(mainWindow, "TaskSelect:ModKeyWin"));
            }
            if (shiftKey.HasValue && shiftKey.Value)
            {
                result.Append(MetaKeyHelper.GetMetaKeyWithJoin(mainWindow, "TaskSelect:ModKeyShf"));
            }

            // With no key, the modifiers keep their trailing joiner and the converter parameter
            // follows, or nothing if the parameter is null.
            if (!virtualKey.HasValue)
            {
                result.Append(parameter == null ? string.Empty : parameter.ToString());
            }
            else
            {
                uint extended = (extKey.HasValue && extKey.Value) ? 1u : 0u;
                StringBuilder keyName = new StringBuilder(240);
                // Scan code for the virtual key under the thread's current layout, or 0 when there
                // is none.
                uint scanCode = MapVirtualKey((uint)virtualKey.Value, MAPVK_VK_TO_VSC);
                // Builds a keyboard lParam: the scan code in bits 16 to 23, the extended flag in
                // bit 24, and bit 25 set so left and right variants share one name. Scan code 0x1E
                // gives 0x21E0000, or 0x31E0000 when extended.
                if (GetKeyNameTextW(scanCode << 16 | extended << 24 | 0x2000000u, keyName, 240) > 0)
                {
                    result.Append(keyName);
                }
                else if (virtualKey == 0)
                {
                    result.Append(parameter);
                }
                else
                {
                    // Last resort: the WPF Key name, a space, then the code as four lowercase hex
                    // digits, so 232 ends in 0x00e8.
                    result.Append(KeyInterop.KeyFromVirtualKey(virtualKey.Value))
                          .Append(" ")
                          .Append(string.Format("0x{0:x4}", virtualKey));
                }
            }

            return result.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ModKeyParamsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TaskParams taskParams = value as TaskParams;
            if (taskParams == null)
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder();
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

            // Unlike Format, the joiner goes only between items, so Ctrl plus Shift gives "Ctrl +
            // Shift" with no trailing joiner, given those resources and the default joiner.
            if (taskParams.CtrlKey.HasValue && taskParams.CtrlKey.Value)
            {
                result.Append(MetaKeyHelper.GetMetaKey(mainWindow, "TaskSelect:ModKeyCtl"));
            }
            if (taskParams.AltKey.HasValue && taskParams.AltKey.Value)
            {
                if (result.Length > 0)
                {
                    result.Append(MetaKeyHelper.GetMetaJoin(mainWindow));
                }
                result.Append(MetaKeyHelper.GetMetaKey(mainWindow, "TaskSelect:ModKeyAlt"));
            }
            if (taskParams.WinKey.HasValue && taskParams.WinKey.Value)
            {
                if (result.Length > 0)
                {
                    result.Append(MetaKeyHelper.GetMetaJoin(mainWindow));
                }
                result.Append(MetaKeyHelper.GetMetaKey(mainWindow, "TaskSelect:ModKeyWin"));
            }
            if (taskParams.ShiftKey.HasValue && taskParams.ShiftKey.Value)
            {
                if (result.Length > 0)
                {
                    result.Append(MetaKeyHelper.GetMetaJoin(mainWindow));
                }
                result.Append(MetaKeyHelper.GetMetaKey(mainWindow, "TaskSelect:ModKeyShf"));
            }
            // Here VirtualKey holds a ClickTypes value, not a keyboard code, and zero or less adds
            // nothing.
            if (taskParams.VirtualKey.HasValue && taskParams.VirtualKey.Value > 0)
            {
                if (result.Length > 0)
                {
                    result.Append(MetaKeyHelper.GetMetaJoin(mainWindow));
                }
                ClickTypes clickType = (ClickTypes)taskParams.VirtualKey.Value;
                // The resource key uses the enum member's name, and a value with no named member
                // formats as its number. A missing resource adds empty text after the joiner.
                result.Append(MetaKeyHelper.GetMetaKey(mainWindow, "TaskSelect:" + clickType));
            }

            return result.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Resource lookups for modifier and click labels. GetMetaKey and GetMetaKeyWithJoin return
    /// empty text, never null, when a resource is missing or is not a string.
    /// </summary>
    public static class MetaKeyHelper
    {
        public static string GetMetaKey(MainWindow mw, string name)
        {
            string text = mw.TryFindResource(name) as string;
            if (text == null)
            {
                text = string.Empty;
            }
            return text;
        }

        /// <summary>
        /// Falls back to " + " when the joiner resource is missing, is not a string, or is empty.
        /// </summary>
        public static string GetMetaJoin(MainWindow mw)
        {
            string joiner = mw.TryFindResource("TaskSelect:ModKeyJnr") as string;
            if (!string.IsNullOrEmpty(joiner))
            {
                return joiner;
            }
            return " + ";
        }

        /// <summary>
        /// Adds the joiner only after a non-empty name, so a missing modifier label contributes
        /// nothing, not a lone joiner.
        /// </summary>
        public static string GetMetaKeyWithJoin(MainWindow mw, string name)
        {
            string text = mw.TryFindResource(name) as string;
            if (!string.IsNullOrEmpty(text))
            {
                text += GetMetaJoin(mw);
            }
            // Text can be null here only when the lookup failed, since the append above requires
            // non-empty text.
            if (text == null)
            {
                text = string.Empty;
            }
            return text;
        }
    }
}
