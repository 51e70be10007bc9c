/*
 * Contract for a gesture option that exposes a single CleanUp call.
 */
namespace FenleRix.Util
{
    public interface IGestureOption
    {
        void CleanUp();
    }
}
