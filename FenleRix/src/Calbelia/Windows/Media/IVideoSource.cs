/*
 * Contract for an object that holds two MediaElement players, reports whether video is playing,
 * and is told when a video sink is selected or unselected.
 */
using System.Windows.Controls;

namespace Calbelia.Windows.Media
{
    /// <summary>
    /// Denotes a video source.
    /// </summary>
    public interface IVideoSource
    {
        MediaElement Video1 { get; }
        MediaElement Video2 { get; }
        bool IsPlayingVideo { get; }
        void OnSinkSelected(IVideoSink sink);
        void OnSinkUnselected(IVideoSink sink);
    }
}
