using System;
using System.Windows.Forms;

namespace FenleRix.Util
{
    /// <summary>
    /// The system's folder picker, owned by the given window.
    /// </summary>
    public class BrowseForFolder
    {
        /// <summary>
        /// True when the user chose a folder in the last SelectFolder call.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Shows the picker starting at path (may be empty). Returns the chosen folder, or an
        /// empty string when the user cancels.
        /// </summary>
        public string SelectFolder(string caption, string path, IntPtr ownerHandle)
        {
            Result = false;

            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = caption;
                dialog.SelectedPath = path ?? string.Empty;

                NativeWindow owner = new NativeWindow();
                owner.AssignHandle(ownerHandle);
                try
                {
                    if (dialog.ShowDialog(owner) == DialogResult.OK)
                    {
                        Result = true;
                        return dialog.SelectedPath;
                    }
                }
                finally
                {
                    owner.ReleaseHandle();
                }
            }

            return string.Empty;
        }
    }
}
