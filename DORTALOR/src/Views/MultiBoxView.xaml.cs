/*
 * Code-behind for the multibox page that forwards every user action to the shared
 * MultiBoxViewModel.Instance and holds no unit state itself. Entering the page shows the units and
 * leaving hides them. The profile dialogs create or edit profiles. Choosing a profile reloads the
 * unit list and carries live window connections across. The edit-layout toggle saves and
 * repositions windows. Every pass over MBoxList runs inside _mBoxListLock, the lock object the
 * view model exposes for that list.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using DORTALOR.Controls;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Helpers;
using DORTALOR.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MULTIBOXSTATUS = DORTALOR.Constants.MULTIBOXSTATUS;

namespace DORTALOR.Views
{
    public partial class MultiBoxView : Page, IContent
    {
        /// <summary>
        /// Holds the most recently constructed page, so it is null until the first construction and
        /// is replaced by each later one.
        /// </summary>
        public static MultiBoxView View;

        public MultiBoxView()
        {
            InitializeComponent();
            View = this;
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // Units become visible every time the page is entered, which pairs with the hide call
            // in OnNavigatingFrom.
            MultiBoxViewModel.Instance.ShowAllMultiBoxUnits();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            MultiBoxViewModel.Instance.HideAllMultiBoxUnits();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {

        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {

        }

        private void btnNewProfile_Click(object sender, RoutedEventArgs e)
        {
            // An empty profile name opens the dialog for a new profile, where editing passes the
            // selected name; the empty button array gives the dialog no built-in buttons.
            ModernDialog dlg = new ModernDialog
            {
                Title = DORTALOR.Core.Resources.Languages.Resources.ProfileDetails,
                Content = new MultiBoxProfileDialog(""),
                ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip,
                Buttons = new Button[] { }
            };
            dlg.ShowDialog();
        }

        private void btnEditProfile_Click(object sender, RoutedEventArgs e)
        {
            // Nothing opens without a selection; SelectedValue is cast to string as the profile
            // name.
            if (cbProfile.SelectedIndex > -1 && cbProfile.SelectedValue != null)
            {
                ModernDialog dlg = new ModernDialog
                {
                    Title = DORTALOR.Core.Resources.Languages.Resources.ProfileDetails,
                    Content = new MultiBoxProfileDialog((string)cbProfile.SelectedValue),
                    ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip,
                    Buttons = new Button[] { }
                };
                dlg.ShowDialog();
            }
        }

        private void cbEditLayout_Click(object sender, RoutedEventArgs e)
        {
            // The flag flips and SaveProfile runs on every click in either direction, then only
            // connected units are repositioned.
            MultiBoxViewModel.Instance.IsEditing = !MultiBoxViewModel.Instance.IsEditing;
            MultiBoxViewModel.Instance.SaveProfile();

            lock (MultiBoxViewModel.Instance._mBoxListLock)
            {
                foreach (MultiBoxUnit unit in MultiBoxViewModel.Instance.MBoxList.Where(s => s.Status == MULTIBOXSTATUS.MBCONNECTED))
                {
                    unit.UpdateWindowPosition();
                }
            }

        }

        private void cbProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbProfile.SelectedIndex > -1 && cbProfile.SelectedValue != null)
            {
                lock (MultiBoxViewModel.Instance._mBoxListLock)
                {
                    // Snapshots the current units before LoadProfile so that the old list's live
                    // connections can still be read afterwards; with no units the array stays
                    // zero-length.
                    MultiBoxUnit[] sessions = new MultiBoxUnit[MultiBoxViewModel.Instance.MBoxList.Count];
                    if (MultiBoxViewModel.Instance.MBoxList.Count > 0)
                    {
                        MultiBoxViewModel.Instance.MBoxList.CopyTo(sessions, 0);
                    }

                    MultiBoxViewModel.Instance.LoadProfile((string)cbProfile.SelectedValue);                    

                    // Only units with a process and a connected or connecting status carry over,
                    // matched by AccountUID. Example: switching from a profile with live accounts
                    // X and Y to one holding only X hands X's pID, hWnd, status, original styles
                    // and rectangle to the new X entry and disconnects Y.
                    foreach (MultiBoxUnit unit in sessions.Where(a => a.pID != 0 && (a.Status == MULTIBOXSTATUS.MBCONNECTED || a.Status == MULTIBOXSTATUS.MBCONNECTING)))
                    {
                        MultiBoxUnit sUnit = MultiBoxViewModel.Instance.MBoxList.FirstOrDefault(s => s.MBDetails.AccountUID == unit.MBDetails.AccountUID);
                        if (sUnit != null)
                        {
                            sUnit.pID = unit.pID;
                            sUnit.hWnd = unit.hWnd;
                            sUnit.Status = unit.Status;
                            sUnit.originalStyle_standard = unit.originalStyle_standard;
                            sUnit.originalStyle_extended = unit.originalStyle_extended;
                            sUnit.originalRect = unit.originalRect;
                        }
                        else
                        {
                            unit.DisconnectUnit();
                        }
                    }

                    foreach (MultiBoxUnit unit in MultiBoxViewModel.Instance.MBoxList.Where(s => s.Status == MULTIBOXSTATUS.MBCONNECTED))
                    {
                        // Each connected unit is repositioned through DispatcherHelper at
                        // Background priority, still inside the list lock.
                        DispatcherHelper.Invoke(() =>
                        {
                            unit.UpdateWindowPosition();
                        }, DispatcherPriority.Background);
                    }
                }
            }
        }

        private void btnAddMBUnit_Click(object sender, RoutedEventArgs e)
        {
            var newUnit = new MultiBoxUnit();

            ModernDialog dlg = new ModernDialog
            {
                Title = DORTALOR.Core.Resources.Languages.Resources.ProfileDetails,
                Content = new MultiBoxDetailsDialog(newUnit.MBDetails),
                ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip,
                Buttons = new Button[] { }
            };
            dlg.ShowDialog();

            // The unit is added once the dialog closes, however it was closed, with whatever
            // details the dialog left in MBDetails.
            MultiBoxViewModel.Instance.AddMultiBoxUnit(newUnit);
        }

        private void cbSingleMBMode_Checked(object sender, RoutedEventArgs e)
        {
            // The box stays disabled during the switch so it cannot be toggled again before
            // EnableSingleBoxMode returns.
            cbSingleMBMode.IsEnabled = false;
            MultiBoxViewModel.Instance.EnableSingleBoxMode();
            cbSingleMBMode.IsEnabled = true;
        }

        private void cbSingleMBMode_Unchecked(object sender, RoutedEventArgs e)
        {
            cbSingleMBMode.IsEnabled = false;
            MultiBoxViewModel.Instance.DisableSingleBoxMode();
            cbSingleMBMode.IsEnabled = true;
        }
    }
}
