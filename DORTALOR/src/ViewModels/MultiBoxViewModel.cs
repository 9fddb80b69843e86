/*
 * Keeps one shared list of multibox units, each wrapping a client window with saved position, size
 * and account data, and stores that list per named profile as an XML file of MultiBoxDetails under
 * the settings path. List changes, bulk window operations and profile saves take _mBoxListLock,
 * while the view's profile combo box decides whether saving or deleting may run at all. Adding or
 * deleting units writes the profile back, and loading or saving records the current profile name
 * in the app settings. The first unit in the list is the primary one; MoveToPrimaryBox swaps
 * window geometry and reorders the list so a chosen unit takes that slot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Xml.Serialization;
using DORTALOR.Core.Helper;
using DORTALOR.Core.Resources.Languages;
using NLog;

namespace DORTALOR.ViewModels
{
    /// <summary>
    /// Multibox view model.
    /// </summary>
    public class MultiBoxViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static MultiBoxViewModel? _instance;

        /// <summary>
        /// True if the multibox window is in edit mode.
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// True if editing allowed.
        /// </summary>
        private bool _canEdit;

        /// <summary>
        /// True if any box is running.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// List of profiles.
        /// </summary>
        private MTObservableCollection<string>? _profileList;

        /// <summary>
        /// Current profile string.
        /// </summary>
        private string? _currentProfile;

        /// <summary>
        /// List of multiboxes.
        /// </summary>
        private MTObservableCollection<DORTALOR.Controls.MultiBoxUnit>? _mBoxList;

        /// <summary>
        /// The last switched multibox unit.
        /// </summary>
        private string? _lastSwitchedMBUnit;

        /// <summary>
        /// The m box list lock.
        /// </summary>
        public object _mBoxListLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiBoxViewModel" /> class.
        /// </summary>
        public MultiBoxViewModel()
        {
            // Assigning the singleton here means that whichever instance was constructed last is
            // the one Instance returns, including one created directly with new.
            _instance = this;
            LoadProfileList();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static MultiBoxViewModel Instance => _instance ?? (_instance = new MultiBoxViewModel());

        /// <summary>
        /// Gets or sets a value indicating whether this instance is editing.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;

            set
            {
                _isEditing = value;
                RaisePropertyChanged("IsEditing");
                // Reassigns each unit's Height to its own value so that whatever the Height setter
                // does runs again for every unit after edit mode flips; this loop does not take
                // _mBoxListLock.
                foreach (var item in MBoxList)
                {
                    item.Height = item.Height;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether editing is allowed.
        /// </summary>
        public bool CanEdit
        {
            get => _canEdit;

            set
            {
                _canEdit = value;
                RaisePropertyChanged("CanEdit");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether any box is running.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;

            set
            {
                _isRunning = value;
                RaisePropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// Gets or sets the current profile.
        /// </summary>
        public string? CurrentProfile
        {
            get => _currentProfile;

            set
            {
                _currentProfile = value;
                RaisePropertyChanged("CurrentProfile");
            }
        }

        /// <summary>
        /// Gets or sets the profile list.
        /// </summary>
        public MTObservableCollection<string> ProfileList
        {
            // Created on first read, so the getter never returns null even before a list is
            // assigned.
            get => _profileList ?? (_profileList = []);

            set
            {
                _profileList = value;
                RaisePropertyChanged("ProfileList");
            }
        }

        /// <summary>
        /// Gets or sets the multiboxes.
        /// </summary>
        public MTObservableCollection<DORTALOR.Controls.MultiBoxUnit> MBoxList
        {
            // Created on first read like ProfileList, so callers can add to it without a null
            // check.
            get => _mBoxList ?? (_mBoxList = []);

            set
            {
                _mBoxList = value;
                RaisePropertyChanged("MBoxList");
            }
        }

        /// <summary>
        /// Adds the multi box unit.
        /// </summary>
        /// <param name="m">The m.</param>
        public void AddMultiBoxUnit(DORTALOR.Controls.MultiBoxUnit m)
        {
            // Units without a name are ignored, so nothing is added or saved for them; the save
            // runs after the lock is released and writes the whole list, including the new unit.
            if (!string.IsNullOrEmpty(m.MBDetails.Name))
            {
                lock (_mBoxListLock)
                {
                    MBoxList.Add(m);
                }

                SaveProfile();
            }
        }

        /// <summary>
        /// Deletes the multi box unit.
        /// </summary>
        /// <param name="unitname">The unitname.</param>
        public void DeleteMultiBoxUnit(string unitname)
        {
            lock (_mBoxListLock)
            {
                // Matches by unit name and removes only a disconnected unit; an unknown name or a
                // connected or connecting unit leaves both the list and the file unchanged.
                // SaveProfile runs while this lock is held and takes the same lock again, which
                // works because a C# lock is reentrant on the same thread.
                var unit = MBoxList.FirstOrDefault(s => s.MBDetails.Name == unitname);
                if (unit != null && unit.Status == Constants.MULTIBOXSTATUS.MBDISCONNECTED)
                {
                    MBoxList.Remove(unit);
                    SaveProfile();
                }
            }
        }

        /// <summary>
        /// Updates the multi box unit positions.
        /// </summary>
        public void UpdateMultiBoxUnitPositions()
        {
            lock (_mBoxListLock)
            {
                // Only units with both a process id and a window handle are touched; units without
                // them have no window to act on.
                foreach (var mu in Instance.MBoxList.Where(s => s.pID != 0 && s.hWnd != IntPtr.Zero))
                {
                    mu.UpdateWindowPosition();
                }
            }
        }

        /// <summary>
        /// Hides all multibox units.
        /// </summary>
        public void HideAllMultiBoxUnits()
        {
            lock (_mBoxListLock)
            {
                // Unlike the position update, hiding also requires the unit to be connected or
                // connecting, so disconnected windows keep their current visibility.
                foreach (var mu in Instance.MBoxList.Where(s => s.pID != 0 && s.hWnd != IntPtr.Zero && (s.Status == Constants.MULTIBOXSTATUS.MBCONNECTED || s.Status == Constants.MULTIBOXSTATUS.MBCONNECTING)))
                {
                    mu.Hide();
                }
            }
        }

        /// <summary>
        /// Shows all multibox units.
        /// </summary>
        public void ShowAllMultiBoxUnits()
        {
            lock (_mBoxListLock)
            {
                // Uses the same filter as HideAllMultiBoxUnits, so show and hide act on the same
                // set of units.
                foreach (var mu in Instance.MBoxList.Where(s => s.pID != 0 && s.hWnd != IntPtr.Zero && (s.Status == Constants.MULTIBOXSTATUS.MBCONNECTED || s.Status == Constants.MULTIBOXSTATUS.MBCONNECTING)))
                {
                    mu.Show();
                }
            }
        }

        /// <summary>
        ///  Destroys all multibox units.
        /// </summary>
        public void DestroyAllMultiBoxUnits()
        {
            lock (_mBoxListLock)
            {
                // Acts on every unit bound to a process and window, whatever its status.
                foreach (var mu in Instance.MBoxList.Where(s => s.pID != 0 && s.hWnd != IntPtr.Zero))
                {
                    mu.Destroy();
                }
            }
        }

        /// <summary>
        /// Disconnects all multibox units.
        /// </summary>
        public void DisconnectAllMultiBoxUnits()
        {
            lock (_mBoxListLock)
            {
                // Calls StopUnit on every bound unit regardless of status; the units themselves
                // stay in the list.
                foreach (var mu in Instance.MBoxList.Where(s => s.pID != 0 && s.hWnd != IntPtr.Zero))
                {
                    mu.StopUnit();
                }
            }
        }

        /// <summary>
        /// Adds the profile.
        /// </summary>
        /// <param name="name">The name.</param>
        public void AddProfile(string name)
        {
            // dont allow duplicates
            if ((ProfileList.Count == 0) || !ProfileList.Any(s => s == name))
            {
                // A name already in the list is ignored entirely, including the selection and
                // CanEdit changes below.
                ProfileList.Add(name);
                // If no bot running, set to newly created
                if (!IsAnyBoxRunning())
                {
                    // The new name is selected in the view's profile combo box only while no unit
                    // is connected or connecting, so a running setup keeps its current profile
                    // selected.
                    DORTALOR.Views.MultiBoxView.View.cbProfile.SelectedItem = name;
                }

                // Having at least one profile enables editing; DeleteProfile turns it off again
                // when the last profile is removed.
                CanEdit = true;
            }
        }

        /// <summary>
        /// Loads the profile.
        /// </summary>
        /// <param name="name">The name.</param>
        public void LoadProfile(string name)
        {
            try
            {
                // Profile files are named after the profile; for example, name Raid gives
                // MBox_Raid.xml inside Constants.SettingsPath.
                var path = Constants.SettingsPath + "\\MBox_" + name + ".xml";
                // The file is read before the list is cleared, so a missing file loads an empty
                // profile and a read error leaves the current profile and its units as they were.
                List<MultiBoxDetails> mbs = [];
                if (File.Exists(path))
                {
                    var serializer = new XmlSerializer(typeof(List<MultiBoxDetails>));
                    using TextReader reader = new StreamReader(path);
                    // The file holds only the MultiBoxDetails of each unit; a new MultiBoxUnit
                    // is built from each entry in file order, so the first entry becomes the
                    // primary unit.
                    mbs = (List<MultiBoxDetails>)serializer.Deserialize(reader);
                    reader.Close();
                }
                lock (_mBoxListLock)
                {
                    MBoxList.Clear();
                    foreach (var item in mbs)
                    {
                        MBoxList.Add(new DORTALOR.Controls.MultiBoxUnit(item));
                    }
                    // The remembered primary belonged to the old list.
                    _lastSwitchedMBUnit = null;
                }

                // Reached even when no file exists, so a new profile becomes current with an empty
                // list; an exception above skips this and the settings update.
                CurrentProfile = name;
                // Save to settings for next time MultiBox window is opened
                DORTALOR.Settings.DortaLorSettings.Instance.MultiBoxProfile = name;
                DORTALOR.Settings.DortaLorSettings.Instance.SaveSettings();
            }
            catch (Exception ex)
            {
                // The error is logged as Fatal but not rethrown, so callers cannot tell that the
                // load failed.
                LogManager.GetLogger("MultiBox").Fatal("Unable to Load MBox_" + name + ".xml. Reason: " + ex);
            }
        }

        /// <summary>
        /// Saves the profile.
        /// </summary>
        public void SaveProfile()
        {
            try
            {
                // Nothing is written unless a profile is selected in the view's combo box and
                // CurrentProfile is not empty.
                if (DORTALOR.Views.MultiBoxView.View.cbProfile.SelectedIndex >= 0 && CurrentProfile != string.Empty)
                {
                    var serializer = new XmlSerializer(typeof(List<MultiBoxDetails>));
                    // The file is opened before the units are copied; the lock is held only for
                    // the copy, and serialization then works on that snapshot.
                    using TextWriter writer = new StreamWriter(Constants.SettingsPath + "\\MBox_" + CurrentProfile + ".xml");
                    List<MultiBoxDetails> list = [];
                    lock (_mBoxListLock)
                    {
                        foreach (DORTALOR.Controls.MultiBoxUnit item in MBoxList)
                        {
                            // Units are written in list order, so the unit currently at index 0 is
                            // saved first and becomes the primary unit on the next load.
                            list.Add(item.MBDetails);
                        }
                    }

                    serializer.Serialize(writer, list);
                    writer.Close();
                    // Save to settings for next time MultiBox window is opened
                    DORTALOR.Settings.DortaLorSettings.Instance.MultiBoxProfile = CurrentProfile;
                    DORTALOR.Settings.DortaLorSettings.Instance.SaveSettings();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("MultiBox").Fatal("Unable to save MBox_" + CurrentProfile + ".xml. Reason: " + ex);
            }
        }

        /// <summary>
        /// Deletes the profile.
        /// </summary>
        /// <param name="name">The name.</param>
        public void DeleteProfile(string name)
        {
            try
            {
                // If we have a profile and no bot running
                if (DORTALOR.Views.MultiBoxView.View.cbProfile.SelectedIndex >= 0 && name != string.Empty)
                {
                    // While any unit is connected or connecting, deletion is refused with an error
                    // dialog and both the list and the file stay untouched.
                    if (!IsAnyBoxRunning())
                    {
                        // Delete from list and save
                        ProfileList.Remove(name);
                        if (ProfileList.Count > 0)
                        {
                            // The combo box jumps to the first remaining profile; when none is
                            // left, no selection is set here and CanEdit turns off.
                            DORTALOR.Views.MultiBoxView.View.cbProfile.SelectedIndex = 0;
                        }

                        CanEdit = ProfileList.Count > 0;
                        // Remove from settings for next time MultiBox window is opened
                        DORTALOR.Settings.DortaLorSettings.Instance.MultiBoxProfile = string.Empty;
                        // The remembered profile name is cleared whichever profile was deleted,
                        // until a later load or save sets it again.
                        DORTALOR.Settings.DortaLorSettings.Instance.SaveSettings();
                        // If file exists, delete as well
                        var path = Constants.SettingsPath + "\\MBox_" + name + ".xml";
                        if (File.Exists(path))
                        {
                            // The list entry and setting are removed before the file, so if
                            // deleting the file throws, the error is logged but the profile is
                            // already gone from the list.
                            File.Delete(path);
                        }
                    }
                    else
                    {
                        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(Resources.StopBotsFirst + " \n", "ERROR", System.Windows.MessageBoxButton.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("MultiBox").Fatal("Unable to delete MBox_" + name + ".xml. Reason: " + ex);
            }
        }

        /// <summary>
        /// Loads the profile list.
        /// </summary>
        public void LoadProfileList()
        {
            // Same path expression as LoadProfile, so each name opens the file it was read from.
            var prefix = Constants.SettingsPath + "\\MBox_";
            var dir = Path.GetDirectoryName(prefix);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir).Select(Path.GetFileName).Where(f => f.StartsWith(Path.GetFileName(prefix)) && f.EndsWith(".xml")).Order())
                {
                    ProfileList.Add(file[Path.GetFileName(prefix).Length..^4]);
                }
            }

            CanEdit = ProfileList.Count > 0;
            // The view's profile combo binds to CurrentProfile, so opening the page selects and loads it.
            if (ProfileList.Contains(DORTALOR.Settings.DortaLorSettings.Instance.MultiBoxProfile))
            {
                CurrentProfile = DORTALOR.Settings.DortaLorSettings.Instance.MultiBoxProfile;
            }
        }

        /// <summary>
        /// Update unit status.
        /// </summary>
        /// <param name="UID">This unit's uid.</param>
        /// <param name="PID">This unit's PID.</param>
        public void UpdateUnitStatus(string UID, uint PID)
        {
            DORTALOR.Controls.MultiBoxUnit? mb;
            lock (_mBoxListLock)
            {
                // Units are matched by AccountUID rather than by name; an unknown UID does
                // nothing.
                mb = MBoxList.FirstOrDefault(s => s.MBDetails.AccountUID == UID);
            }
            if (mb != null)
            {
                // All changes to the unit go through the dispatcher helper at normal priority,
                // after the lookup above has released _mBoxListLock, which the UI thread may be
                // waiting for.
                DORTALOR.Helpers.DispatcherHelper.Invoke(() =>
                {
                    mb.pID = PID;
                    // If no PID, weird stuff went wrong, so stop the unit
                    if (mb.pID == 0)
                    {
                        // A PID of zero means no client process is attached, so the unit is
                        // disconnected and autoconnect is skipped.
                        mb.DisconnectUnit();
                        return;
                    }

                    // Else autoconnect to monitor
                    if (mb.MBDetails.AutoConnect)
                    {
                        // With a nonzero PID the unit is started only when its saved details
                        // ask for AutoConnect; otherwise it just keeps the new PID.
                        mb.StartUnit();
                    }
                }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Is any box running?
        /// </summary>
        /// <returns></returns>
        private bool IsAnyBoxRunning()
        {
            // Connected and connecting both count as running; an empty list returns false.
            foreach (var item in MBoxList)
            {
                if (item.Status == Constants.MULTIBOXSTATUS.MBCONNECTED || item.Status == Constants.MULTIBOXSTATUS.MBCONNECTING)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is primary unit] [the specified mu].
        /// </summary>
        /// <param name="mu">The mu.</param>
        /// <returns>
        ///   <c>true</c> if [is primary unit] [the specified mu]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPrimaryUnit(DORTALOR.Controls.MultiBoxUnit mu)
        {
            // The primary unit is whatever sits at index 0, compared by reference; with an empty
            // list every unit gets false.
            var primary = Instance.MBoxList.ElementAtOrDefault(0);
            return primary != null && primary == mu;
        }

        /// <summary>
        /// Switches the multi boxes.
        /// </summary>
        /// <param name="m1">The m1.</param>
        /// <param name="m2">The m2.</param>
        private void SwitchMultiBoxes(DORTALOR.Controls.MultiBoxUnit m1, DORTALOR.Controls.MultiBoxUnit m2)
        {
            // Cache values
            var m1Cache = new double[] { m1.MBDetails.X, m1.MBDetails.Y, m1.MBDetails.Width, m1.MBDetails.Height };

            // m1 == primary
            m1.MBDetails.X = m2.MBDetails.X;
            m1.MBDetails.Y = m2.MBDetails.Y;
            m1.MBDetails.Width = m2.MBDetails.Width;
            m1.MBDetails.Height = m2.MBDetails.Height;
            // The style is set before the position update, so the window is moved while already in
            // its default style.
            m1.SetDefaultWindowStyle();
            m1.UpdateWindowPosition();

            // m2 switched to primary
            m2.MBDetails.X = m1Cache[0];
            // m2 takes m1's cached geometry, so the two units swap exactly; e.g. m1 at 0,0
            // 1280x720 and m2 at 1280,0 320x180 end as m1 at 1280,0 320x180 with the default style
            // and m2 at 0,0 1280x720 with the primary style.
            m2.MBDetails.Y = m1Cache[1];
            m2.MBDetails.Width = m1Cache[2];
            m2.MBDetails.Height = m1Cache[3];
            m2.SetPrimaryWindowStyle();
            m2.UpdateWindowPosition();
        }

        /// <summary>
        /// Moves to primary box.
        /// </summary>
        /// <param name="mu">The mu.</param>
        public void MoveToPrimaryBox(DORTALOR.Controls.MultiBoxUnit mu)
        {
            lock (_mBoxListLock)
            {
                // The very first item in the list (currently set as primary)
                var mb = MBoxList.FirstOrDefault();
                // if not null and not the primary unit
                if (mb != null && mb != mu)
                {
                    // if no last, or the last was deleted since, it has to be the primary box
                    if (_lastSwitchedMBUnit == null || !MBoxList.Any(s => s.MBDetails.AccountUID == _lastSwitchedMBUnit))
                    {
                        // _lastSwitchedMBUnit records the AccountUID of the unit that held the
                        // primary slot before the first switch; only LoadProfile clears it, so
                        // every later switch runs through that unit while it is in the list.
                        _lastSwitchedMBUnit = mb.MBDetails.AccountUID;
                        SwitchMultiBoxes(mb, mu);
                        // Move changes only the list position; the geometry is already swapped,
                        // and the unit now at index 0 is what IsPrimaryUnit and the next call
                        // treat as primary.
                        MBoxList.Move(MBoxList.IndexOf(mu), 0);
                        return;
                    }

                    // Else switch the last and the current.
                    SwitchMultiBoxes(mb, MBoxList.First(s => s.MBDetails.AccountUID == _lastSwitchedMBUnit));

                    // If the selected last was the newly clicked, the system is back to default state.
                    if (_lastSwitchedMBUnit == mu.MBDetails.AccountUID)
                    {
                        // Just before this, the current primary and the remembered unit swapped
                        // back, returning the current primary to its own slot; if the clicked unit
                        // is the remembered one, it already has the primary geometry and only
                        // needs to go to the front. Example with A as the first primary: after
                        // clicking B and then A, B is back in its own slot and A is first again.
                        MBoxList.Move(MBoxList.IndexOf(mu), 0);
                        return;
                    }

                    // Else switch to new primary.
                    SwitchMultiBoxes(MBoxList.First(s => s.MBDetails.AccountUID == _lastSwitchedMBUnit), mu);
                    // Otherwise the remembered unit, which now has the primary geometry, swaps
                    // with the clicked unit. Both First lookups find the remembered unit, which
                    // the check above keeps in the list; when the clicked unit is already first,
                    // nothing happens at all.
                    MBoxList.Move(MBoxList.IndexOf(mu), 0);
                }
            }
        }

        /// <summary>
        /// Enables the single box mode.
        /// </summary>
        public void EnableSingleBoxMode()
        {
            lock (_mBoxListLock)
            {
                foreach (var mb in MBoxList)
                {
                    if (!IsPrimaryUnit(mb))
                    {
                        // Only the unit at index 0 gets the primary style and all others get the
                        // default style; each window's position is updated after its style is set.
                        mb.SetDefaultWindowStyle();
                    }
                    else
                    {
                        mb.SetPrimaryWindowStyle();
                    }

                    mb.UpdateWindowPosition();
                }
            }
        }

        /// <summary>
        /// Disables the single box mode.
        /// </summary>
        public void DisableSingleBoxMode()
        {
            lock (_mBoxListLock)
            {
                foreach (var mb in MBoxList)
                {
                    // Every unit gets the primary style, so the first unit is no longer styled
                    // differently from the rest.
                    mb.SetPrimaryWindowStyle();
                    mb.UpdateWindowPosition();
                }
            }
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="caller">The property name.</param>
        private void RaisePropertyChanged([CallerMemberName] string caller = "")
        {
            // Callers pass property names as strings; CallerMemberName fills in the name only when
            // none is given.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }
    }
}
