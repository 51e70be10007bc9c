/*
 * A plain holder for one slide's container grid, text, animated media element, still image and
 * media length.
 */
using System;
using System.Windows;
using WPFMediaKit.DirectShow.Controls;
using System.Windows.Controls;


namespace FenleRix.Controls.Duolink {
    public class Slide {
        public Grid Container;
        public string text;
        public MediaUriElement animation;
        public Image staticImage;
        public TimeSpan mediaDuration;
    }
}
