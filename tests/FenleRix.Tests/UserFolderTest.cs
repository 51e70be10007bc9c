using System;
using System.IO;
using Calbelia;

namespace FenleRix.Tests
{
    /// <summary>
    /// Points the program's folders at the data files shipped in the output's Data folder and the
    /// user's copies at a fresh folder, removed after each test.
    /// </summary>
    public abstract class UserFolderTest : IDisposable
    {
        protected readonly string _userFolder;

        protected UserFolderTest(string name)
        {
            _userFolder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            SpecialFolder.SystemPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            SpecialFolder.UserPath = _userFolder;
            SpecialFolder.UserDevicePath = Path.Combine(_userFolder, "Devices");
        }

        public void Dispose()
        {
            if (Directory.Exists(_userFolder))
            {
                Directory.Delete(_userFolder, true);
            }
        }
    }
}
