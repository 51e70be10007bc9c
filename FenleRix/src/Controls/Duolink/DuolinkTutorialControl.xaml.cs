/*
 * Shows a Duolink tutorial overlay with an optional looping video and a paragraph built from
 * resources with highlighted key names. Both constructors start the control hidden and point the
 * video at a file beside the application when that file exists; the device constructor also builds
 * the text. OpenTutorial sets IsDuolinkTutorialOpen, fades in, plays the video and records the
 * tutorial as seen. CloseWindow starts the fade-out and transition-out storyboards, and the two
 * completion handlers then hide the control, collapse the layer, stop the video and clear the
 * flag. The open flag guards both directions, so a repeated open or close call in that state does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.IO;

using FenleRix.Util;

namespace FenleRix.Controls.Duolink
{
    /// <summary>
    /// Interaction logic for DuolinkTutorialControl.xaml
    /// </summary>
    public partial class DuolinkTutorialControl : UserControl
    {
        public static readonly DependencyProperty DeviceUIProperty =
            DependencyProperty.Register("DeviceUI", typeof(FenleRix.Util.IDeviceUI), typeof(DuolinkTutorialControl), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDuolinkTutorialOpenProperty =
            DependencyProperty.Register("IsDuolinkTutorialOpen", typeof(bool), typeof(DuolinkTutorialControl), new PropertyMetadata(false));

        private const string _videoFileName = "duolink_tutorial.wmv";
        private const string _defaultImageFileName = "duolink_default.png";

        private Storyboard _tutorialTransitionIn;
        private Storyboard _tutorialTransitionOut;

        private bool _videoConfigured = false;
        private bool _videoLoading = false;

        public IDeviceUI DeviceUI 
        {
            get {return (IDeviceUI)GetValue(DeviceUIProperty);}
            set {SetValue(DeviceUIProperty, value);}
        }

        public bool IsDuolinkTutorialOpen
        {
            get { return (bool)GetValue(IsDuolinkTutorialOpenProperty); }
            set { SetValue(IsDuolinkTutorialOpenProperty, value); }
        }

        public DuolinkTutorialControl()
        {
            this.DataContext = this;
            // The Loaded handler caches the transition storyboards; until it runs they are null
            // and the open and close paths skip them.
            this.AddHandler(UserControl.LoadedEvent, new RoutedEventHandler(DuolinkTutorialControl_Loaded));
            this.InitializeComponent();
            // The control starts hidden; OpenTutorial makes it visible and the fade-out completion
            // hides it again.
            this.Visibility = System.Windows.Visibility.Hidden;

            this.InitializeVideo();
        }

        public DuolinkTutorialControl(IDeviceUI dev)
        {
            this.DeviceUI = dev;
            this.DataContext = this;
            this.AddHandler(UserControl.LoadedEvent, new RoutedEventHandler(DuolinkTutorialControl_Loaded));
            this.InitializeComponent();
            this.Visibility = System.Windows.Visibility.Hidden;

            this.InitializeVideo();

            try
            {
                // The resource text is cut at each "*" marker, and each marker plus the three
                // characters after it is replaced by the teal Duolink:TutorialFn text. For "A *xx*
                // B *xx* C" the runs are "A ", Fn, " B ", Fn, " C". The text needs two such
                // markers: if one is missing, IndexOf returns -1 and Substring throws, and the
                // catch logs the error and rethrows it, so the constructor fails.
                var tutorialString = this.DeviceUI.CoreWindow.Actual.TryFindResource("Duolink:TutorialText") as string;
                if(tutorialString != null)
                {
                    // clear text and create inlines
                    this.TutorialTextTextBox.Inlines.Clear();

                    // add normal text
                    Run normalPart = new Run(tutorialString.Substring(0, tutorialString.IndexOf("*")));
                    normalPart.Foreground = this.DeviceUI.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as Brush;
                    this.TutorialTextTextBox.Inlines.Add(normalPart);

                    // remove normal text
                    string fnAndNormal = tutorialString.Remove(0, tutorialString.IndexOf("*") + 4);

                    // add highlighted text
                    Run highlightPart = new Run(this.DeviceUI.CoreWindow.Actual.TryFindResource("Duolink:TutorialFn") as string);
                    highlightPart.Foreground = this.DeviceUI.CoreWindow.Actual.TryFindResource("TealHighlightBrush") as Brush;
                    this.TutorialTextTextBox.Inlines.Add(highlightPart);

                    // add normal part
                    this.TutorialTextTextBox.Inlines.Add(new Run(fnAndNormal.Substring(0, fnAndNormal.IndexOf("*"))) { Foreground = this.DeviceUI.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as Brush });

                    // add highlighted
                    Run highlightPartCopy = new Run(this.DeviceUI.CoreWindow.Actual.TryFindResource("Duolink:TutorialFn") as string);
                    highlightPartCopy.Foreground = this.DeviceUI.CoreWindow.Actual.TryFindResource("TealHighlightBrush") as Brush;
                    this.TutorialTextTextBox.Inlines.Add(highlightPartCopy);

                    // remove first normal and highlighted text
                    string lastPart = fnAndNormal.Remove(0, fnAndNormal.IndexOf("*") + 4);

                    // add normal part
                    Run lastPartRun = new Run(lastPart);
                    lastPartRun.Foreground = this.DeviceUI.CoreWindow.Actual.TryFindResource("GalvavoDefaultFontBrush") as Brush;
                    this.TutorialTextTextBox.Inlines.Add(lastPartRun);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
        }

        private void InitializeVideo()
        {
            // fallback first to video file
          var videoFile = string.Format ("{0}\\{1}\\{2}", Calbelia.SpecialFolder.GetFolderPath (Calbelia.SpecialFolder.SpecialFolderId.CurrentAppLocation).ToString (), "videos", _videoFileName);
            // Source is set only when the file exists; otherwise no media opens, and the
            // MediaOpened handler that hides the default image never runs.
            if (File.Exists(videoFile))
            {
                this.VideoTutorial.Source = new Uri(videoFile, UriKind.Absolute);
            }
        }

        private void VideoTutorial_MediaEnded(object sender, EventArgs e)
        {
            // Rewinding to zero and playing again loops the tutorial video indefinitely.
            this.VideoTutorial.Position = TimeSpan.FromSeconds(0);
            this.VideoTutorial.Play();
        }

        private void DuolinkTutorialControl_Loaded(object sender, RoutedEventArgs e)
        {
            this._tutorialTransitionIn = this.TutorialGrid.TryFindResource("TutorialTransitionInStoryboard") as Storyboard;
            this._tutorialTransitionOut = this.TutorialGrid.TryFindResource("TutorialTransitionOutStoryboard") as Storyboard;
        }

        private void CloseWindow()
        {
            // Returning when closed keeps a second click or shade press from restarting the
            // fade-out. The flag is cleared only in TransitionOut_Completed, once that animation
            // ends.
            if (!this.IsDuolinkTutorialOpen)
                return;
            // animation
            if (this._tutorialTransitionOut != null)
            {
                this._tutorialTransitionOut.Begin();
            }

            // Unlike the cached transition storyboards, the fade storyboards are looked up on each
            // call from TutorialContainerGrid's resources and are expected to exist.
            Storyboard fadeOut = this.TutorialContainerGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
            fadeOut.Begin();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow();
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // Hides the whole control once the fade-out finishes, returning it to the Hidden state
            // the constructors set.
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        public void OpenTutorial()
        {
            if (this.IsDuolinkTutorialOpen)
                return;
            // The flag is set before any animation starts, so calls made during the fade-in return
            // at the guard above.
            this.IsDuolinkTutorialOpen = true;
            Storyboard fadeIn = this.TutorialContainerGrid.TryFindResource("FadeInStoryboard") as Storyboard;
            fadeIn.Begin();
            try
            {
                this.VideoTutorial.Play();
            }
            catch(Exception)
            {
                throw;
            }
            this.Visibility = System.Windows.Visibility.Visible;
            this.TutorialLayer.Visibility = System.Windows.Visibility.Visible;

            // animation
            if (this._tutorialTransitionIn != null)
            {
                this._tutorialTransitionIn.Begin();
            }

            // Records the tutorial as seen each time it actually opens.
            Onboarding.OnboardingCtl.HasSeenDuolinkTutorial(true);
        }

        public void CloseTutorial()
        {
            CloseWindow();
        }

        private void TransitionOut_Completed(object sender, EventArgs e)
        {
            // Ending the transition collapses the overlay and clears the open flag so OpenTutorial
            // works again. It also stops the video so that it does not keep looping while hidden.
            this.TutorialLayer.Visibility = System.Windows.Visibility.Collapsed;
            this.IsDuolinkTutorialOpen = false;
            this.VideoTutorial.Stop();
        }

        private void TutorialShade_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.CloseWindow();
        }

        private void VideoTutorial_MediaOpened(object sender, RoutedEventArgs e)
        {
            this.VideoTutorial.Visibility = System.Windows.Visibility.Visible;
            // MediaEnded is subscribed only after the media has opened, so looping begins with the
            // first successful load; removing first keeps one handler however often it opens.
            this.VideoTutorial.MediaEnded -= VideoTutorial_MediaEnded;
            this.VideoTutorial.MediaEnded += VideoTutorial_MediaEnded;
            // Only a video with a positive length replaces the fallback image; _videoConfigured
            // records that the swap happened.
            if(this.VideoTutorial.NaturalDuration.TimeSpan.TotalSeconds > 0.0)
            {
                this._videoConfigured = true;
                this.VideoTutorial.Visibility = System.Windows.Visibility.Visible;
                this.DefaultImage.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
