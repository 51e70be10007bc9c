namespace FenleRix.Controls
{
    /// <summary>
    /// Values of the global invdir attribute of the thumbwheel feature (0x2150): 0 keeps the
    /// wheel's standard direction, 1 inverts it.
    /// </summary>
    public enum ScrollDir
    {
        StandardScroll = 0,
        InversedScroll = 1,
    }

    /// <summary>
    /// Hint sent with a feature settings change; Main (0) names the feature as a whole.
    /// </summary>
    public enum FeatureProperty
    {
        Main = 0,
    }
}
