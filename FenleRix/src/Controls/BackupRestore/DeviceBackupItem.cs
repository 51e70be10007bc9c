using System;
using System.Globalization;

namespace FenleRix.Controls.BackupRestore
{
    /// <summary>
    /// One entry of the device's backup list (reply 4010): the path the manager gave, which is
    /// sent back unchanged in the restore request, and the time the backup was made.
    /// </summary>
    public class DeviceBackupItem
    {
        public string Path { get; private set; }

        /// <summary>
        /// Read from the last part of the path (its name without extension) as Unix time in
        /// seconds, or as a date text; DateTime.MinValue when it is neither.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        public DeviceBackupItem(string path)
        {
            Path = path;

            string name = System.IO.Path.GetFileNameWithoutExtension(path.TrimEnd('/', '\\'));
            long seconds;
            DateTime time;
            if (long.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
            {
                Timestamp = DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
            }
            else if (DateTime.TryParse(name, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out time))
            {
                Timestamp = time;
            }
            else
            {
                Timestamp = DateTime.MinValue;
            }
        }
    }
}
