/*
 * Callback contract with one parameterless notification that task host info was updated.
 */
using FenleRix.Models;

namespace FenleRix.Util
{
    public interface ITaskHostInfoUpdate
    {
        void TaskHostInfoUpdate();
    }
}
