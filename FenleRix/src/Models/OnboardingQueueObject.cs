/*
 * Describes one queued onboarding tutorial for a device. Two entries match on tutorial type,
 * device id and extended id, while CustomPath plays no part in matching or hashing.
 */
namespace FenleRix.Models
{
    public class OnboardingQueueObject
    {
        public OnboardingTutorials Type;
        public uint DeviceId;
        public uint DeviceExtendedId;
        public string CustomPath;

        public OnboardingQueueObject(OnboardingTutorials type, uint deviceId, uint deviceExtendedId, string customPath = null)
        {
            Type = type;
            DeviceId = deviceId;
            DeviceExtendedId = deviceExtendedId;
            CustomPath = customPath;
        }

        protected bool Equals(OnboardingQueueObject obj)
        {
            var other = obj;
            if (other == null)
            {
                return false;
            }

            return Type == other.Type && DeviceId == other.DeviceId && DeviceExtendedId == other.DeviceExtendedId;
        }

        /// <summary>
        /// With Type 1, DeviceId 2 and extended id 3: (1*397)^2 = 399, then 399*397 = 158403, and
        /// 158403^3 = 158400. The unchecked block lets large uint ids and the products wrap instead
        /// of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (int)DeviceId;
                return (hashCode * 397) ^ (int)DeviceExtendedId;
            }
        }
    }
}
