/*
 * Collects NLog events from every NlogViewerTarget into a thread-safe collection and exposes them
 * filtered by the selected severities, with the highest Id first. The four level flags and ShowAll
 * are generated observable properties; each change also raises a change notification for
 * LogEntries, and change handlers keep ShowAll and the four flags in step. The flags start from
 * the saved app settings and are written back whenever LogEntries is read.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DORTALOR.Core.Helper;
using DORTALOR.Settings;

namespace DORTALOR.ViewModels
{
    /// <summary>
    /// View model for NLog integration.
    /// </summary>
    public partial class NLogViewModel : ObservableObject
    {
        /// <summary>
        /// True to have show error.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(LogEntries))]
        [ObservableProperty]
        private bool showError;

        /// <summary>
        /// True to have show warning.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(LogEntries))]
        [ObservableProperty]
        private bool showWarning;

        /// <summary>
        /// True to have show info.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(LogEntries))]
        [ObservableProperty]
        private bool showInfo;

        /// <summary>
        /// True to have show debug.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(LogEntries))]
        [ObservableProperty]
        private bool showDebug;

        /// <summary>
        /// True to have show all.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(LogEntries))]
        [ObservableProperty]
        private bool showAll;

        /// <summary>
        /// Gets the log entries.
        /// </summary>
        public IEnumerable<LogEventModel> LogEntries
        {
            get
            {
                // Starts from a predicate that matches nothing and ORs in one clause per enabled
                // flag, so with every flag off the list is empty; e.g. ShowError and ShowDebug on
                // shows Error, Fatal and Debug entries. Error also covers Fatal, Trace has no
                // flag, and ShowAll adds no clause of its own.
                var predicate = PredicateBuilder.False<LogEventModel>();
                if (ShowError)
                {
                    predicate = predicate.Or(p => p.LogLevel == NLog.LogLevel.Error || p.LogLevel == NLog.LogLevel.Fatal);
                }

                if (ShowWarning)
                {
                    predicate = predicate.Or(p => p.LogLevel == NLog.LogLevel.Warn);
                }

                if (ShowInfo)
                {
                    predicate = predicate.Or(p => p.LogLevel == NLog.LogLevel.Info);
                }

                if (ShowDebug)
                {
                    predicate = predicate.Or(p => p.LogLevel == NLog.LogLevel.Debug);
                }

                // Every read, including those prompted by a new log entry or a flag change, saves
                // all five flags to the settings.
                SettingsChanged();

                // The expression is compiled again on each read, then the matching entries are
                // sorted by descending Id.
                return _logEntries.Where(predicate.Compile()).OrderByDescending(p => p.Id);
            }
        }

        /// <summary>
        /// The log entries.
        /// </summary>
        private BlockingCollection<LogEventModel> _logEntries = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="NLogViewModel" /> class.
        /// </summary>
        public NLogViewModel()
        {
            // ShowAll is applied first because its change handler writes its value into all four
            // level flags; the level assignments that follow then run their own handlers, which
            // recompute ShowAll.
            ShowAll = DortaLorSettings.Instance.NLogLevelAll;
            ShowError = DortaLorSettings.Instance.NLogLevelError;
            ShowWarning = DortaLorSettings.Instance.NLogLevelWarning;
            ShowInfo = DortaLorSettings.Instance.NLogLevelInfo;
            ShowDebug = DortaLorSettings.Instance.NLogLevelDebug;

            // Only NlogViewerTarget instances present in the configuration when this object is
            // built get subscribed.
            foreach (var target in NLog.LogManager.Configuration.AllTargets.OfType<NlogViewerTarget>())
            {
                target.LogReceived += LogReceived;
            }
        }

        /// <summary>
        /// Settings changed.
        /// </summary>
        [RelayCommand]
        private void SettingsChanged()
        {
            // Copies all five flags into the app settings and saves them in one call.
            DortaLorSettings.Instance.NLogLevelAll = ShowAll;
            DortaLorSettings.Instance.NLogLevelError = ShowError;
            DortaLorSettings.Instance.NLogLevelWarning = ShowWarning;
            DortaLorSettings.Instance.NLogLevelInfo = ShowInfo;
            DortaLorSettings.Instance.NLogLevelDebug = ShowDebug;
            DortaLorSettings.Instance.SaveSettings();
        }

        /// <summary>
        /// Receives new logs from NLog.
        /// </summary>
        /// <param name="log">The log.</param>
        private void LogReceived(NLog.Common.AsyncLogEventInfo log)
        {
            var newLog = new LogEventModel(log.LogEvent);
            _logEntries.Add(newLog);

            // The notification makes readers query LogEntries again, which filters and sorts the
            // whole collection including the new entry.
            OnPropertyChanged(nameof(LogEntries));
        }

        /// <summary>Called when [show error changed].</summary>
        /// <param name="value">The value.</param>
        partial void OnShowErrorChanged(bool value)
        {
            // ShowAll is true only when all four level flags are on; the other three handlers
            // compute the same AND.
            ShowAll = value && ShowInfo && ShowWarning && ShowDebug;
        }

        /// <summary>Called when [show warning changed].</summary>
        /// <param name="value">The value.</param>
        partial void OnShowWarningChanged(bool value)
        {
            ShowAll = value && ShowInfo && ShowError && ShowDebug;
        }

        /// <summary>Called when [show information changed].</summary>
        /// <param name="value">The value.</param>
        partial void OnShowInfoChanged(bool value)
        {
            ShowAll = value && ShowError && ShowWarning && ShowDebug;
        }

        /// <summary>Called when [show debug changed].</summary>
        /// <param name="value">The value.</param>
        partial void OnShowDebugChanged(bool value)
        {
            ShowAll = value && ShowInfo && ShowWarning && ShowError;
        }

        /// <summary>Called when [show all changed].</summary>
        /// <param name="value">The value.</param>
        partial void OnShowAllChanged(bool value)
        {
            // The generated setters run a flag's handler only when its value actually changes, and
            // each such handler recomputes ShowAll from the flags set so far. A false that comes
            // from one level being turned off leaves the other levels as they are.
            if (!value && !(ShowError && ShowInfo && ShowWarning && ShowDebug))
                return;
            ShowError = value;
            ShowInfo = value;
            ShowWarning = value;
            ShowDebug = value;
        }
    }
}
