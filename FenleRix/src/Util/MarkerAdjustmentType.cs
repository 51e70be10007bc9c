/*
 * Says which marker end is adjusted; None, the zero default, means neither.
 */
namespace FenleRix.Util
{
    public enum MarkerAdjustmentType
    {
        None,
        Begin,
        End
    }
}
