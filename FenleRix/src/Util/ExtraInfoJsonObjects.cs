using System.Collections.Generic;
using System.Linq;

namespace FenleRix.Util
{
    /// <summary>
    /// This is what a JSON object with the right structure should look like:
    /// {
    ///     turn_up:   KEYSTROKE_ASSIGNMENT_MIGHT_CHANGE
    ///     turn_down: KEYSTROKE_ASSIGNMENT_MIGHT_CHANGE
    /// }
    /// </summary>
    public class ThumbWheelKeyStrokeAssignmentExtraInfo
    {
        /// <summary>
        /// Property names are lowercase with underscores because they are the JSON keys; renaming
        /// one changes the serialized output.
        /// </summary>
        public string turn_up { get; set; }
        public string turn_down { get; set; }

        /// <summary>
        /// No parameterless constructor exists, so a deserializer has to bind JSON keys to these
        /// constructor parameters.
        /// </summary>
        public ThumbWheelKeyStrokeAssignmentExtraInfo(string up, string down)
        {
            this.turn_up = up;
            this.turn_down = down;
        }
    }

    /// <summary>
    /// This is what a JSON object with the right structure should look like:
    /// {
    /// control_id:  mouse_grid_button
    /// task_id:     task_profile_switch 
    /// thumbwheel_action: 
    /// profiles_installed : ["default", "profile1", "profile2", "profile3"]
    /// }
    /// </summary>
    public class ProfileSettingsExtraInfo
    {
        public string control_id { get; set; }

        public string task_id { get; set; }

        public string thumbwheel_action { get; set; }

        public List<string> profiles_installed { get; set; }

        public ProfileSettingsExtraInfo(string controlId, string taskId, string thumbWheelAction, List<string> profiles)
        {
            control_id = controlId;
            task_id = taskId;
            thumbwheel_action = thumbWheelAction;

            // An empty list leaves profiles_installed null, so the field serializes as null or is
            // dropped rather than appearing as []. A null list throws here, since Count() is
            // called on it.
            if(profiles.Count() > 0)
            {
                // The caller's list is stored, not copied, so later changes to it show up in the
                // serialized output.
                profiles_installed = profiles;
            }
        }
    }

    /// <summary>
    /// This is what a JSON object with the right structure should look like:
    /// {
    ///     profileName : name of the profile
    ///     }
    /// </summary>
    public class PointScrollProfileSettingsExtraInfo
    {
        public string profileName { get; set; }

        public PointScrollProfileSettingsExtraInfo(string profile_name)
        {
            profileName = profile_name;
        }
    }

    /// <summary>
    /// This is what a JSON object with the right structure should look like:
    /// {
    /// button_id:  "input.input_id",  // the button being assigned.
    /// ext_id:     "action.action_id"
    /// }
    /// 
    /// </summary>
    public class EmojiAssignmentExtraInfo
    {
        public string button_id { get; set; }

        public string ext_id { get; set; }
        
        public EmojiAssignmentExtraInfo(string controlId, string extendedId)
        {
            // The constructor takes controlId but stores it as button_id, the key the JSON uses.
            button_id = controlId;
            ext_id = extendedId;
        }
    }
}
