/*
 * Manages one docked external window in the tiled host view. It tracks the target process ID and
 * window handle. On start it captures the window's original rectangle and styles, strips the
 * frame, reparents the window under this app's main window and places it at the profile's stored
 * coordinates plus a host offset. Stop reverses this: it restores the saved style and rectangle,
 * drops topmost and detaches the window, then resets the unit. Status goes from MBNOTCONNECTED to
 * MBCONNECTING to MBCONNECTED and back; buttons, thumbs and the view model drive it through public
 * methods, and native errors are logged and swallowed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Settings;

namespace DORTALOR.Controls
{
    public partial class MultiBoxUnit : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /* WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX */
        private const NativeMethods.WindowStyleFlags FrameStyles = (NativeMethods.WindowStyleFlags)0x00CF0000u;
        /* WS_EX_DLGMODALFRAME | WS_EX_TOOLWINDOW | WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE | WS_EX_STATICEDGE | WS_EX_APPWINDOW | WS_EX_LAYERED | WS_EX_COMPOSITED */
        private const NativeMethods.WindowStyleFlags FrameExtendedStyles = (NativeMethods.WindowStyleFlags)0x020E0381u;
        /* WS_EX_TRANSPARENT | WS_EX_LAYERED */
        private const NativeMethods.WindowStyleFlags DefaultExtendedStyles = (NativeMethods.WindowStyleFlags)0x00080020u;
        /// <summary>
        /// Window message that normally marks the end of a move or resize loop;
        /// UpdateWindowPosition sends it to the docked window after placing it.
        /// </summary>
        private const uint WM_EXITSIZEMOVE = 0x0232u;

        private MultiBoxViewPort _viewport;
        private MultiBoxDetails _mBDetails = null;
        private uint _pID;
        /// <summary>
        /// Cached handle; while it is zero, the hWnd getter tries to resolve it again from pID.
        /// </summary>
        private IntPtr _hWnd;
        private Constants.MULTIBOXSTATUS _status;
        /// <summary>
        /// Styles captured before docking and restored by DisconnectUnit; Overlapped, which is
        /// zero, means nothing has been captured yet, and UpdateWindowLayout relies on that.
        /// </summary>
        private DORTALOR.NativeMethods.WindowStyleFlags _originalStyle_standard;
        private DORTALOR.NativeMethods.WindowStyleFlags _originalStyle_extended;
        /// <summary>
        /// Screen rectangle captured before docking; an empty rectangle means no capture yet, so
        /// ConnectUnit records the current one.
        /// </summary>
        private Rectangle _originalRect;

        /// <summary>
        /// Starts with an empty delegate, so RaisePropertyChanged can invoke it without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /* event handler on mouse up for swap the 2 windows x,y position in multibox view */
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Exceptions from the view model are swallowed, so a failed swap leaves the unit
                // as it was and does not break mouse handling.
                DORTALOR.ViewModels.MultiBoxViewModel.Instance.MoveToPrimaryBox(this);
            }
            catch (Exception) { }
        }

        public MultiBoxUnit()
        {
            InitializeComponent();
            // The unit is its own DataContext, so the template's buttons and the move and resize
            // thumbs find it through their DataContext.
            DataContext = this;
            _mBDetails = new MultiBoxDetails();
            ResetUnit();
        }

        public MultiBoxUnit(MultiBoxDetails md)
        {
            InitializeComponent();
            DataContext = this;
            // Adopts the caller's details object, so edits made through this unit are seen by
            // anyone else holding md.
            _mBDetails = md;
            ResetUnit();
        }

        #region setters/getters
        public uint pID {
            get { return _pID; }
            set
            { _pID = value;
            RaisePropertyChanged();
            }
        }

        public IntPtr hWnd {
            // Reading the property while the cache is zero calls GetHWnd, so a read right after
            // storing zero can still return a handle found from pID.
            get {
                if (_hWnd == IntPtr.Zero)
                    return GetHWnd(); else 
            return _hWnd;
            }
            set {
                _hWnd = value;
            RaisePropertyChanged();
            }
        }

        public MultiBoxDetails MBDetails
        {
            get { return _mBDetails; }
            set
            {
            _mBDetails = value;
            RaisePropertyChanged();
            }
        }

        public Constants.MULTIBOXSTATUS Status {
            get { return _status; }
            set
            {
            _status = value;
            RaisePropertyChanged();
            }
        }

        public DORTALOR.NativeMethods.WindowStyleFlags originalStyle_standard {
            get { return _originalStyle_standard; }
            set {
            _originalStyle_standard = value;
            RaisePropertyChanged();
            }
        }
        public DORTALOR.NativeMethods.WindowStyleFlags originalStyle_extended {
            get { return _originalStyle_extended; }
            set
            { 
            _originalStyle_extended = value;
            RaisePropertyChanged();
            }
        }

        public Rectangle originalRect
        {
            get { return _originalRect; }
            set
            {
            _originalRect = value;
            RaisePropertyChanged();
            }
        }
        #endregion
        /// <summary>
        /// Clears the process binding and all captured state but leaves Status alone, so callers
        /// set Status themselves; because pID is zeroed first, a later hWnd read returns zero.
        /// </summary>
        public void ResetUnit() {
            pID = 0;
            hWnd = IntPtr.Zero;
            originalStyle_standard = NativeMethods.WindowStyleFlags.Overlapped;
            originalStyle_extended = NativeMethods.WindowStyleFlags.Overlapped;
            originalRect = new Rectangle();
        }

        public void StartUnit() {
            // Only a unit with an account, a process ID and MBNOTCONNECTED status is started; a
            // failed connect falls back to MBNOTCONNECTED and clears pID, so a process must be
            // assigned again before retrying.
            if (MBDetails.AccountUID != "" && pID != 0 && Status == Constants.MULTIBOXSTATUS.MBNOTCONNECTED) {
                Status = Constants.MULTIBOXSTATUS.MBCONNECTING;
                if (ConnectUnit()) {
                    Status = Constants.MULTIBOXSTATUS.MBCONNECTED;
                }
                else
                {
                    Status = Constants.MULTIBOXSTATUS.MBNOTCONNECTED;
                    ResetUnit();
                }
            }
        }

        public void StopUnit()
        {
            // DisconnectUnit already resets the unit in its finally block, so the ResetUnit after
            // it repeats that reset.
            if (MBDetails.AccountUID != "" && Status == Constants.MULTIBOXSTATUS.MBCONNECTED)
            {
                DisconnectUnit();
                ResetUnit();
            }
        }
        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            // The unit is taken from the clicked button's DataContext rather than from this, so
            // the handler works for any button whose context is a unit.
            if (e.OriginalSource is System.Windows.Controls.Button)
            {
                System.Windows.Controls.Button tmpSender = (System.Windows.Controls.Button)e.OriginalSource;
                if (tmpSender.DataContext is MultiBoxUnit)
                {
                    MultiBoxUnit tmpObj = (MultiBoxUnit)tmpSender.DataContext;

                    ModernDialog pDialog = new ModernDialog
                    {
                        Title = DORTALOR.Core.Resources.Languages.Resources.ProfileDetails,
                        Content = new MultiBoxDetailsDialog(tmpObj.MBDetails),
                        ResizeMode = ResizeMode.CanResizeWithGrip,
                        Buttons = new System.Windows.Controls.Button[0]
                    };
                    // ShowDialog blocks until the dialog closes, so the save below persists
                    // whatever the dialog changed in MBDetails.
                    pDialog.ShowDialog();

                    // save the MultiBoxViewModel items list with updated MultiBoxDetails objects
                    DORTALOR.ViewModels.MultiBoxViewModel.Instance.SaveProfile();
                }
            }
        }

        private void btnStartUnit_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.Button)
            {
                System.Windows.Controls.Button tmpButton = (System.Windows.Controls.Button)e.OriginalSource;
                // StartUnit runs synchronously on the UI thread, so the button stays disabled only
                // for the length of the connect.
                tmpButton.IsEnabled = false;
                if (tmpButton.DataContext is MultiBoxUnit)
            {
                    MultiBoxUnit tmpObj = (MultiBoxUnit)tmpButton.DataContext;
                    tmpObj.StartUnit();
                }
                tmpButton.IsEnabled = true;
            }
        }

        private void btnStopUnit_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.Button)
            {
                System.Windows.Controls.Button tmpButton = (System.Windows.Controls.Button)e.OriginalSource;
                // Same pattern as the start button, with StopUnit in place of StartUnit.
                tmpButton.IsEnabled = false;
                if (tmpButton.DataContext is MultiBoxUnit)
            {
                    MultiBoxUnit tmpObj = (MultiBoxUnit)tmpButton.DataContext;
                    tmpObj.StopUnit();
                }
                tmpButton.IsEnabled = true;
            }
        }


        #region ConnectUnit/DisconnectUnit/UpdateWindows
        public bool ConnectUnit()
        {
            try
            {
                // Reading hWnd here may resolve and cache the handle from pID; the window must
                // also pass WindowHasTargetableStyles before anything is changed.
                if (MBDetails.AccountUID != "" && pID != 0 && hWnd != IntPtr.Zero && NativeMethods.WindowHasTargetableStyles(hWnd))
                {
                    // The rectangle is captured only once, so reconnecting a docked unit keeps the
                    // pre-dock position. Example: left 100, top 50, right 900, bottom 650 is
                    // stored as X 100, Y 50, width 800, height 600.
                    if (originalRect.IsEmpty)
                    {
                        NativeMethods.RECT tmpRect = new NativeMethods.RECT();
                        NativeMethods.GetWindowRect(hWnd, ref tmpRect);
                        originalRect = new Rectangle(tmpRect.Left, tmpRect.Top, tmpRect.Right - tmpRect.Left, tmpRect.Bottom - tmpRect.Top);
                    }

                    // Order: strip the frame (capturing the original styles on first use),
                    // reparent under the main window, then place the window.
                    UpdateWindowLayout();

                    // Reparents only when the window is not already under the main window, so
                    // repeated connects skip the log entry and the SetParent call.
                    if (NativeMethods.GetParent(hWnd) != Process.GetCurrentProcess().MainWindowHandle)
                    {
                        NLog.LogManager.GetLogger("MultiBoxUnit").Info("Setting new ParentWindow for " + MBDetails.Name);
                        NativeMethods.SetParent(hWnd, Process.GetCurrentProcess().MainWindowHandle);
                    }
                    UpdateWindowPosition();

                    // to not flicker the TOS windows when switching between Launcher and MultiBox tab
                    if (MainWindow.View.ContentSource.ToString() != "/Views/MultiBoxView.xaml")
                    {
                        Hide();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetLogger("MultiBoxUnit").Error(ex.ToString());
            }
            // False covers both unmet preconditions and any exception caught above.
            return false;
        }

        public void UpdateWindowPosition()
        {
            try
            {
                /* ----------MultiBox Control-----------------------------
                 *	DortaLor provide offset for Maximized and Windowed so you can use the SideMenu and Tabs
                 *	43/128 ---> windowed state
                 *	50/135 ---> maximized state
                 ----------------------------------------------------------*/

                System.Windows.Point offset = new System.Windows.Point(43, 128);
                // Example: a unit at X 200, Y 0 is placed at 243, 128 when the main window is
                // windowed, and at 250, 135 when it is maximized.
                if (MainWindow.View.WindowState == WindowState.Maximized)
                    offset = new System.Windows.Point(50, 135);

                // In edit mode 37 is taken off the height, so a 640 high unit is sized to 603;
                // outside edit mode the stored height is used as is.
                NativeMethods.SetWindowPos(hWnd,
                    NativeMethods.HWND_TOP,
                    (int)offset.X + (int)MBDetails.X,
                    (int)offset.Y + (int)MBDetails.Y,
                    (uint)MBDetails.Width,
                    (DORTALOR.ViewModels.MultiBoxViewModel.Instance.IsEditing ? (uint)MBDetails.Height - 37 : (uint)MBDetails.Height),
                    (NativeMethods.SetWindowPosFlags.DrawFrame | NativeMethods.SetWindowPosFlags.ShowWindow)
                    );
                // The message is skipped only for the primary unit when single-unit mode is on;
                // every other unit gets it after each placement.
                if (!DortaLorSettings.Instance.UseSingleMBUnit || !DORTALOR.ViewModels.MultiBoxViewModel.Instance.IsPrimaryUnit(this))
                {
                    NativeMethods.SendMessage(hWnd, WM_EXITSIZEMOVE, IntPtr.Zero, IntPtr.Zero);
                }
                // UpdateWindow makes the window repaint its pending update region now instead of
                // waiting for the next paint cycle.
                NativeMethods.UpdateWindow(hWnd);
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetLogger("MultiBoxUnit").Error(ex.ToString());
            }
        }

        public void UpdateWindowLayout()
        {
            try
            {
                // The originals are read only while a saved style is zero, so a second call keeps
                // the pre-dock styles instead of capturing the already stripped ones.
                if (originalStyle_standard == 0 || originalStyle_extended == 0)
                {
                    originalStyle_standard = NativeMethods.GetWindowLong(hWnd, NativeMethods.WindowLongIndex.Style);
                    originalStyle_extended = NativeMethods.GetWindowLong(hWnd, NativeMethods.WindowLongIndex.ExtendedStyle);
                }

                /* Remove WS_CAPTION, WS_SYSMENU, WS_THICKFRAME, WS_MINIMIZEBOX, WS_MAXIMIZEBOX */
                NativeMethods.WindowStyleFlags lStyleMinion = (originalStyle_standard & (~FrameStyles));

                // The frameless standard style is built from the saved original, not the current
                // value, so repeated calls give the same result.
                NativeMethods.SetWindowLong(hWnd, NativeMethods.WindowLongIndex.Style, lStyleMinion);

                // remove the menubar/titlebar of Minion and make it always topmost
                if (DORTALOR.Settings.DortaLorSettings.Instance.UseSingleMBUnit && !DORTALOR.ViewModels.MultiBoxViewModel.Instance.IsPrimaryUnit(this))
                {
                    SetDefaultWindowStyle();
                }
                else
                {
                    SetPrimaryWindowStyle();
                }
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetLogger("MultiBoxUnit").Error(ex.ToString());
            }
        }

        public void SetPrimaryWindowStyle()
        {
            if (hWnd != IntPtr.Zero)
            {
                //remove ExtendedStyle WS_EX_DLGMODALFRAME / WS_EX_TOOLWINDOW / WS_EX_WINDOWEDGE / WS_EX_CLIENTEDGE / WS_EX_STATICEDGE / WS_EX_APPWINDOW / WS_EX_LAYERED / WS_EX_COMPOSITED
                NativeMethods.WindowStyleFlags lExtendedStyleMinion = (originalStyle_extended & (~FrameExtendedStyles));
                // Extended style is rebuilt from the saved original each time, with the
                // frame-related bits removed and the three NativeMethods flags ORed in.
                NativeMethods.SetWindowLong(hWnd, NativeMethods.WindowLongIndex.ExtendedStyle, lExtendedStyleMinion | NativeMethods.WindowStyleFlags.ExtendedTopmost | NativeMethods.WindowStyleFlags.Hscroll | NativeMethods.WindowStyleFlags.SystemMenu);
            }
        }

        public void SetDefaultWindowStyle()
        {
            if (hWnd != IntPtr.Zero)
            {
                // Overwrites the whole extended style, so none of the window's original extended
                // bits survive until DisconnectUnit.
                NativeMethods.SetWindowLong(hWnd, NativeMethods.WindowLongIndex.ExtendedStyle, DefaultExtendedStyles);
            }
        }

        public void DisconnectUnit()
        {
            try
            {
                // Only connected or connecting units are changed natively, but the finally block
                // marks every unit not connected and resets it, even after an error.
                if (Status == Constants.MULTIBOXSTATUS.MBCONNECTED || Status == Constants.MULTIBOXSTATUS.MBCONNECTING)
                {
                    if (hWnd != IntPtr.Zero)
                    {
                        /* Restore original Window Styles */

                        if (originalStyle_standard != 0 || originalStyle_extended != 0)
                        {
                            // Both styles come back from the capture.
                            NativeMethods.SetWindowLong(hWnd, NativeMethods.WindowLongIndex.Style, originalStyle_standard);
                            NativeMethods.SetWindowLong(hWnd, NativeMethods.WindowLongIndex.ExtendedStyle, originalStyle_extended);
                        }

                        // Clearing the captures means a later UpdateWindowLayout reads the styles
                        // from the window again.
                        originalStyle_standard = NativeMethods.WindowStyleFlags.Overlapped;
                        originalStyle_extended = NativeMethods.WindowStyleFlags.Overlapped;

                        if (originalRect != null)
                            NativeMethods.SetWindowPos(hWnd, IntPtr.Zero, originalRect.X, originalRect.Y, (uint)originalRect.Width, (uint)originalRect.Height, NativeMethods.SetWindowPosFlags.NoZOrder | NativeMethods.SetWindowPosFlags.ShowWindow);
                        originalRect = new Rectangle();

                        // NoMove and NoSize keep the restored rectangle, so this call only takes
                        // the window out of the topmost band.
                        NativeMethods.SetWindowPos(hWnd, NativeMethods.HWND_NOTTOPMOST, 0, 0, 0, 0, (NativeMethods.SetWindowPosFlags.DrawFrame | NativeMethods.SetWindowPosFlags.NoActivate | NativeMethods.SetWindowPosFlags.NoMove | NativeMethods.SetWindowPosFlags.NoSize));

                        // A zero parent detaches the window from the main window and makes it
                        // top-level again.
                        NativeMethods.SetParent(hWnd, IntPtr.Zero);
                    }
                }
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetLogger("MultiBoxUnit").Error(ex.ToString());
            }
            finally
            {
                Status = Constants.MULTIBOXSTATUS.MBNOTCONNECTED;
                ResetUnit();
            }
        }
        #endregion


        #region Hide/Show/Destroy
        public void Hide() {
            try {
                if (hWnd != IntPtr.Zero) {
                    // ShowWindowAsync posts the command to the window's own thread, so this
                    // returns without waiting on the external process.
                    NativeMethods.ShowWindowAsync(hWnd, NativeMethods.SHOW_WINDOW_COMMAND.SW_HIDE);
                }
            }
            catch (Exception ex) {
                NLog.LogManager.GetLogger("MultiBoxUnit").Error(ex.ToString());
            }
        }

        public void Show() {
            try
            {
                if (hWnd != IntPtr.Zero) {
                    NativeMethods.ShowWindowAsync(hWnd, NativeMethods.SHOW_WINDOW_COMMAND.SW_SHOW);
                    // Position is applied again after showing, because the main window's state and
                    // the edit mode feed into the placement and may have changed while it was
                    // hidden.
                    UpdateWindowPosition();
                }
            }
            catch (Exception ex) {
                NLog.LogManager.GetLogger("MultiBoxUnit").Error(ex.ToString());
            }
        }

        public void Destroy() {
            try
            {
                if (hWnd != IntPtr.Zero) {
                    // Destroys the external window itself; Status and the captured state are left
                    // unchanged.
                    NativeMethods.DestroyWindow(hWnd);
                }
            }
            catch (Exception ex) {
                NLog.LogManager.GetLogger("MultiBoxUnit").Error(ex.ToString());
            }
        }
        #endregion

        /* return hWnd from process id */
        public IntPtr GetHWnd() {
            IntPtr phWnd = IntPtr.Zero;
            if (pID != 0) {
                // If the lookup by process fails, the children of this app's main window are
                // searched, which covers a window already reparented there by ConnectUnit.
                phWnd = NativeMethods.GethWndFromProcessID(pID);

                if (phWnd == IntPtr.Zero) {
                    /* fall back to the child windows of our own main window */
                    foreach (IntPtr chld in NativeMethods.GetAllChildHandles(Process.GetCurrentProcess().MainWindowHandle)) {
                        uint foundPID = 0;
                        NativeMethods.GetWindowThreadProcessId(chld, out foundPID);
                        if (pID == foundPID) {
                            phWnd = chld;
                            _hWnd = phWnd; // set global pinter but not use setter to avoid recursive call
                            break;
                        }
                    }
                }
                else { _hWnd = phWnd; }
            }
            // Zero is returned when pID is zero or no window matches, and in that case the cache
            // is left as it was.
            return phWnd;
        }

        /// <summary>
        /// CallerMemberName supplies the property name, so each setter calls this without
        /// arguments.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string caller = "") => 
            PropertyChanged(this, new PropertyChangedEventArgs(caller));
    }
}
