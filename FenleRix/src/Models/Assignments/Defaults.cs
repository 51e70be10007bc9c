using System.Collections.Generic;
using System.Xml.Serialization;
using FenleRix.Models.Device.Gestures;

namespace FenleRix.Models.Assignments
{
    /// <summary>
    /// Representation of model/defaults.xml
    /// </summary>
    [XmlRoot("source", IsNullable = false)]
    public class Defaults
    {
        /// <summary>
        /// Gets or sets the list of top-level categories.
        /// </summary>
        [XmlArray("categorylists")]
        public List<CategoryList> CategoryLists { get; set; }

        /// <summary>
        /// Gets or sets the list of task lists.
        /// </summary>
        [XmlArray("tasklists")]
        public List<Tasklist> Tasklists { get; set; }

        /// <summary>
        /// Gets or sets the list of tasks defined in the defaults model.
        /// </summary>
        [XmlArray("tasks")]
        public List<Task> Tasks { get; set; }

        /// <summary>
        /// Gets or sets the list of task lists for gestures.
        /// </summary>
        [XmlArray("gesturetasklists")]
        public List<GestureTaskList> GestureTaskLists { get; set; }

        /// <summary>
        /// Gets or sets the list of tasks for gestures.
        /// </summary>
        [XmlArray("gesturetasks")]
        public List<GestureTask> GestureTasks { get; set; }

        /// <summary>
        /// Gets or sets the list of action group lists.
        /// </summary>
        [XmlArray("actiongrouplists")]
        public List<ActionGroupList> ActionGroupLists { get; set; }

        /// <summary>
        /// Gets or sets the list of action groups.
        /// </summary>
        [XmlArray("actiongroups")]
        public List<ActionGroup> ActionGroups { get; set; }
    }

    /// <summary>
    /// Represents the Category List format in defaults.xml.
    /// </summary>
    [XmlType("categorylist")]
    public class CategoryList
    {
        /// <summary>
        /// Gets or sets the category list name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the list of categories in the category list.
        /// </summary>
        [XmlArray("categories")]
        public List<Category> Categories { get; set; }
    }

    /// <summary>
    /// Represents the Category format in defaults.xml.
    /// </summary>
    [XmlType("category")]
    public class Category
    {
        /// <summary>
        /// Gets or sets the category id.
        /// </summary>
        [XmlAttribute("id")]
        public string CategoryId { get; set; }

        /// <summary>
        /// Gets or sets the list of tasks in the category.
        /// </summary>
        [XmlArray("tasks")]
        public List<Task> Tasks { get; set; }
    }

    /// <summary>
    /// Represents the Task List format in defaults.xml.
    /// </summary>
    [XmlType("tasklist")]
    public class Tasklist
    {
        /// <summary>
        /// Gets or sets the task list name.
        /// </summary>
        [XmlAttribute("name")]
        public string TaskName { get; set; }

        /// <summary>
        /// Gets or sets the full task id list.
        /// </summary>
        [XmlAttribute("fulltaskidlist")]
        public string FullTaskIdList { get; set; }

        /// <summary>
        /// Gets or sets the task list of tasks.
        /// </summary>
        [XmlArray("tasks")]
        public List<Task> Tasks { get; set; }
    }
}
