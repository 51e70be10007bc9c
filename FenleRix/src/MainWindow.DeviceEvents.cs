/*
 * Handles input routing, launches helper tools, and processes routed device events for the main
 * window. Keys go to an open modal first, then to the add-device panel, and anything left over
 * goes to the LoadedDevice control. The launch handlers try a local executable, then a
 * registry-recorded one, and finally fall back to a web page. The device handlers keep three
 * collections in step: CoreReceiverStatusCollection and CoreDeviceStatusCollection are keyed by
 * slot (UniqueId), and SharedDeviceStatusCollection is keyed by DeviceId;
 * DisplayDeviceStatusCollection is updated alongside the shared list. Each device event handler
 * first calls RespondToIpcAvailable while _isIpcAvailable is false, and only then updates the
 * collections, the LoadedDevice control and the visible view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Internals;
using Calbelia;
using FenleRix.Controls;
using FenleRix.Models;
using FenleRix.Util;
using LogiRegistry = LanbeTro.Helpers.RegistryHelper;
using UiToMgrMessages = FenleRix.Util.UiToMgrMessages;
using LanbeTro;
using LanbeTro.Helpers;
using GarlanixAnalytics;

namespace FenleRix
{
  public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
  {
    #region Input Event Overrides

    //--------------------------------------------------------------------------
    private void MainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    //--------------------------------------------------------------------------
    {
      // Modal keys apply to every modal except KirosWarning, so Return and Escape never dismiss
      // that warning; the device event handlers below close it instead.
      if (ModalTypes.None != _curModalType && _curModalType != ModalTypes.KirosWarning)
      {
        // Process modal keys
        if (System.Windows.Input.Key.Return == e.Key)
        {
          // Return counts as the Continue button: the choice is stored in _lastModalButton before
          // the out-transition starts, if one exists. Setting Handled keeps the key from also
          // reaching the loaded device below.
          _lastModalButton = ButtonTypes.Continue;
          if (null != _modalTransitionOut) _modalTransitionOut.Begin();
          e.Handled = true;
        }
        else if (System.Windows.Input.Key.Escape == e.Key)
        {
          // Escape counts as the Cancel button and follows the same path as Return.
          _lastModalButton = ButtonTypes.Cancel;
          if (null != _modalTransitionOut) _modalTransitionOut.Begin();
          e.Handled = true;
        }
      }
      else
      {
        // Process input key
        if (_isAddDeviceOpen && System.Windows.Input.Key.Escape == e.Key)
        {
          // Escape closes the add-device panel the same way its close button does, but e.Handled
          // stays false, so the loaded device still receives the key.
          AddDeviceClose_Click(this, null);
        }
      }

      // Keys not consumed above go to the loaded device control, and its Handled result is copied
      // back so routing stops if the control used the key.
      if (!e.Handled && LoadedDevice != null)
      {
        var newArgs = LoadedDevice.ExternalKeyDown(e);
        e.Handled = newArgs.Handled;
      }
    }

    #endregion Input Event Overrides

    #region Event handlers

    //--------------------------------------------------------------------------
    private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // Only Button senders are handled; any other sender is ignored.
      if (!(sender is System.Windows.Controls.Button btn)) return;

      // The address comes from the button's Content when that text starts with "http", and
      // otherwise from its Tag, so a button with readable caption text must carry its address in
      // Tag.
      string url = btn.Content.ToString().StartsWith("http") ? btn.Content.ToString() : btn.Tag.ToString();

      try
      {
        // Process.Start with an address opens it with the system's default handler; any launch
        // failure is shown to the user as a message box.
        Process.Start(url);
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }

    //--------------------------------------------------------------------------
    public void DeviceSelect_Click(object sender, RoutedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // The clicked element's Tag must hold a SharedDeviceStatus; if it does not, the click does
      // nothing.
      if (!(sender is FrameworkElement btn)) return;

      SharedDeviceStatus status = btn.Tag as SharedDeviceStatus;
      if (status == null) return;

      // A missing transition storyboard is only logged, and ShowDevice still runs, so the device
      // view opens without the animation.
      Storyboard devSelStory = DeviceListGrid.TryFindResource("TransitionToDeviceStoryboard") as Storyboard;
      if (devSelStory != null)
      {
        devSelStory.Begin();
      }
      else
      {
        GarlanixTracer.TraceWarning("DeviceSelect_Click() Failed to find TransitionToDeviceStoryboard, Device Selector state may break!");
      }

      ShowDevice(status.DeviceId, true);
    }

    //--------------------------------------------------------------------------
    private void UnifyingButton_Click(object sender, RoutedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // Analytics are recorded only when a device is loaded; the id is sent as lowercase hex, e.g.
      // DeviceId 0x4082 becomes "4082".
      if (null != LoadedDevice)
      {
        UIToAnalytics.AddEvent("ui", "button_click", "advanced_unifying_app",
          AnalyticsStrings.GetUDID(LoadedDevice.DeviceId), LoadedDevice.DeviceId.ToString("x"));
      }

      // Lookup order: a fixed path under Program Files, then the registry-recorded path, then a
      // web page; each successful launch returns immediately.
      StringBuilder path = new StringBuilder();
      path.Append(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFiles));
      path.Append("\\Unifying\\DJCUHost.exe");
      if (File.Exists(path.ToString()))
      {
        /* Launch local copy ... */
        GarlanixTracer.TraceInformation($"DJCU - Launching from LOCAL install");
        Process.Start(path.ToString());
        return;
      }

      /* .. otherwise check registry key locations */
      var dJCUPath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Calbelia\Unifying",
        "ExecutablePath", null) as string;
      var dJCUName = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Calbelia\Unifying",
        "ExecutableName", null) as string;
      if ((dJCUPath != null) && (dJCUName != null))
      {
        // The registry path and name are joined with no separator, so ExecutablePath must already
        // end with a backslash for the combined file to be found.
        path = new StringBuilder(dJCUPath);
        path.Append(dJCUName);
        if (File.Exists(path.ToString()) == true)
        {
          GarlanixTracer.TraceInformation($"DJCU - Launching from Registry Key install");
          Process.Start(path.ToString());
          return;
        }
      }

      /* If we got here, DJCU is NOT installed ... */
      try
      {
        /* ... so launch our support website DJCU page */
        GarlanixTracer.TraceInformation($"DJCU - Launching web browser");
        // The page address is the UrlBase resource plus "unifying" when the resource exists, and a
        // built-in address otherwise.
        string urlBase = TryFindResource("UrlBase") as string;
        Process.Start(urlBase != null ? urlBase + "unifying" : "http://www.vendor.example/unifying");
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }

    #region LogiBolt Checking
    //--------------------------------------------------------------------------
    private Boolean isBoltAppInstalled()
    //--------------------------------------------------------------------------
    {
      // The path is built from the CommonAppData folder plus a second special-folder value; an
      // empty CommonAppData result returns false before any file check.
      StringBuilder path = new StringBuilder();
      path.Append(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonAppData));
      if (0 == path.Length)
      {
        GarlanixTracer.TraceInformation("LogiBolt app not exist");
        return false;
      }
      else
      {
        path.Append("\\");
        path.Append(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LogiWebConnect));
      }

      GarlanixTracer.TraceInformation("LogiBolt app location is ", path.ToString());
      // The result is simply whether a file exists at the combined path.
      if (File.Exists(path.ToString()))
      {
        GarlanixTracer.TraceInformation($"LogiBolt app exist");
        return true;
      }
      else
      {
        GarlanixTracer.TraceInformation($"LogiBolt app not exist");
        return false;
      }
    }
    #endregion LogiBolt Checking

    #region Explore BoltApp Button
    //--------------------------------------------------------------------------
    private void BoltButton_Click(object sender, RoutedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // All launch logic lives in LaunchLogiWebConnect.
      LaunchLogiWebConnect();
    }
    #endregion Explore BoltApp Button

    //--------------------------------------------------------------------------
    private void BluetoothButton_Click(object sender, RoutedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // As with the other launch buttons, analytics are recorded only when a device is loaded.
      if (null != LoadedDevice)
      {
        UIToAnalytics.AddEvent("ui", "button_click", "add_bluetooth_device",
          AnalyticsStrings.GetUDID(LoadedDevice.DeviceId), LoadedDevice.DeviceId.ToString("x"));
      }

      // Opens the Windows Bluetooth settings applet through control.exe.
      Process.Start("control", "bthprops.cpl");
    }

    //--------------------------------------------------------------------------
    private void LaunchSetpoint_Click(object sender, RoutedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // The install directory is read from the registry and the executable name is appended to it.
      string spDir = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Calbelia\EvtMgr6",
                      "InstallLocation", null) as string;
      string spExe = spDir + "\\SetPoint.exe"; // this hard-coding is OK

      if (File.Exists(spExe))
      {
        /* Launch local copy .. */
        GarlanixTracer.TraceInformation($"SetPoint - Launching from Registry Key install");
        // The local copy is started with the "/s" argument.
        Process.Start(spExe, "/s");
        return;
      }

      try
      {
        /* ... otherwise launch our support website Software page */
        GarlanixTracer.TraceInformation($"SetPoint - Launching web browser");
        // With no local install, the SupportUrlBase resource plus "software/setpoint" is opened,
        // or a built-in address if the resource is missing.
        string urlBase = TryFindResource("SupportUrlBase") as string;
        Process.Start(urlBase != null ? urlBase + "software/setpoint" : "http://support.vendor.example/software/setpoint");
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }

    //--------------------------------------------------------------------------
    public void ClearHostChannel(HostInfoModel him)
    //--------------------------------------------------------------------------
    {
      // A null model is ignored. Otherwise the model is kept in _lastHostInfoModel for the time
      // the ClearHostChannel modal is open, and the modal text comes from the
      // "Modal:ClearHostChannel" resource.
      if (null == him) return;

      _lastHostInfoModel = him;

      ShowModal(ModalTypes.ClearHostChannel, TryFindResource("Modal:ClearHostChannel") as string, "");
    }

    /// <summary>
    /// Highlights of the four edges of the screen, created by InitializeFlow.
    /// </summary>
    private FenleRix.Controls.Flow.FlowScreenEdgeHighlightWindow bottomEdgeHighlight;
    private FenleRix.Controls.Flow.FlowScreenEdgeHighlightWindow topEdgeHighlight;
    private FenleRix.Controls.Flow.FlowScreenEdgeHighlightWindow leftEdgeHighlight;
    private FenleRix.Controls.Flow.FlowScreenEdgeHighlightWindow rightEdgeHighlight;

    /// <summary>
    /// Thickness in pixels of a screen edge highlight.
    /// </summary>
    private const int FlowScreenEdgeSize = 5;

    //--------------------------------------------------------------------------
    public void MainWindow_ShowScreenEdge(DeviceBase devBase, uint deviceId)
    //--------------------------------------------------------------------------
    {
      // Without host info nothing changes on screen. The four highlight windows are used without
      // null checks, so they must already exist when this runs.
      if (FlowHostInfoDict == null)
      {
        GarlanixTracer.TraceInformation(string.Format($"MainWindow_ShowScreenEdge() - FlowHostInfoDict is not available for device id : {deviceId}"));
        return;
      }

      // All four edges are hidden first, so afterwards only the edges belonging to the current
      // host's bridges stay visible.
      bottomEdgeHighlight.HideEdge();
      topEdgeHighlight.HideEdge();
      leftEdgeHighlight.HideEdge();
      rightEdgeHighlight.HideEdge();
      foreach (CustomHostInfoObject customHostInfoObj in devBase.HostInfoCollection)
      {
        // CurrentHost is zero-based while DisplayId is one-based: CurrentHost 1 matches the host
        // whose DisplayId is 2.
        if (devBase.GlobalFlowSettings.CurrentHost == (customHostInfoObj.DisplayId - 1))
        {
          // Each bridge with an edge lights the matching side; several bridges on the same side
          // just call ShowEdge again.
          foreach (BridgeObject obj in customHostInfoObj.BridgeCollection.Where(x => x.Edge != Models.Side.None))
          {
            switch (obj.Edge)
            {
              case Side.Bottom:
                bottomEdgeHighlight.ShowEdge();
                break;
              case Side.Top:
                topEdgeHighlight.ShowEdge();
                break;
              case Side.Left:
                leftEdgeHighlight.ShowEdge();
                break;
              case Side.Right:
                rightEdgeHighlight.ShowEdge();
                break;
            }
          }
        }
      }
    }

    //--------------------------------------------------------------------------
    public void MainWindow_HideScreenEdge()
    //--------------------------------------------------------------------------
    {
      // Uses FadeEdge rather than the HideEdge used when refreshing, so edges fade out instead of
      // disappearing at once.
      bottomEdgeHighlight.FadeEdge();
      topEdgeHighlight.FadeEdge();
      leftEdgeHighlight.FadeEdge();
      rightEdgeHighlight.FadeEdge();
    }

    //--------------------------------------------------------------------------
    private void RespondToIpcAvailable()
    //--------------------------------------------------------------------------
    {
      // The first block runs only while _isIpcAvailable is false; the flag is set at the end, so
      // later calls skip it.
      if (!_isIpcAvailable)
      /* Things to do when connection comes live ... */
      {
        // In DFU mode neither the pending-updates check nor the plugin list request is sent.
        if (!IsDfuMode)
        {
          PostToMgr.SendPendingUpdatesAvailableCheck();

          // let root re-send device list which we may have missed due to root delay
          PostToMgr.SendGetPluginList(UiToMgrMessages.SendGetPluginList.Filter.all);
        }
      }

      /* Things to do whenever connection goes live or dead ... */
      if (IsDfuMode)
      {
        // In DFU mode _hasPendingUpdates is cleared on every call, not only on the first.
        _hasPendingUpdates = false;
      }

      // Set last so the first-connection work above has already run.
      _isIpcAvailable = true;
    }

    //--------------------------------------------------------------------------
    private void MainWindow_ConnectivityStatusChanged(object sender, ConnectivityStatusChangedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // This could happen any time after the battery status has changed, which is in WindowsPostUi message,
      // we callback to unblock any UI control load issues.
      if (!_isIpcAvailable) RespondToIpcAvailable();

      // Matches the per-slot status whose UniqueId equals the event's SlotNumber; an event for an
      // unknown slot is dropped.
      UniqueDeviceStatus uds = null;
      foreach (UniqueDeviceStatus u in CoreDeviceStatusCollection)
      {
        if (u.UniqueId.Equals(e.SlotNumber))
        {
          uds = u;
          break;
        }
      }

      if (uds == null)
      {
        return;
      }

      uds.ConnectivityStatus = e.Status;
      // A connectivity change resets battery status to Unknown until a later battery event
      // supplies a value.
      uds.BatteryStatus = FenleRix.IPC.Types.BatteryStatus.Unknown;
      SmartUpdateConnectionStatus(e.DeviceId, e.ExtendedId);
      // UnitId is taken from the event only while the stored value is 0 and the event's is
      // nonzero; a known UnitId is never overwritten here.
      if (uds.UnitId == 0 && e.UnitId != 0)
      {
        uds.UnitId = e.UnitId;
      }

      // The flow update goes only to a loaded device that implements IDeviceHostInfoUpdate and
      // matches both DeviceId and UnitId.
      if (LoadedDevice != null && LoadedDevice is IDeviceHostInfoUpdate)
      {
        if (e.DeviceId == LoadedDevice.DeviceId && e.UnitId == LoadedDevice.Actual.UnitId)
        {
          ((IDeviceHostInfoUpdate)LoadedDevice).DeviceConnectionFlowUpdate(e.DeviceId, e.UnitId, uds.ConnectivityStatus);
        }
      }

      return;
    }

    //--------------------------------------------------------------------------
    public event ConnectivityStatusEventHandler ConnectivityStatusChanged
    //--------------------------------------------------------------------------
    {
      // The add and remove accessors store handlers on the routed event, so subscribers receive
      // whatever RaiseConnectivityStatusChangedEvent passes to RaiseEvent.
      add { AddHandler(ConnectivityStatusChangedEvent, value); }
      remove { RemoveHandler(ConnectivityStatusChangedEvent, value); }
    }

    //--------------------------------------------------------------------------
    public void RaiseConnectivityStatusChangedEvent(string uniqueId, bool stat, uint devId, uint unitId, uint extId)
    //--------------------------------------------------------------------------
    {
      // Builds the routed event arguments from the parameters and raises them on this window.
      ConnectivityStatusChangedEventArgs newEventArgs = new ConnectivityStatusChangedEventArgs(uniqueId, stat, devId, extId, unitId, true);
      RaiseEvent(newEventArgs);
    }

    //--------------------------------------------------------------------------
    private void MainWindow_BatteryStatusChanged(object sender, BatteryStatusChangedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // This could happen any time after the battery status has changed, which is in WindowsPostUi message,
      // we callback to unblock any UI control load issues.
      if (!_isIpcAvailable) RespondToIpcAvailable();

      // Battery events locate their slot the same way connectivity events do; an unknown slot is
      // ignored.
      UniqueDeviceStatus uds = null;
      foreach (UniqueDeviceStatus u in CoreDeviceStatusCollection)
      {
        if (u.UniqueId.Equals(e.SlotNumber))
        {
          uds = u;
          break;
        }
      }

      if (uds == null)
      {
        return;
      }
      // All battery fields are copied from the event before the display is refreshed.
      uds.BatteryStatus = e.Status;
      uds.IsUnifiedBattery = e.IsUnifiedBattery;
      uds.ChargeLevel = e.ChargeLevel;
      uds.NumberofLevels = e.NumberofLevels;

      // These two assignments sit in a try with an empty catch, so an exception from either is
      // swallowed and SmartUpdateBatteryStatus below still runs.
      try
      {
        uds.StateOfCharge = e.StateOfCharge;
        uds.ChargingStatus = e.chargingStatus;
      }
      catch
      {

      }

      // Unlike the departure handler, this passes the real slot number.
      SmartUpdateBatteryStatus(e.DeviceId, e.ExtendedId, e.SlotNumber);
    }

    //--------------------------------------------------------------------------
    public event BatteryStatusEventHandler BatteryStatusChanged
    //--------------------------------------------------------------------------
    {
      add { AddHandler(BatteryStatusChangedEvent, value); }
      remove { RemoveHandler(BatteryStatusChangedEvent, value); }
    }

    //--------------------------------------------------------------------------
    public void RaiseBatteryStatusChangedEvent(string uniqueId, uint devId, uint extId, IPC.Types.BatteryStatus stat, uint level, uint numberoflevels)
    //--------------------------------------------------------------------------
    {
      BatteryStatusChangedEventArgs newEventArgs = new BatteryStatusChangedEventArgs(uniqueId, devId, extId, stat, level, numberoflevels);
      RaiseEvent(newEventArgs);
    }

    //--------------------------------------------------------------------------
    private void MainWindow_FirmwareVersionChanged(object sender, FirmwareVersionChangedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // This could happen any time after the firmware status message, which is in WindowsPostUi message,
      // we callback to unblock any UI control load issues.
      if (!_isIpcAvailable) RespondToIpcAvailable();

      // A firmware change is forwarded only when a device is loaded and its DeviceId matches the
      // event.
      if (LoadedDevice != null)
      {
        if (LoadedDevice.DeviceId == e.DeviceId)
        {
          LoadedDevice.FirmwareChanged(e);
        }
      }
    }

    //--------------------------------------------------------------------------
    public event FirmwareVersionEventHandler FirmwareVersionChanged
    //--------------------------------------------------------------------------
    {
      // Routed event accessors, following the same pattern as ConnectivityStatusChanged.
      add { AddHandler(FirmwareVersionChangedEvent, value); }
      remove { RemoveHandler(FirmwareVersionChangedEvent, value); }
    }

    //--------------------------------------------------------------------------
    public void RaiseFirmwareVersionChangedEvent(uint devId, uint extId, string ver,
      string parentReceiverId, string slotNumber, string serialNumber)
    //--------------------------------------------------------------------------
    {
      // Wraps all firmware details in one routed event raised on this window.
      FirmwareVersionChangedEventArgs newEventArgs = new FirmwareVersionChangedEventArgs(devId, extId, ver,
        parentReceiverId, slotNumber, serialNumber);
      RaiseEvent(newEventArgs);
    }

    //--------------------------------------------------------------------------
    private void MainWindow_DeviceArrived(object sender, DeviceArrivedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // This could happen any time after the battery status has changed, which is in WindowsPostUi message,
      // we callback to unblock any UI control load issues.
      if (!_isIpcAvailable) RespondToIpcAvailable();

      // Receivers are tracked only in CoreReceiverStatusCollection, matched by SlotNumber against
      // UniqueId, and the branch returns before any device-list work.
      if (e.DeviceType == IPC.Types.DeviceType.Receiver)
      {
        // Receiver
        ReceiverStatus recv = null;
        foreach (ReceiverStatus r in CoreReceiverStatusCollection)
        {
          if (e.SlotNumber.Equals(r.UniqueId))
          {
            recv = r;
            break;
          }
        }

        // An existing receiver is updated in place and keeps its UniqueId; a new one takes its
        // UniqueId from the slot number.
        if (recv != null)
        {
          recv.ConnectivityType = e.ConnectivityType;
          recv.DeviceId = e.DeviceId;
          recv.DeviceName = e.DeviceName;
          recv.SerialNumber = e.SerialNumber;
          recv.DeviceType = e.DeviceType;
          recv.IsAvailable = true;
          recv.PairingType = e.PairingType;
          recv.IsKirosOwned = e.IsKirosOwned;
        }
        else
        {
          recv = new ReceiverStatus();
          recv.ConnectivityType = e.ConnectivityType;
          recv.DeviceId = e.DeviceId;
          recv.DeviceName = e.DeviceName;
          recv.SerialNumber = e.SerialNumber;
          recv.DeviceType = e.DeviceType;
          recv.IsAvailable = true;
          recv.PairingType = e.PairingType;
          recv.UniqueId = e.SlotNumber;
          recv.IsKirosOwned = e.IsKirosOwned;
          CoreReceiverStatusCollection.Add(recv);
        }
        // The receiver count is refreshed after every receiver arrival, whether the entry was new
        // or updated.
        GetUnifyingReceiverCount();

        // The connection prompt appears only after the full load has finished and while the
        // no-devices panel is hidden.
        if (_isFullLoadComplete && NoDevicesPanel.Visibility != Visibility.Visible)
        {
          ShowLogiWebConnectModal();
        }

        return;
      }

      // On a device's first arrival its id goes into _freshDevices; the Contains check keeps the
      // list free of duplicates.
      if (LogiRegistry.IsDeviceFreshlyConnected(e.DeviceId))
      {
        // If the device arrives for the 1st time we hide the firmware elements.
        LogiRegistry.IsDeviceFreshlyConnected(e.DeviceId, true);
        if (!_freshDevices.Contains(e.DeviceId)) { _freshDevices.Add(e.DeviceId); };
      }

      if (null != LoadedDevice)
      {
        // For the loaded device, the KirosWarning modal closes either when IsKirosInstalled is
        // false or when the event reports the device as not Kiros-owned. _lastModalButton None
        // records that no button was chosen.
        if (e.DeviceId == LoadedDevice.DeviceId)
        {
          // Hide the Kiros Warning modal if the status is no longer unowned
          if (!LogiRegistry.IsKirosInstalled() && _curModalType == ModalTypes.KirosWarning)
          {
            _lastModalButton = ButtonTypes.None;
            if (null != _modalTransitionOut) _modalTransitionOut.Begin();
          }
          else if (e.IsKirosOwned == false && _curModalType == ModalTypes.KirosWarning)
          {
            _lastModalButton = ButtonTypes.None;
            if (null != _modalTransitionOut) _modalTransitionOut.Begin();
          }
        }
      }

      GarlanixTracer.TraceInformation("[DeviceArrival] Starting the device arrival stuff...");

      // Per-slot status is updated in place when the slot is known, and added as a new entry
      // otherwise.
      UniqueDeviceStatus uds = null;
      foreach (UniqueDeviceStatus u in CoreDeviceStatusCollection)
      {
        if (u.UniqueId.Equals(e.SlotNumber))
        {
          uds = u;
          break;
        }
      }
      if (uds != null)
      {
        uds.Update(e);
        GarlanixTracer.TraceInformation($"Device {uds.DeviceId:X} with UID '{uds.UniqueId}' updated in unique list");
      }
      else
      {
        uds = new UniqueDeviceStatus(e);
        CoreDeviceStatusCollection.Add(uds);
        GarlanixTracer.TraceInformation($"Device {uds.DeviceId:X} with UID '{uds.UniqueId}' newly added to unique list");
      }

      // The add-device lists refresh before the DeviceSupported check, so an unsupported device
      // still appears in the per-slot list but never reaches the shared list.
      UpdateAddDeviceLists();

      if (!e.DeviceSupported)
      {
        return;
      }

      // Shared
      bool isAdd = false;
      // The shared list is keyed by DeviceId, so one device reachable through two slots has a
      // single shared entry.
      SharedDeviceStatus sds = null;
      foreach (SharedDeviceStatus s in SharedDeviceStatusCollection)
      {
        if (e.DeviceId == s.DeviceId)
        {
          sds = s;
          break;
        }
      }
      // For a known shared entry, isAdd stays true only if the device is missing from
      // DisplayDeviceStatusCollection; display entries that are found get the new Kiros flag.
      if (sds != null)
      {
        // If the status is no longer unowned, need to refresh the layout
        isAdd = true;
        foreach (SharedDeviceStatus s in DisplayDeviceStatusCollection)
        {
          if (s.DeviceId == e.DeviceId)
          {
            isAdd = false;
            s.IsKirosOwned = e.IsKirosOwned;
          }
        }
        sds.IsAvailable = true;
        sds.IsKirosOwned = e.IsKirosOwned;
        GarlanixTracer.TraceInformation($"Device {sds.DeviceId:X} updated in shared list");
      }
      else
      {
        // A new shared entry gets this window as CoreUI and is added to the list before LoadDevice
        // is called with its id.
        isAdd = true;
        sds = new SharedDeviceStatus();
        sds.CoreUI = this;
        sds.DeviceId = e.DeviceId;
        sds.ExtendedId = e.ExtendedId;
        sds.IsAvailable = true;
        sds.IsKirosOwned = e.IsKirosOwned;
        SharedDeviceStatusCollection.Add(sds);
        LoadDevice(sds.DeviceId);
        GarlanixTracer.TraceInformation($"Device {sds.DeviceId:X} newly added to shared list");
      }

      // Battery, connection and image are refreshed for every supported arrival, and host switch
      // info is requested from the manager.
      SmartUpdateBatteryStatus(e.DeviceId, e.ExtendedId, uds.UniqueId);
      SmartUpdateConnectionStatus(e.DeviceId, e.ExtendedId);
      SmartUpdateDeviceImage(e.DeviceId, e.ExtendedId);

      PostToMgr.SendGetHostSwitchInfo(uds.DeviceId);

      if (LoadedDevice != null)
      {
        // Note: in some cases a byte device will be removed for another arrive while enumeration is ongoing.
        // In those cases the device control needs to be updated regardless (e.g. G700)
        if (!IsEnumerating || LoadedDevice.DeviceId == uds.DeviceId)
        {
          GarlanixTracer.TraceInformation("[DeviceArrival] in this weird loaded device scenario....");
          LoadedDevice.DeviceArrived(e);
          if (LoadedDevice is IDeviceHostInfoUpdate)
          {
            if (uds.DeviceId == LoadedDevice.DeviceId)
            {
              if (uds.UnitId == LoadedDevice.Actual.UnitId)
              {
                GarlanixTracer.TraceInformation("[DeviceArrival] flow update on device");
                ((IDeviceHostInfoUpdate)LoadedDevice).DeviceConnectionFlowUpdate(uds.DeviceId, uds.UnitId, uds.ConnectivityStatus);
              }
            }
          }
        }
      }

      // Flow host info is requested only while the device selection view is not showing.
      if (!_isInDevSelView) PostToMgr.SendGetFlowHostInfo(uds.DeviceId);

      // In the selection view, outside enumeration, the window expands; then either the no-devices
      // panel gives way to the device view, or a newly listed device triggers the bounce.
      if (!IsEnumerating && _isInDevSelView)
      {
        GarlanixTracer.TraceInformation("[DeviceArrival] not enumerating and in dev sel view...");

        // Exempt DeviceArrival while Enumeration ongoing
        ExpandWindow();

        if (NoDevicesPanel.Visibility == Visibility.Visible)
        {
          GarlanixTracer.TraceInformation("[DeviceArrival] in the no device view, go to device");

          // Note: this was added to deal with a case where a G700s device was on a host, the tray device list is out of view, and
          // we had a device added.  The timing of the show, plus the changing to new device occured out-of-sync and so everything
          // was not in final declared state.  This is a balancing act between reducing flash and minimizing amount of things
          // shifting on screen when things are added, removed, or switch hosts.
          Storyboard fadeout = DeviceListGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
          // A missing fade storyboard is skipped, and ShowDeviceListView(false) still switches the
          // view.
          if (fadeout != null)
          {
            fadeout.Begin();
          }

          // When no devices, then directly go to device details.  This time, we make sure that the transition
          // storyboard stops, else the wrong thing happens on device load.
          ShowDeviceListView(false);
        }
        else if (isAdd)
        {
          GarlanixTracer.TraceInformation("[DeviceArrival] not in no device view, so bounce and add device...");

          // Note: this is like a GUI bounce with new devices
          _bounceDeviceList = true;
          Storyboard fadeout = DeviceListGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
          if (fadeout != null)
          {
            fadeout.Begin();
          }
        }
      }

      // close Kiros warning if we don't own anymore devices and the device list is not being displayed
      if (_curModalType == ModalTypes.KirosWarning && SharedDeviceStatusCollection.Count > 1 &&
          LogiRegistry.IsKirosInstalled() && DisplayDeviceStatusCollection.Count < 2)
      {

        // Reached when the warning is showing, there is more than one shared device, Kiros is
        // installed, and fewer than two entries are on display. The inner check repeats the outer
        // modal test.
        if (_curModalType == ModalTypes.KirosWarning)
        {
          _lastModalButton = ButtonTypes.None;
          if (null != _modalTransitionOut) _modalTransitionOut.Begin();
        }

        // The detail view is torn down in order: children are cleared and the control gets
        // RemovedFromView before LoadedDevice is set to null, and only then is the list view
        // shown.
        DeviceDetailLayer.Children.Clear();
        if (null != LoadedDevice) LoadedDevice.RemovedFromView();
        LoadedDevice = null;

        // Go back to the Device List View
        ShowDeviceListView(true, false);
      }
    }

    //--------------------------------------------------------------------------
    public event FnDeviceArrivedEventHandler FnDeviceArrived
    //--------------------------------------------------------------------------
    {
      // Routed event accessors, following the same pattern as ConnectivityStatusChanged.
      add { AddHandler(FnDeviceArrivedEvent, value); }
      remove { RemoveHandler(FnDeviceArrivedEvent, value); }
    }

    //--------------------------------------------------------------------------
    public event DeviceArrivedEventHandler DeviceArrived
    //--------------------------------------------------------------------------
    {
      add { AddHandler(DeviceArrivedEvent, value); }
      remove { RemoveHandler(DeviceArrivedEvent, value); }
    }

    //--------------------------------------------------------------------------
    public void RaiseDeviceArrivedEvent(uint devId)
    //--------------------------------------------------------------------------
    {
      // The arrival arguments carry only the device id.
      DeviceArrivedEventArgs newEventArgs = new DeviceArrivedEventArgs(devId);
      RaiseEvent(newEventArgs);
    }

    //--------------------------------------------------------------------------
    private void MainWindow_DeviceDeparted(object sender, DeviceDepartedEventArgs e)
    //--------------------------------------------------------------------------
    {
      // The MainWindow sometimes receives the DeviceDeparted before Battery Connectivity status.
      // This code solve the issue.
      if (!_isIpcAvailable) RespondToIpcAvailable();
      // The KirosOwned flag decides the outcome: a Kiros-owned departure keeps entries available
      // and may show the warning further down.
      bool kirosOwned = e.KirosOwned;
      string deviceName = string.Empty;

      if (e.DeviceType == IPC.Types.DeviceType.Receiver)
      {
        // Receiver
        ReceiverStatus recv = null;
        foreach (ReceiverStatus r in CoreReceiverStatusCollection)
        {
          // The receiver's Kiros flag is updated when it is found; the entry is never removed,
          // only marked unavailable when not Kiros-owned.
          if (e.SlotNumber.Equals(r.UniqueId))
          {
            recv = r;
            r.IsKirosOwned = kirosOwned;
            break;
          }
        }
        if (recv != null)
        {
          if (kirosOwned == false)
          {
            recv.IsAvailable = false;
          }
        }

        // As on arrival, the receiver count is refreshed and the handler returns before any device
        // work.
        GetUnifyingReceiverCount();

        return;
      }

      UniqueDeviceStatus uds = null;
      foreach (UniqueDeviceStatus u in CoreDeviceStatusCollection)
      {
        // The per-slot entry for the departing slot takes the event's Kiros flag; an unknown slot
        // ends the handler.
        if (u.UniqueId.Equals(e.SlotNumber))
        {
          uds = u;
          u.IsKirosOwned = kirosOwned;
          break;
        }
      }
      if (uds == null)
      {
        return;
      }
      if (kirosOwned == false)
      {
        uds.IsAvailable = false;
      }
      // Battery and connectivity are reset whether or not the device is Kiros-owned.
      uds.BatteryStatus = FenleRix.IPC.Types.BatteryStatus.Unknown;
      uds.ChargeLevel = 0;
      uds.NumberofLevels = 0;
      uds.ConnectivityStatus = false;
      SmartUpdateConnectionStatus(e.DeviceId, e.ExtendedId);
      // An empty slot id is passed here, unlike the arrival and battery paths, which pass the real
      // slot.
      SmartUpdateBatteryStatus(e.DeviceId, e.ExtendedId, "");

      // The device stays available if it is Kiros-owned or if any other slot with the same
      // DeviceId is still available; e.g. when a device on two slots leaves one, its shared entry
      // stays available.
      bool available = kirosOwned;
      foreach (UniqueDeviceStatus u in CoreDeviceStatusCollection)
      {
        if (u.DeviceId == e.DeviceId && u.IsAvailable == true)
        {
          available = true;
          u.IsKirosOwned = kirosOwned;
        }
      }
      foreach (SharedDeviceStatus s in SharedDeviceStatusCollection)
      {
        if (s.DeviceId == e.DeviceId)
        {
          s.IsAvailable = available;
          s.IsKirosOwned = kirosOwned;
        }
      }
      foreach (SharedDeviceStatus s in DisplayDeviceStatusCollection)
      {
        if (s.DeviceId == e.DeviceId)
        {
          s.IsAvailable = available;
          s.IsKirosOwned = kirosOwned;
        }
      }

      // Clear out this stale HostSwitchInfo, so the normal logic can pick it up
      if (HostSwitchDict != null)
      {
        // The stale host switch entry is removed, so a later SendGetHostSwitchInfo result fills it
        // again.
        if (HostSwitchDict.ContainsKey(e.DeviceId))
        {
          HostSwitchDict.Remove(e.DeviceId);
        }
      }

      if (LoadedDevice != null)
      {
        // The loaded control receives every device departure, not only its own.
        LoadedDevice.DeviceDeparted(e);
      }

      UpdateAddDeviceLists();

      // The warning is shown only when the detail view is visible, the departure is Kiros-owned
      // and it concerns the loaded device.
      if (DeviceDetailLayer.Visibility == Visibility.Visible &&
          e.KirosOwned && LoadedDevice != null && e.DeviceId == LoadedDevice.DeviceId)
      {
        //close onboarding if the device is no longer available
        if (OnboardingCtl.IsOnboardingOpen)
        {
          // An open onboarding flow is closed first so it does not remain over a device that has
          // left.
          OnboardingCtl.HandleCommand("close", null);
        }

        foreach(var displayStatusCollectionItem in DisplayDeviceStatusCollection)
        {
          if (displayStatusCollectionItem.DeviceId == LoadedDevice.DeviceId)
          {
            // The device name comes from the display list; if no entry matches, no warning is
            // shown.
            deviceName = displayStatusCollectionItem.DeviceName;
            break;
          }
        }

        if (deviceName != string.Empty)
        {
          var modalMsg = TryFindResource("Modal:ConfigureKirosWarningText") as string;
          // Message shown when Kiros removed but unifying still available
          modalMsg = modalMsg.Replace("==DeviceName==", deviceName);
          ShowModal(ModalTypes.KirosWarning, modalMsg, null);
        }
      }
    }

    //--------------------------------------------------------------------------
    public event DeviceDepartedEventHandler DeviceDeparted
    //--------------------------------------------------------------------------
    {
      // Routed event accessors, following the same pattern as ConnectivityStatusChanged.
      add { AddHandler(DeviceDepartedEvent, value); }
      remove { RemoveHandler(DeviceDepartedEvent, value); }
    }

    //--------------------------------------------------------------------------
    public void RaiseDeviceDepartedEvent(uint devId)
    //--------------------------------------------------------------------------
    {
      // The departure arguments carry only the device id.
      DeviceDepartedEventArgs newEventArgs = new DeviceDepartedEventArgs(devId);
      RaiseEvent(newEventArgs);
    }

    #endregion Event handlers

  }
}
