// Stand-in for the DirectShow media player control of WPFMediaKit
// (WPFMediaKit.DirectShow.Controls.MediaUriElement), which no registry serves here. It hands
// the work on to WPF's own MediaElement, which it hosts: Source, Play, the position and
// duration in 100-ns units, and MediaOpened.
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFMediaKit.DirectShow.Controls
{
    /// <summary>
    /// Plays the media at Source.
    /// </summary>
    public class MediaUriElement : Decorator
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaUriElement),
                new PropertyMetadata(null, OnSourceChanged));

        public static readonly RoutedEvent MediaOpenedEvent =
            EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaUriElement));

        private readonly MediaElement _mediaElement = new MediaElement { LoadedBehavior = MediaState.Manual };

        public MediaUriElement()
        {
            _mediaElement.MediaOpened += (sender, e) => RaiseEvent(new RoutedEventArgs(MediaOpenedEvent, this));
            Child = _mediaElement;
        }

        /// <summary>
        /// Raised once the media at Source is open and its duration known.
        /// </summary>
        public event RoutedEventHandler MediaOpened
        {
            add { AddHandler(MediaOpenedEvent, value); }
            remove { RemoveHandler(MediaOpenedEvent, value); }
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Playing position, in 100-ns units.
        /// </summary>
        public long MediaPosition
        {
            get { return _mediaElement.Position.Ticks; }
            set { _mediaElement.Position = TimeSpan.FromTicks(value); }
        }

        /// <summary>
        /// Length of the open media, in 100-ns units; 0 while none is open.
        /// </summary>
        public long MediaDuration
        {
            get { return _mediaElement.NaturalDuration.HasTimeSpan ? _mediaElement.NaturalDuration.TimeSpan.Ticks : 0; }
        }

        public void Play()
        {
            _mediaElement.Play();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaUriElement)d)._mediaElement.Source = (Uri)e.NewValue;
        }
    }
}
