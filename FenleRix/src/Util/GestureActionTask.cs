using FenleRix.Models.Assignments;

namespace FenleRix.Util
{
    /// <summary>
    /// One direction of a custom gesture as listed in the gesture panel's customize list: the
    /// gesture action id ("up", "down", ...), its task id and the task's description. Description is
    /// a plain property: the panel writes the shown text into the item itself
    /// (ShortcutTaskInterimUpdate).
    /// </summary>
    public class GestureActionTask
    {
        public string ActionId { get; set; }

        public int TaskId { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The task itself, when the caller has it at hand (may be null).
        /// </summary>
        public Task Task { get; set; }

        public GestureActionTask(string actionId, int taskId, string description, Task task)
        {
            ActionId = actionId;
            TaskId = taskId;
            Description = description;
            Task = task;
        }
    }
}
