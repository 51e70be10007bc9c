/*
 * Callback contract that receives an interim update naming a shortcut task.
 */
using FenleRix.Models;

namespace FenleRix.Util
{
    public interface IShortcutTaskInterimUpdate
    {
        void ShortcutTaskInterimUpdate(string taskName);
    }
}
