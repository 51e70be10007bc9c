/*
 * Carries the values for one apply-to-all button action in public mutable fields; each constructor
 * fills a different subset and leaves the other fields at their defaults.
 */
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;

namespace LanbeTro.Models
{
    public class ApplyAllButtonParameters
    {
        public uint DeviceId;
        public ushort FeatureId;
        public bool IsFnGesture;
        public Device DeviceModel;
        public ControlId ControlId;
        public GestureAction ApplyGestureAction;
        public uint CurrentDPI;

        /// <summary>
        /// Gesture form: sets ApplyGestureAction, while ControlId and CurrentDPI keep their default
        /// values.
        /// </summary>
        public ApplyAllButtonParameters(uint deviceId, ushort featureId, bool isFnGesture, GestureAction gestureAction, Device deviceModel)
        {
            DeviceId = deviceId;
            FeatureId = featureId;
            IsFnGesture = isFnGesture;
            ApplyGestureAction = gestureAction;
            DeviceModel = deviceModel;
        }

        /// <summary>
        /// Control form: sets ControlId and CurrentDPI, while ApplyGestureAction keeps its default
        /// value.
        /// </summary>
        public ApplyAllButtonParameters(uint deviceId, ushort featureId, bool isFnGesture, ControlId controlId, Device deviceModel, uint currentDPI)
        {
            DeviceId = deviceId;
            FeatureId = featureId;
            IsFnGesture = isFnGesture;
            ControlId = controlId;
            DeviceModel = deviceModel;
            CurrentDPI = currentDPI;
        }
    }
}
