/*
 * Swaps a device identity between two fixed id pairs, a real one and a substitute. The
 * two-argument overload maps either pair to the other in place; the one-argument overload only
 * maps the substitute back.
 */
namespace FenleRix
{
    static public class IchiLogicHandler
    { 
        static uint _ichiFakeDevId = 441275;
        static uint _ichiFakeExtId = 0;

        static uint _ichiDevId = 438296;
        static uint _ichiExtId = 3;

        static bool IsIchi(uint devId, uint extId)
        {
            return devId == _ichiDevId && extId == _ichiExtId;
        }

        /// <summary>
        /// Checks the device id alone, so the substitute matches with any extended id.
        /// </summary>
        static bool IsFakeIchi(uint devId)
        {
            return devId == _ichiFakeDevId;
        }

        public static void IchiHandler(ref uint devId, ref uint extId)
        {
            if (IsIchi(devId, extId))
            {
                devId = _ichiFakeDevId;
                extId = _ichiFakeExtId;
            }
            else if (IsFakeIchi(devId))
            {
                devId = _ichiDevId;
                extId = _ichiExtId;
            }
        }

        public static uint IchiHandler(ref uint devId)
        {
            if (IsFakeIchi(devId))
            {
                devId = _ichiDevId;
                return _ichiExtId;
            }

            // Not the substitute, so devId stays as given.
            return 0;
        }
    }
}
