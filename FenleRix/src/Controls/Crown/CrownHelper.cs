/*
 * Keeps per-user crown flags as values under one HKCU key, reached through the 64-bit registry
 * view, and holds three in-memory action strings that raise change notification. The methods share
 * no fields; they meet only through the registry values. Each one opens the hive and then the key
 * for writing, reads or writes one value, and logs and swallows any exception. The profiles marker
 * is written once by UserDisabledAppSpecific, and DidUserDisabledAppSpecific then reports it by
 * its presence.
 */
using Calbelia.ComponentModel;
using FenleRix.Util;
using Microsoft.Win32;
using System;

namespace FenleRix.Controls.Crown
{
    /// <summary>
    /// Keeps crown tutorial and profile state as values directly under the FenleRix key in HKCU,
    /// opened through the 64-bit registry view.
    /// </summary>
    public class CrownHelper : ObservableObject
    {
        /// <summary>
        /// Despite its name, this is the key itself. Both value-name constants below refer to
        /// values inside it.
        /// </summary>
        private const string CROWN_TUTORIAL_VIEWED_REGISTRY_PATH = "SOFTWARE\\Calbelia\\FenleRix";
        private const string CROWN_TUTORIAL_VIEWED_REGISTRY_KEY = "RotateTutorialViewed";
        private const string CROWN_PROFILES_DISABLED_REGISTRY_KEY = "ProfilesDisabled";

        /// <summary>
        /// The three action strings have no registry link. Each setter raises notification on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        private string _currentRotateAction;
        public string CurrentRotateAction
        {
            get { return _currentRotateAction; }
            set { _currentRotateAction = value; OnPropertyChanged("CurrentRotateAction"); }
        }

        private string _currentPressAction;

        public string CurrentPressAction
        {
            get { return _currentPressAction; }
            set { _currentPressAction = value; OnPropertyChanged("CurrentPressAction"); }
        }
        private string _currentPressAndRotateAction;

        public string CurrentPressAndRotateAction
        {
            get { return _currentPressAndRotateAction; }
            set { _currentPressAndRotateAction = value; OnPropertyChanged("CurrentPressAndRotateAction"); }
        }

        /// <summary>
        /// Same pattern as OnBoardingDisplayed, except that a missing FenleRix key is never
        /// created. In that case nothing is written and false is returned.
        /// </summary>
        public bool HasSeenCrownTutorial(bool hasSeen = false)
        {
            // Stays false when the key is missing, when a 0 is newly seeded, or when any step
            // throws.
            bool userHasSeenTutorial = false;
            try
            {
                // Opens the CurrentUser hive, not LocalMachine as the variable name suggests.
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    // Opened writable because either branch may write. If the key is missing,
                    // OpenSubKey returns null and the method falls through to return false.
                    using (RegistryKey subkey = localMachineKey.OpenSubKey(CROWN_TUTORIAL_VIEWED_REGISTRY_PATH, true))
                    {
                        if (subkey != null)
                        {
                            if (hasSeen)
                            {
                                // An int passed without a kind is stored as a DWORD. If this write
                                // throws, the flag below is never set and false is returned.
                                subkey.SetValue(CROWN_TUTORIAL_VIEWED_REGISTRY_KEY, 1);
                                userHasSeenTutorial = true;
                            }
                            else
                            {
                                // A missing value is written as DWORD 0, so later reads find an
                                // explicit "not seen".
                                object flagObject = subkey.GetValue(CROWN_TUTORIAL_VIEWED_REGISTRY_KEY, null);
                                if (flagObject != null)
                                {
                                    // A DWORD of 1 gives true and 0 gives false. A string value
                                    // must read "True" or "False"; any other string raises a
                                    // FormatException, which is caught below, and false is
                                    // returned.
                                    userHasSeenTutorial = Convert.ToBoolean(flagObject);
                                }
                                else
                                {
                                    subkey.SetValue(CROWN_TUTORIAL_VIEWED_REGISTRY_KEY, 0, RegistryValueKind.DWord);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Registry failures are logged, not rethrown, so callers can't tell an error from
                // "not seen".
                LanbeTro.GarlanixTracer.TraceError("CrownHelper.HasSeenCrownTutorial() - Exception : " + e.Message);
                LanbeTro.GarlanixTracer.TraceException(e);
            }
            return userHasSeenTutorial;
        }

        /// <summary>
        /// Only the value's presence counts, never its data. The 0 that UserDisabledAppSpecific
        /// writes still reads as disabled.
        /// </summary>
        public bool DidUserDisabledAppSpecific()
        {
            try
            {
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    // Opened writable although this method only reads. Without write access the
                    // open throws, and the method reports false.
                    using (RegistryKey subkey = localMachineKey.OpenSubKey(CROWN_TUTORIAL_VIEWED_REGISTRY_PATH, true))
                    {
                        if (subkey != null && subkey.GetValue(CROWN_PROFILES_DISABLED_REGISTRY_KEY, null) != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is reported as "not disabled".
                LanbeTro.GarlanixTracer.TraceError("CrownHelper.DidUserDisabledAppSpecific() - Exception : " + e.Message);
                LanbeTro.GarlanixTracer.TraceException(e);
            }
            return false;
        }

        /// <summary>
        /// Writes only when the value is absent, so repeated calls leave it unchanged. It also
        /// never creates the FenleRix key.
        /// </summary>
        public void UserDisabledAppSpecific()
        {
            try
            {
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey subkey = localMachineKey.OpenSubKey(CROWN_TUTORIAL_VIEWED_REGISTRY_PATH, true))
                    {
                        // The presence check makes the write one-time. An existing value of any
                        // type or data is left as it is.
                        if (subkey != null && subkey.GetValue(CROWN_PROFILES_DISABLED_REGISTRY_KEY, null) == null)
                        {
                            subkey.SetValue(CROWN_PROFILES_DISABLED_REGISTRY_KEY, 0, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The caller gets no signal that the marker was not written.
                LanbeTro.GarlanixTracer.TraceError("CrownHelper.UserDisabledAppSpecific() - Exception : " + e.Message);
                LanbeTro.GarlanixTracer.TraceException(e);
            }
        }
    }
}
