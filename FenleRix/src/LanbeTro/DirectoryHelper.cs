using Calbelia;

namespace LanbeTro
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// The folder that holds the installed plugins, one subfolder per plugin id.
        /// </summary>
        public static string GetPluginDirectory()
        {
            return SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.AppPlugins);
        }
    }
}
