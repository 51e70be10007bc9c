using System.Windows.Controls.Primitives;

namespace FenleRix.Controls
{
    /// <summary>
    /// On/off switch (the crown's ratchet toggle, the Flow on/off switch): a ToggleButton whose
    /// IsChecked holds the state and whose Checked/Unchecked events report each change.
    /// </summary>
    public class KinematicSlider : ToggleButton
    {
    }
}
