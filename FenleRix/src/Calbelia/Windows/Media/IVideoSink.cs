using System;

namespace Calbelia.Windows.Media
{
    /// <summary>
    /// Denotes a video sink.
    /// </summary>
    public interface IVideoSink
    {
        /// <summary>
        /// VideoStart and VideoStop are TimeSpan offsets that a sink exposes to its video source.
        /// </summary>
        TimeSpan VideoStart { get; }
        TimeSpan VideoStop { get; }
    }
}
