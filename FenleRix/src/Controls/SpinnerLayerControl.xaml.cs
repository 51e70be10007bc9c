/*
 * Shows a blocking spinner overlay, either a full loading spinner or a spinner on a
 * ButtonWithSpinner, and hides it again when the caller is done or when a timeout passes. Every
 * show call restarts a single DispatcherTimer set to the requested seconds, 35 by default, unless
 * a registry value overrides it. When the timer fires, the overlay is hidden and listeners get
 * OnTimerExpiredStatusChanged with the element that was active. A spinner ID remembered from the
 * last show call lets IncreaseSpinnerTimeout extend only the matching wait.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Calbelia;
using LanbeTro;

using Microsoft.Win32;

namespace FenleRix.Controls
{
    public class TimerExpiredStatusChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The element passed to the last show call, or null when the full loading spinner was
        /// used.
        /// </summary>
        public FrameworkElement ActiveElement;

        public TimerExpiredStatusChangedEventArgs(FrameworkElement activeElement)
        {
            ActiveElement = activeElement;
        }
    }

    /// <summary>
    /// Interaction logic for SpinnerLayerControl.xaml
    /// </summary>
    public partial class SpinnerLayerControl : UserControl
    {
        public delegate void TimerExpiredStatusEventHandler(object sender, TimerExpiredStatusChangedEventArgs e);

        #region Member Variables

        public event TimerExpiredStatusEventHandler OnTimerExpiredStatusChanged;

        /// <summary>
        /// Kept across calls: overloads without an ID leave the previous one in place, and it is
        /// copied into the timer's Tag.
        /// </summary>
        private string _lastSpinnerID;
        private FrameworkElement _lastUsedElement;
        private DispatcherTimer _asyncCallTimeoutTimer;

        #endregion Member Variables

        private void RaiseTimerExpiredStatusChangedEvent(FrameworkElement activeElement)
        {
            // With no subscribers the method returns before logging anything.
            if (OnTimerExpiredStatusChanged == null)
                return;

            ButtonWithSpinner activeButton = activeElement as ButtonWithSpinner;
            if (activeButton != null)
            {
                GarlanixTracer.TraceInformation($"Notify listeners spinner timer expired for button:{activeButton.Content?.ToString()}");
            }
            else
            {
                GarlanixTracer.TraceInformation($"Notify listeners spinner timer expired for Element:{activeElement?.GetType()}");
            }

            TimerExpiredStatusChangedEventArgs args = new TimerExpiredStatusChangedEventArgs(activeElement);            
            OnTimerExpiredStatusChanged(this, args);
        }

        private int _defaultTimeout = 35;

        public SpinnerLayerControl()
        {
            InitializeComponent();
            HideSpinnerLayer();
        }

        /// <summary>
        /// Returns the registry Timeout value in seconds when it is present, is not "0" and parses
        /// as an integer. A missing key, a missing value, text such as "abc" or a read error all
        /// give 0, which callers treat as no override.
        /// </summary>
        private int CheckRegistryKey()
        {
            try
            {
                RegistryKey key = RegistryUserKeys.GetRegistryKey(RegistryUserKeys.RegistryKeyId.REGKEY_ROOT_SPINNERLAYER);
                if (key != null)
                {
                    string timeoutGiven = (string)key.GetValue("Timeout", "0"); // default to 0
                    if (timeoutGiven != "0")
                    {
                        int timeoutConverted = 0;
                        if (Int32.TryParse(timeoutGiven, out timeoutConverted))
                        {
                            GarlanixTracer.TraceInformation("[Logging] Overwriting waiting state timout to:" + timeoutGiven);
                            return timeoutConverted;
                        }
                    }
                }
            }
            catch
            {
                GarlanixTracer.TraceError("[Logging] Error reading the registry for waiting timeout.");
            }
            return 0;
        }

        #region Spinner Timeout Logic

        private void InitializeTimer(int seconds)
        {
            GarlanixTracer.TraceInformation("Start");
            // A non-zero override replaces the requested seconds, so the registry value wins over
            // both the default and any value the caller passes.
            int overwriteSeconds = CheckRegistryKey();
            if (overwriteSeconds != 0)
                seconds = overwriteSeconds;

            // Stopping and detaching the old timer first means only one timeout is ever pending,
            // so a new show call restarts the countdown.
            StopTimer();
            _asyncCallTimeoutTimer = new DispatcherTimer();
            _asyncCallTimeoutTimer.Tick += _asyncCallTimeoutTimer_Tick;
            _asyncCallTimeoutTimer.Interval = System.TimeSpan.FromSeconds(seconds);
            _asyncCallTimeoutTimer.Tag = _lastSpinnerID;
            _asyncCallTimeoutTimer.Start();
        }

        private void StopTimer()
        {
            if (_asyncCallTimeoutTimer != null)
            {
                _asyncCallTimeoutTimer.Stop();
                _asyncCallTimeoutTimer.Tick -= _asyncCallTimeoutTimer_Tick;
                _asyncCallTimeoutTimer = null;
            }
        }

        private void ShowButtonWithSpinner(FrameworkElement frameworkElement)
        {
            GarlanixTracer.TraceInformation("Start");
            // Clears the spinner on the previous element before switching to the new one.
            HideButtonWithSpinner();

            if(frameworkElement != null && frameworkElement is ButtonWithSpinner)
                ((ButtonWithSpinner)frameworkElement).ShowSpinner = false;

            _lastUsedElement = frameworkElement;

            if (_lastUsedElement != null && _lastUsedElement is ButtonWithSpinner)
                ((ButtonWithSpinner)_lastUsedElement).ShowSpinner = true;
        }

        private void HideButtonWithSpinner()
        {
            GarlanixTracer.TraceInformation("Start");
            if (_lastUsedElement != null && _lastUsedElement is ButtonWithSpinner)
                ((ButtonWithSpinner)_lastUsedElement).ShowSpinner = false;
        }

        private void _asyncCallTimeoutTimer_Tick(object sender, System.EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");

            // Hiding stops the timer, so the timeout fires only once; hiding does not clear
            // _lastUsedElement, so the event still gets the element that was waiting.
            HideSpinnerLayer();
            RaiseTimerExpiredStatusChangedEvent(_lastUsedElement);
        }

        #endregion Spinner Timeout Logic

        #region Public Interface

        public void ShowSpinnerLayer(FrameworkElement frameworkElement)
        {
            GarlanixTracer.TraceInformation("Start");
            
            ShowSpinnerLayer(frameworkElement, _defaultTimeout);
        }

        public void ShowSpinnerLayer(FrameworkElement frameworkElement, int seconds)
        {
            GarlanixTracer.TraceInformation($"Start - seconds:{seconds}");
            InitializeTimer(seconds);

            ShowButtonWithSpinner(frameworkElement);
            // A null element means no button can show progress, so the full loading spinner is
            // shown as well as the layer.
            if (frameworkElement == null)
            {
                LoadingSpinner.Visibility = Visibility.Visible;
            }
            SpinnerLayer.Visibility = Visibility.Visible;

        }

        public void ShowSpinnerLayer(FrameworkElement frameworkElement, string spinnerID)
        {
            GarlanixTracer.TraceInformation($"Start - spinnerID:{spinnerID}");
            _lastSpinnerID = spinnerID;

            ShowSpinnerLayer(frameworkElement);
        }

        public void ShowSpinnerLayer(FrameworkElement frameworkElement, int seconds, string spinnerID)
        {
            GarlanixTracer.TraceInformation($"Start - seconds:{seconds} spinnerID:{spinnerID}");
            _lastSpinnerID = spinnerID; 
            
            ShowSpinnerLayer(frameworkElement, seconds);
        }

        public void IncreaseSpinnerTimeout(int seconds, string spinnerID)
        {
            GarlanixTracer.TraceInformation($"Start - seconds:{seconds} spinnerID:{spinnerID}");
            // When a registry override is set, the timeout is left unchanged.
            int overwriteSeconds = CheckRegistryKey();
            if (overwriteSeconds != 0)
                return;

            if (_lastSpinnerID == spinnerID && _asyncCallTimeoutTimer != null)
            {
                // Adds to the current interval, truncated to whole seconds: a 35-second wait
                // extended by 10 becomes 45. A non-matching ID or a stopped timer leaves it alone.
                _asyncCallTimeoutTimer.Interval = System.TimeSpan.FromSeconds(seconds + (long)_asyncCallTimeoutTimer.Interval.TotalSeconds);
                GarlanixTracer.TraceInformation($"New timer interval - seconds:{_asyncCallTimeoutTimer.Interval.TotalSeconds}");
            }
        }

        public void HideSpinnerLayer()
        {
            GarlanixTracer.TraceInformation("Start");
            // Errors while hiding are logged rather than thrown, so callers such as the
            // constructor and the timer tick carry on.
            try
            {
                // The timer is stopped first so that a hide made by the caller also cancels the
                // pending timeout event.
                StopTimer();
                HideButtonWithSpinner();

                LoadingSpinner.Visibility = Visibility.Hidden;
                SpinnerLayer.Visibility = Visibility.Hidden;
            }
            catch (System.Exception ex)
            {
                GarlanixTracer.TraceError("Exception in hiding the spinner layer");
                GarlanixTracer.TraceException(ex);
            }
        }
        #endregion Public Interface
    }
}
