/*
 * Flow introduction panel with two entry points. One button opens the Flow onboarding tutorial
 * through the main window. The other sets IsFlowEnabled and raises the EnableFlow routed event.
 * The device comes from the DataContext into DeviceUI, which the tutorial, command and analytics
 * code reads without a null check. While the tutorial is open, HandleOnboardingCommands follows
 * the onboarding control's commands and unsubscribes itself on Close or Done; Done also sets
 * OnboardingDone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FenleRix.Controls.Onboarding;
using FenleRix.Util;
using System.ServiceModel.PeerResolvers;
using System.Linq.Expressions;

namespace FenleRix.Controls.Flow
{
    public partial class FlowIntroductionTextPanel : UserControl
    {
        public delegate void EnableFlowEventHandler(object sender, RoutedEventArgs e);

        public IDeviceUI DeviceUI
        {
            get { return (IDeviceUI)GetValue(DeviceUIProperty); }
            set { SetValue(DeviceUIProperty, value); }
        }

        /// <summary>
        /// Registered with no default value, so DeviceUI is null until a DataContext implementing
        /// IDeviceUI arrives.
        /// </summary>
        public static readonly DependencyProperty DeviceUIProperty =
                DependencyProperty.Register("DeviceUI",
                    typeof(IDeviceUI),
                    typeof(FlowIntroductionTextPanel), 
                    new PropertyMetadata());

        public bool OnboardingDone
        {
            get { return (bool)GetValue(OnboardingDoneProperty); }
            set { SetValue(OnboardingDoneProperty, value); }
        }
        /// <summary>
        /// Defaults to false and is set to true only by the Done onboarding command.
        /// </summary>
        public static readonly DependencyProperty OnboardingDoneProperty =
                DependencyProperty.Register("OnboardingDone",
                    typeof(bool),
                    typeof(FlowIntroductionTextPanel),
                    new PropertyMetadata());

        public bool IsFlowEnabled
        {
            get { return (bool)GetValue(IsFlowEnabledProperty); }
            set { SetValue(IsFlowEnabledProperty, value); }
        }
        public static readonly DependencyProperty IsFlowEnabledProperty =
                DependencyProperty.Register("IsFlowEnabled",
                    typeof(bool),
                    typeof(FlowIntroductionTextPanel),
                    new PropertyMetadata(false));

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the tunneling routing strategy
        public static readonly RoutedEvent EnableFlowEvent = EventManager.RegisterRoutedEvent(
            "EnableFlow", RoutingStrategy.Tunnel, typeof(EnableFlowEventHandler), typeof(FlowIntroductionTextPanel));

        // Provide CLR accessors for the event
        public event EnableFlowEventHandler EnableFlow
        {
            add { AddHandler(EnableFlowEvent, value); }
            remove { RemoveHandler(EnableFlowEvent, value); }
        }

        // This method raises the EnableFlow event
        public void RaiseEnableFlowEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FlowIntroductionTextPanel.EnableFlowEvent);
            // Raised with this panel as the source. Because the event tunnels, handlers run from
            // the root of the tree down to this panel.
            RaiseEvent(newEventArgs);
        }

        public void HandleOnboardingCommands(object sender, EventArgs e)
        {
            // The sender is ignored and e is cast directly, so any EventArgs other than
            // OnboardingCommandEventArgs throws InvalidCastException.
            OnboardingCommandEventArgs eventArgs = (OnboardingCommandEventArgs)e;

            switch (eventArgs.CommandArg)
            {
                case OnboardingCommandEnum.None:
                    {
                        break;
                    }
                case OnboardingCommandEnum.Navigate:
                    {
                        // CommandParameter is passed to Process.Start, so the shell opens it with
                        // its default handler.
                        System.Diagnostics.Process.Start(eventArgs.CommandParameter);
                        break;
                    }
                case OnboardingCommandEnum.Close:
                    {
                        // Close stops listening for commands but leaves OnboardingDone unchanged.
                        DeviceUI.CoreWindow.Actual.OnboardingCtl.OnboardingCommand -= HandleOnboardingCommands;

                        GarlanixAnalytics.UIToAnalytics.AddEvent("onboarding_closed", DeviceUI.DeviceId.ToString("x"), "flow", "", "", "", new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));

                        break;
                    }
                case OnboardingCommandEnum.Done:
                    {
                        OnboardingDone = true;

                        DeviceUI.CoreWindow.Actual.OnboardingCtl.OnboardingCommand -= HandleOnboardingCommands;

                        GarlanixAnalytics.UIToAnalytics.AddEvent("onboarding_completed", DeviceUI.DeviceId.ToString("x"), "flow", "", "", "", new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));
                        break;
                    }
            }
        }

        public FlowIntroductionTextPanel()
        {
            InitializeComponent();

            this.DataContextChanged += FlowIntroductionTextPanel_DataContextChanged;
        }

        private void FlowIntroductionTextPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not an IDeviceUI leaves the previous DeviceUI in place.
            if (this.DataContext is IDeviceUI)
                DeviceUI = (IDeviceUI) this.DataContext;
        }

        private void BeginTutorialButton_Click(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps exactly one subscription, because
            // removing a handler that is not attached does nothing. Repeated clicks therefore do
            // not make each command run twice.
            DeviceUI.CoreWindow.Actual.OnboardingCtl.OnboardingCommand -= HandleOnboardingCommands;
            DeviceUI.CoreWindow.Actual.OnboardingCtl.OnboardingCommand += HandleOnboardingCommands;

            DeviceUI.CoreWindow.MainWindow_ShowOnboarding(OnboardingTutorials.Flow, DeviceUI.DeviceId, DeviceUI.ExtendedId);
        }

        private void EnableFlowButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before the event is raised, so handlers already see IsFlowEnabled as
            // true.
            IsFlowEnabled = true;
            RaiseEnableFlowEvent();
        }
    }
}
