/*
 * Shows the window's modal dialog for a given ModalTypes value and returns the pressed button when
 * it closes. ShowModal first checks whether a modal is already on screen (_curModalType not None).
 * If so, it queues the new request in ModalQueue and leaves. Otherwise it disables the window and
 * device areas, stores the message and title, and resets every panel through
 * HideModalButtonsAndImages. Then, per type, it shows the matching buttons, logos and links and
 * starts the entrance storyboards. ModalButton_Click stores the clicked button's Tag in
 * _lastModalButton and starts the exit storyboards, and ModalTransitionOut_Completed hands off to
 * ReturnFromModal.
 */
using GarlanixAnalytics;
using FenleRix.Util;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;

namespace FenleRix
{
    public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
    {
        /// <summary>
        /// The default empty title collapses the title textblock. For example, with a
        /// GenericMessage open, an OkayMessage call is queued and nothing on screen changes. A
        /// second call equal to the open modal falls through and redraws it. A KirosWarning call
        /// always replaces whatever is open.
        /// </summary>
        public void ShowModal(ModalTypes type, string message, string title = "")
        {
            /* 
                * Bridge may throw back to the UI a modal while another one is already opened on screen.
                * The incoming modal is queued, unless it matches the current one,
                * is already queued, or is a Kiros warning.
                */
            if (_curModalType != ModalTypes.None)
            {
                // Rebuilds the open modal from the stored type, text and title so it can be
                // compared with the request through ModalQueueObject.Equals.
                var curModal = new ModalQueueObject(_curModalType, ModalText, ModalTitleText);
                var newModal = new ModalQueueObject(type, message, title);

                // KirosWarning skips the queue and is drawn over the current modal at once. The
                // modal it covers is not put into ModalQueue here.
                if (!newModal.Equals(curModal) && newModal.Type != ModalTypes.KirosWarning)
                {                    
                    // The Contains check keeps one queue entry per distinct request. The return
                    // leaves the visible modal and all stored state untouched.
                    if (!ModalQueue.Contains(newModal)) ModalQueue.Enqueue(newModal);
                    return;
                }
            }

            /* 
                Show regardless of if a current operation is in process.
                must show prior to a potential long operation
             */

            DisableAreas();
            // LoadedDevice is null when no device view is loaded, so only the window's own areas
            // are disabled then.
            if (LoadedDevice != null) LoadedDevice.DisableAreas();

            /*
                Reasoning - this happens when queueing modals that use the ModalText 
                and we need to preserve the prior message upon returning. 
            */
            ModalText = message;
            // These fields are written only after the queue check. A queued modal therefore cannot
            // overwrite the text of the one on screen.
            ModalTitleText = title;

            //If we don't have a title, we don't want to display anything yet
            ModalTitleTextblock.Visibility = string.IsNullOrWhiteSpace(title) ? Visibility.Collapsed : Visibility.Visible;
            //If we don't have a message flag the textblock as collapsed
            ModalTextblock.Visibility = message == null ? Visibility.Collapsed : Visibility.Visible;
            // Shade and layer are shown before the switch. The default branch hides them again for
            // types without a case, but _curModalType keeps that type.
            ModalShade.Visibility = Visibility.Visible;
            ModalLayer.Visibility = Visibility.Visible;

            // From here on, a later ShowModal call treats this type as the open modal and queues
            // behind it.
            _curModalType = type;

            /* Prepopulate with the following attrs:
             * Hide all clickable, interactive dialog buttons
             * Hide optional modal icons that may have been used in prior dialogs
             * Hide any logo icons
             */

            // Collapse every button panel; each modal type shows its own below
            HideModalButtonsAndImages();

            // Each case makes its own panels visible and then starts _modalTransitionIn. Each
            // storyboard is checked for null before Begin.
            switch (type)
            {
                case ModalTypes.RestoreDefaults:
                    {
                        CancelContinueButtons.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }

                case ModalTypes.InstallUpdates:
                case ModalTypes.ClearHostChannel:
                case ModalTypes.AppProfileDelete:
                case ModalTypes.RestoreFlowDefaults:
                case ModalTypes.EnableDeveloperMode:
                case ModalTypes.DisableDeveloperMode:
                    {
                        CancelContinueButtons.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.InteractiveUpdates:
                    {
                        InstallLaterContinueButtons.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                // The margin of 5 applies only while the window is expanded.
                // HideModalButtonsAndImages does not reset margins, so otherwise the panel keeps
                // its current margin.
                case ModalTypes.LaterInstallUpdates:
                    CancelContinueSkipButtons.Visibility = Visibility.Visible;
                    if (_isWindowExpanded)
                    {
                        CancelContinueSkipButtons.Margin = new Thickness(5);
                    }

                    if (_modalTransitionIn != null)
                    {
                        _modalTransitionIn.Begin();
                    }
                    break;
                case ModalTypes.GenericMessage:
                case ModalTypes.UnknownFeatures:
                    {
                        ContinueButton.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.OkayMessage:
                    {
                        OkayButton.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.RelaunchUI:
                    {
                        OkayButton.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.CrosslinkDevices:
                    {
                        ContinueButton.Visibility = Visibility.Visible;
                        CrosslinkDevicePanel.Visibility = Visibility.Visible;
                        // Registry.GetValue returns null when the key or value is missing.
                        // Concatenating null with "\\SetPoint.exe" then yields just
                        // "\\SetPoint.exe", a relative path.
                        var setpointPath = (Registry.GetValue(
                            @"HKEY_LOCAL_MACHINE\SOFTWARE\Calbelia\EvtMgr6",
                            "InstallLocation",
                            null) as string) + "\\SetPoint.exe";
                        // An existing SetPoint.exe selects the LaunchSetpoint resource text,
                        // otherwise DownloadSetpoint. A missing resource key yields null text.
                        ModalLaunchSetpointButtonText.Text = TryFindResource(File.Exists(setpointPath) ? "LaunchSetpoint" : "DownloadSetpoint") as string;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.RemoveFlowHost:
                    {
                        CancelContinueButtons.Visibility = Visibility.Visible;
                        // An analytics event is recorded each time this modal opens, before its
                        // animation starts.
                        UIToAnalytics.AddEvent("ui", "modal", "remove_flow_host", "", "open");
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.Login:
                    {
                        CancelLoginButtons.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.ApplyTaskToAllProfiles:
                    {
                        CancelContinueButtons.Visibility = Visibility.Visible;                        
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.UseGlobalPointAndScrollSettings:
                    {
                        CancelContinueButtons.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.UseAppSpecificPointAndScrollSettings:
                    {
                        CancelContinueButtons.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                // This is the only case that shows ModalShadeLight, and HideModalButtonsAndImages
                // does not hide it again. _modalAdditionalIn runs before the main transition.
                case ModalTypes.HorizontalScrollWarning:
                    {
                        if (_modalAdditionalIn != null)
                        {
                            _modalAdditionalIn.Begin();
                        }
                        ModalShadeLight.Visibility = Visibility.Visible;
                        OkayLearnMoreButtons.Visibility = Visibility.Visible;

                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.HorizontalScrollEnableDisable:
                    {
                        if (_modalAdditionalIn != null)
                        {
                            _modalAdditionalIn.Begin();
                        }
                        OkayLearnMoreButtons.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.KirosWarning:
                    {
                        if (_modalAdditionalIn != null)
                        {
                            _modalAdditionalIn.Begin();
                        }
                        // This margin, like the one in LaterInstallUpdates, is not reset by
                        // HideModalButtonsAndImages, so it stays for later modals.
                        ModalTextblock.Margin = new Thickness(5);
                        // Plays the dismiss-download-buttons exit animation, the same resource
                        // ModalButton_Click uses.
                        var dismissDownloadButtonsOut = PresentationGrid.TryFindResource("DismissDownloadButtonsOutStoryboard") as Storyboard;
                        if (dismissDownloadButtonsOut != null)
                        {
                            dismissDownloadButtonsOut.Begin();
                        }
                        // With 0 or 1 entries in DisplayDeviceStatusCollection, both ConfigureNow
                        // and AddDevice are offered. With 2 or more, only ConfigureNow is shown.
                        if (DisplayDeviceStatusCollection.Count < 2)
                        {
                            ConfigureNowAddDeviceButtons.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // user is in a broken state already, and this should be minority pop-up - launch config UI
                            ConfigureNowButton.Visibility = Visibility.Visible;
                        }
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.KirosAvailable:
                    {
                        // The dialog links are refreshed before the wide entrance animation.
                        UpdateModalDialogLinks();

                        if (_modalAdditionalWideIn != null)
                        {
                            _modalAdditionalWideIn.Begin();
                        }
                        // Hidden rather than Collapsed keeps the text block's space in the layout
                        // while the image and link text take its place.
                        ModalTextblock.Visibility = Visibility.Hidden;

                        CancelDownloadButtons.Visibility = Visibility.Visible;
                        BodyDialogImage.Visibility = Visibility.Visible;
                        ModalLinkTextblock.Visibility = Visibility.Visible;

                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.DownloadBolt: // Used for both, but reusing this modal for any managed download until we have artwork
                    {
                        if (_modalAdditionalIn != null)
                        {
                            _modalAdditionalIn.Begin();
                        }
                        ModalTextblock.Visibility = Visibility.Hidden;
                        BoltCancelDownloadButtons.Visibility = Visibility.Visible;

                        // _modalDialogParameter is turned into a DownloadBoltIcons value. A value
                        // matching neither case leaves both logos hidden from the earlier reset.
                        var modalparam = (DownloadBoltIcons)Enum.ToObject(typeof(DownloadBoltIcons), _modalDialogParameter);
                        switch (modalparam)
                        {
                            case DownloadBoltIcons.GarlanixBolt:
                                BoltLogoModal.Visibility = Visibility.Visible;
                                break;
                            case DownloadBoltIcons.GarlanixUnifying:
                                UnifyingLogoModal.Visibility = Visibility.Visible;
                                break;
                        }
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                case ModalTypes.KirosNPICrosslinkDevices:
                    {
                        if (_modalAdditionalIn != null)
                        {
                            _modalAdditionalIn.Begin();
                        }

                        CancelLaunchOptionsPlusButtons.Visibility = Visibility.Visible;
                        KirosNPICrosslinkDevicePanel.Visibility = Visibility.Visible;
                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }
                        break;
                    }
                // Unlike KirosAvailable, this case makes no button panel visible itself. It plays
                // DismissDownloadButtonsInStoryboard after the entrance transition instead.
                case ModalTypes.KirosReleaseAvailable:
                    {
                        UpdateModalDialogLinks();

                        if (_modalAdditionalWideIn != null)
                        {
                            _modalAdditionalWideIn.Begin();
                        }
                        ModalTextblock.Visibility = Visibility.Hidden;

                        BodyDialogImage.Visibility = Visibility.Visible;
                        ModalLinkTextblock.Visibility = Visibility.Visible;

                        if (_modalTransitionIn != null)
                        {
                            _modalTransitionIn.Begin();
                        }

                        // The resource is looked up on PresentationGrid, and a missing storyboard
                        // is skipped silently.
                        var dismissDownloadButtonsIn = PresentationGrid.TryFindResource("DismissDownloadButtonsInStoryboard") as Storyboard;
                        if (dismissDownloadButtonsIn != null)
                        {
                            dismissDownloadButtonsIn.Begin();
                        }
                        break;
                    }
                // Only the shade and layer are hidden again. The disabled areas and the stored
                // type, text and title remain as set above.
                default:
                    {
                        ModalShade.Visibility = Visibility.Hidden;
                        ModalLayer.Visibility = Visibility.Hidden;
                        break;
                    }
            }
        }

        /// <summary>
        /// Collapses every button panel and hides the logos, image and link of the modal; each
        /// modal type then shows what it needs.
        /// </summary>
        private void HideModalButtonsAndImages()
        {
            // Chained assignment gives every panel the same Collapsed value, so none takes layout
            // space until a case shows it.
            CrosslinkDevicePanel.Visibility =
                CancelContinueSkipButtons.Visibility =
                CancelContinueButtons.Visibility =
                InstallLaterContinueButtons.Visibility =
                ContinueButton.Visibility =
                OkayButton.Visibility =
                CancelLoginButtons.Visibility =
                OkayLearnMoreButtons.Visibility =
                ConfigureNowButton.Visibility =
                CancelDownloadButtons.Visibility =
                ConfigureNowAddDeviceButtons.Visibility =
                BoltCancelDownloadButtons.Visibility =
                KirosNPICrosslinkDevicePanel.Visibility =
                CancelLaunchOptionsPlusButtons.Visibility =
                DismissDownloadButtons.Visibility =
                FirmwareContinueCancelButtons.Visibility =
                FirmwareContinueButton.Visibility =
                FirmwareCancelButton.Visibility = Visibility.Collapsed;

            // Logos, the body image and the link use Hidden, so their layout space is kept while
            // invisible.
            BoltLogoModal.Visibility = Visibility.Hidden;
            UnifyingLogoModal.Visibility = Visibility.Hidden;
            BodyDialogImage.Visibility = Visibility.Hidden;
            ModalLinkTextblock.Visibility = Visibility.Hidden;
        }

        private void ModalButton_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a ButtonTypes value. Any other Tag makes the cast throw, and a
            // sender that is not a FrameworkElement gives a null reference.
            _lastModalButton = (ButtonTypes)(sender as FrameworkElement).Tag;
            // _lastModalButton is set before the exit animation starts, so it is already filled in
            // when ReturnFromModal runs.
            if (_modalTransitionOut != null)
            {
                _modalTransitionOut.Begin();
            }
            // Also plays the dismiss-download-buttons exit animation, matching the entrance one
            // started for KirosReleaseAvailable.
            var dismissDownloadButtonsOut = PresentationGrid.TryFindResource("DismissDownloadButtonsOutStoryboard") as Storyboard;
            if (dismissDownloadButtonsOut != null)
            {
                dismissDownloadButtonsOut.Begin();
            }
        }

        /// <summary>
        /// Runs ReturnFromModal once the exit animation has finished, not when the button is
        /// clicked.
        /// </summary>
        private void ModalTransitionOut_Completed(object sender, EventArgs e)
        {
            ReturnFromModal();
        }
    }
}
