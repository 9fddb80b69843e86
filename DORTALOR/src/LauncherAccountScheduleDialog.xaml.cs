/*
 * Adds, edits or deletes a weekly start schedule of a launcher account. The constructors fill the
 * day combo from DayOfWeek. In edit mode they also copy the schedule's start hour and minute into
 * StartTimeHour and StartTimeMinute, which the text boxes bind to. Save first runs ScheduleValid,
 * which builds StartTime from those two values and copies the chosen day into CurrentSchedule. It
 * then adds the schedule under the account-list lock and the account's write lock, saves the
 * account list, and refreshes both the launcher list and the details view's schedules. Delete
 * removes the schedule under the same locks and saves the account list.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DORTALOR;

public partial class LauncherAccountScheduleDialog : INotifyPropertyChanged
{
    private ScheduleObject _currentScheduleObject;

    private LauncherAccountDetails _currentLauncherAccountDetails;

    /// <summary>
    /// Hour and minute are kept apart from CurrentSchedule.StartTime and are only written back by
    /// ScheduleValid, so typing in the boxes alone does not change the schedule.
    /// </summary>
    private int _StartTimeHour;

    private int _StartTimeMinute;

    public bool isEditing { get; set; }

    public event PropertyChangedEventHandler PropertyChanged = delegate
    {
    };

    public LauncherAccountScheduleDialog(LauncherAccountDetails accountDetails)
    {
        InitializeComponent();
        // Enum.GetValues lists the days in value order with Sunday first, so SelectedIndex 0 below
        // picks Sunday.
        cbDayOfWeek.ItemsSource = from DayOfWeek day in Enum.GetValues(typeof(DayOfWeek))
                                  select day;
        DataContext = this;
        _currentLauncherAccountDetails = accountDetails;
        // A new schedule starts as running every day, which checks cbxRunEveryday through its
        // binding.
        CurrentSchedule.AllDays = true;

        btnDelete.Visibility = Visibility.Hidden;
        cbDayOfWeek.SelectedIndex = 0;
    }

    public LauncherAccountScheduleDialog(LauncherAccountDetails accountDetails, ScheduleObject sched)
    {
        InitializeComponent();
        cbDayOfWeek.ItemsSource = from DayOfWeek day in Enum.GetValues(typeof(DayOfWeek))
                                  select day;
        // The combo holds DayOfWeek values, so selecting by the stored value finds the matching
        // item.
        cbDayOfWeek.SelectedItem = sched.DayOfWeek;
        DataContext = this;
        _currentLauncherAccountDetails = accountDetails;
        CurrentSchedule = sched;
        StartTimeHour = sched.StartTime.Hour;
        StartTimeMinute = sched.StartTime.Minute;
        isEditing = true;

        // Outlines any invalid stored field in red as the dialog opens; this also rewrites
        // StartTime and DayOfWeek of the schedule being edited.
        ScheduleValid();
    }

    public ScheduleObject CurrentSchedule
    {
        get
        {
            return _currentScheduleObject ?? (_currentScheduleObject = new ScheduleObject());
        }
        set
        {
            _currentScheduleObject = value;
            RaisePropertyChanged("CurrentSchedule");
        }
    }

    public int StartTimeHour
    {
        get
        {
            return _StartTimeHour;
        }
        set
        {
            _StartTimeHour = value;
            RaisePropertyChanged("StartTimeHour");
        }
    }

    public int StartTimeMinute
    {
        get
        {
            return _StartTimeMinute;
        }
        set
        {
            _StartTimeMinute = value;
            RaisePropertyChanged("StartTimeMinute");
        }
    }

    private bool ScheduleValid()
    {
        try
        {
            // An hour outside 0 to 23 is reset to 0, which the text box shows through the binding,
            // and the box is outlined in red. The checks stop at the first failing field.
            if (!int.TryParse(StartTimeHour.ToString(), out var _) || StartTimeHour < 0 || StartTimeHour > 23)
            {
                StartTimeHour = 0;
                cbHour.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                return false;
            }

            if (!int.TryParse(StartTimeMinute.ToString(), out var _) || StartTimeMinute < 0 || StartTimeMinute > 59)
            {
                StartTimeMinute = 0;
                cbMinute.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                return false;
            }

            // Only the time part matters, because the date is fixed. Hour 7 and minute 30 give
            // 07:30 on that date.
            CurrentSchedule.StartTime = new DateTime(2000, 1, 1, StartTimeHour, StartTimeMinute, 0);
            if (CurrentSchedule.Duration < 0)
            {
                txbDuration.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                return false;
            }

            // A day must be selected unless the schedule runs every day.
            if (cbDayOfWeek.SelectedIndex == -1 && cbxRunEveryday.IsChecked == false)
            {
                cbDayOfWeek.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                return false;
            }

            CurrentSchedule.DayOfWeek = (DayOfWeek)cbDayOfWeek.SelectedValue;
            return true;
        }
        catch
        {
            // Any exception during validation counts as invalid input.
            return false;
        }
    }

    private void btnSaveSchedule_Click(object sender, RoutedEventArgs e)
    {
        if (!ScheduleValid())
        {
            return;
        }

        lock (App.ServiceProvider.GetRequiredService<LauncherViewModel>()._accountListLock)
        {
            if (_currentLauncherAccountDetails.CurrentLauncherAccount.WLock())
            {
                // In edit mode CurrentSchedule is the object already in ScheduleObjects, updated
                // in place by the bindings and by ScheduleValid, so only new schedules are added.
                if (!isEditing)
                {
                    _currentLauncherAccountDetails.CurrentLauncherAccount.ScheduleObjects.Add(CurrentSchedule);
                }

                _currentLauncherAccountDetails.CurrentLauncherAccount.WUnlock();
            }

            App.ServiceProvider.GetRequiredService<LauncherViewModel>().SaveAccountList();
        }

        App.ServiceProvider.GetRequiredService<LauncherViewModel>().RefreshLauncherAccountList();
        // Refreshes the details view so it shows the added or changed schedule.
        _currentLauncherAccountDetails.RefreshScheduleObjects();

        if (base.Parent is ModernDialog)
        {
            ((ModernDialog)base.Parent).Close();
        }
    }

    private void btnCancelSchedule_Click(object sender, RoutedEventArgs e)
    {
        if (base.Parent is ModernDialog)
        {
            ((ModernDialog)base.Parent).Close();
        }
    }

    private void btnDeleteSchedule_Click(object sender, RoutedEventArgs e)
    {
        lock (App.ServiceProvider.GetRequiredService<LauncherViewModel>()._accountListLock)
        {
            if (_currentLauncherAccountDetails.CurrentLauncherAccount.WLock())
            {
                _currentLauncherAccountDetails.CurrentLauncherAccount.ScheduleObjects.Remove(CurrentSchedule);
                _currentLauncherAccountDetails.CurrentLauncherAccount.WUnlock();
            }

            App.ServiceProvider.GetRequiredService<LauncherViewModel>().SaveAccountList();
        }

        if (base.Parent is ModernDialog)
        {
            ((ModernDialog)base.Parent).Close();
        }
    }

    private void RaisePropertyChanged([CallerMemberName] string caller = "")
    {
        // PropertyChanged starts with an empty delegate, so it is never null.
        this.PropertyChanged(this, new PropertyChangedEventArgs(caller));
    }
}
