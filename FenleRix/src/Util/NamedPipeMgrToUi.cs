/*
 * Holds only a shared, eagerly created static instance; the class has no state or behavior.
 */
namespace FenleRix.Util
{
    public class NamedPipeMgrToUi
    {
        public NamedPipeMgrToUi()
        {
        }

        public static NamedPipeMgrToUi Instance = new NamedPipeMgrToUi();
    }
}
