/*
 * Numeric ids for additional Flow features, and a side value.
 */
namespace FenleRix.Models
{
    public enum FlowAdditionalFeatureId
    {
        KeyboardLink = 616400,
        CopyPaste = 616401,
        HotCorners = 616402,
        CtrlKey = 616403,
    }

    /// <summary>
    /// default(Side) is Left, because None is 4.
    /// </summary>
    public enum Side
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
        None = 4,
    }
}
