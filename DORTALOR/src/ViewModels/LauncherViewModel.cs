/*
 * Holds the game accounts, saved as LauncherAccounts.xml under the settings path, and runs their
 * games: a start launches PathToExe with the account's arguments, an account set to Attach without a
 * game password attaches to a running game instead, and a stop ends the game. A started game gets
 * uid=<UID> as its last argument, so that its bot reports under that account. The keep-alive task
 * ticks every second: it keeps TimeRunning current, clears accounts whose game has exited, ends a
 * game whose bot has sent no status for FrozenTime seconds, and starts accounts that AutoStart or
 * whose schedule ShouldRun, one LaunchIntervall apart. The UDP listener task runs MinionNetwork,
 * whose BotStatus command updates the accounts from the bots' status datagrams.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DORTALOR.Api.Model;
using DORTALOR.Core.Networking.Data;
using DORTALOR.Networking;
using DORTALOR.Settings;
using NLog;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace DORTALOR.ViewModels;

public partial class LauncherViewModel : ObservableObject
{
    /// <summary>
    /// Guards LauncherAccountList. In this class it is held only while the list is copied, walked
    /// or refilled, and never while a game is started or stopped. KeepAlive and FindFreeGameProcess
    /// therefore copy what they need before doing slow process work.
    /// </summary>
    public readonly object _accountListLock = new();

    /// <summary>
    /// Null until StartLauncherKeepAliveTask first runs, which is why StopLauncherKeepAliveTask
    /// uses the null-conditional call.
    /// </summary>
    private CancellationTokenSource _keepAliveCts;
    /// <summary>
    /// When the keep-alive last started an account itself. MinValue lets the first wanted account
    /// start on the first tick. Starts made through StartStopAccount do not move it.
    /// </summary>
    private DateTime _lastAutoStart = DateTime.MinValue;

    public MTObservableCollection<LauncherAccount> LauncherAccountList { get; } = [];

    private static string AccountListPath => Path.Combine(Constants.SettingsPath, "LauncherAccounts.xml");

    /// <summary>
    /// A missing file leaves the list as it is. The file is read and parsed outside the lock, and
    /// the list is only emptied and refilled inside it, so readers that take the lock see the old
    /// or the new accounts. Any exception is logged, not thrown.
    /// </summary>
    public async Task LoadAccountList()
    {
        try
        {
            if (!File.Exists(AccountListPath))
            {
                return;
            }

            var text = await File.ReadAllTextAsync(AccountListPath);
            var accounts = (List<LauncherAccount>)new XmlSerializer(typeof(List<LauncherAccount>)).Deserialize(new StringReader(text));
            lock (_accountListLock)
            {
                LauncherAccountList.Clear();
                foreach (var acc in accounts)
                {
                    LauncherAccountList.Add(acc);
                }
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Launcher").Fatal("Unable to load the account list. Reason: " + ex);
        }
    }

    /// <summary>
    /// The serializer is given a plain List copy of the collection, matching the type
    /// LoadAccountList reads back. The file is overwritten whole. A failure is logged, not thrown.
    /// </summary>
    public void SaveAccountList()
    {
        try
        {
            lock (_accountListLock)
            {
                Directory.CreateDirectory(Constants.SettingsPath);
                using var writer = new StreamWriter(AccountListPath);
                new XmlSerializer(typeof(List<LauncherAccount>)).Serialize(writer, LauncherAccountList.ToList());
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Launcher").Fatal("Unable to save the account list. Reason: " + ex);
        }
    }

    public void RefreshLauncherAccountList()
    {
        lock (_accountListLock)
        {
            foreach (var acc in LauncherAccountList)
            {
                acc.RefreshUI();
            }
        }
    }

    /// <summary>
    /// An update of a product may be installed only while every account of that product is in
    /// GSNONE. An account that is launching, running or stopping blocks it.
    /// </summary>
    public bool CanInstallUpdate(MinionProduct product)
    {
        lock (_accountListLock)
        {
            return !LauncherAccountList.Any(s => s.ProductID == product.Id && s.Status != GameStatus.GSNONE);
        }
    }

    /// <summary>
    /// Same rule over all accounts, whatever their product.
    /// </summary>
    public bool CanInstallUpdate()
    {
        lock (_accountListLock)
        {
            return !LauncherAccountList.Any(s => s.Status != GameStatus.GSNONE);
        }
    }

    /// <summary>
    /// The account button: stops a running account, so that the keep-alive does not start it again
    /// until the user does or its schedule window has closed, and starts a stopped one.
    /// </summary>
    [RelayCommand]
    private void StartStopAccount(LauncherAccount acc)
    {
        if (acc.Status != GameStatus.GSNONE)
        {
            StopAccount(acc);
            acc.NextStart = DateTime.MaxValue;
            return;
        }

        acc.NextStart = DateTime.MinValue;
        StartAccount(acc);
    }

    private void StartAccount(LauncherAccount acc)
    {
        // A failed WLock returns before the try, so the finally below releases only a lock this
        // call took.
        if (!acc.WLock())
        {
            return;
        }

        try
        {
            acc.LastError = GameStatus.GSNONE;
            acc.Status = GameStatus.GSLAUNCHING_ACCOUNT;
            // Attaching needs both Attach and an empty game password. An account with a password
            // is always launched as a new process.
            if (acc.GamePass.Length == 0 && acc.Attach)
            {
                // AttachMethod 1 takes the process chosen in AttachToPID, any other value the
                // first game process of this exe that no other account holds.
                var pid = DortaLorSettings.Instance.AttachMethod == 1 ? acc.AttachToPID : FindFreeGameProcess(acc);
                // Zero means no process was chosen or none was free. A chosen PID whose process
                // has ended counts the same, and the account gets GSERROR_ATTACH.
                if (pid == 0 || !IsRunning(pid))
                {
                    acc.Reset();
                    acc.LastError = GameStatus.GSERROR_ATTACH;
                    return;
                }

                acc.PID = pid;
            }
            else
            {
                var args = acc.CommandLineArgs;
                if (acc.ProductID == (int)ProductEnum.FFXIV)
                {
                    args += " language=" + acc.GameLanguage;
                }

                // Trim drops the leading space when there are no other arguments: empty
                // CommandLineArgs and UID 7 give "uid=7". The using disposes only this Process
                // object, not the game.
                using var process = Process.Start(new ProcessStartInfo(acc.PathToExe, (args + " uid=" + acc.UID).Trim())
                {
                    WorkingDirectory = Path.GetDirectoryName(acc.PathToExe),
                    UseShellExecute = false,
                    WindowStyle = acc.Minimize ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal
                });
                acc.PID = (uint)process.Id;
            }

            acc.LastStart = DateTime.Now;
            // MinValue makes KeepAlive measure the frozen time from LastStart until the bot's
            // first status arrives.
            acc.LastStatusUpdate = DateTime.MinValue;
            acc.TimeRunning = "00:00:00";
            acc.Status = GameStatus.GSSTARTING_ACCOUNT;
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing or invalid exe path, resets the account and records
            // GSERROR_START.
            LogManager.GetLogger("Launcher").Error($"Unable to start {acc.LauncherAccountName}: {ex.Message}");
            acc.Reset();
            acc.LastError = GameStatus.GSERROR_START;
        }
        finally
        {
            acc.WUnlock();
        }
    }

    public void StopAccount(LauncherAccount acc)
    {
        if (!acc.WLock())
        {
            return;
        }

        try
        {
            // Kill(true) ends the game's whole process tree, then the wait allows it up to 5
            // seconds to exit. With PID 0 nothing is killed and only the reset below happens.
            acc.Status = GameStatus.GSSTOPPING_ACCOUNT;
            if (acc.PID != 0)
            {
                using var process = Process.GetProcessById((int)acc.PID);
                process.Kill(true);
                process.WaitForExit(5000);
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Launcher").Warn($"Unable to end the game of {acc.LauncherAccountName}: {ex.Message}");
        }
        finally
        {
            // LastError is carried across Reset, so an error set before the stop stays visible
            // afterwards, such as GSERROR_FROZEN from KeepAlive.
            var lastError = acc.LastError;
            acc.Reset();
            acc.LastError = lastError;
            acc.WUnlock();
        }
    }

    /// <summary>
    /// Picks the first process, in GetProcessesByName order, whose name is the exe file name
    /// without extension and whose PID no account holds. Returns 0 when there is none.
    /// </summary>
    private uint FindFreeGameProcess(LauncherAccount acc)
    {
        List<uint> used;
        lock (_accountListLock)
        {
            used = LauncherAccountList.Select(s => s.PID).ToList();
        }

        foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(acc.PathToExe)))
        {
            if (!used.Contains((uint)process.Id))
            {
                return (uint)process.Id;
            }
        }

        return 0;
    }

    private static bool IsRunning(uint pid)
    {
        try
        {
            using var process = Process.GetProcessById((int)pid);
            return !process.HasExited;
        }
        catch (Exception)
        {
            // Any exception, such as no process with that ID, counts as not running.
            return false;
        }
    }

    public void StartUDPListenerTask()
    {
        // Not awaited, and no cancellation token, so the listener ends only through
        // StopUDPListenerTask. Only a faulted run is logged, with the inner exception's message.
        Task.Run(() => MinionNetwork.Instance.StartAsync(CancellationToken.None)).ContinueWith(
            t => LogManager.GetLogger("Launcher").Error("UDP listener: " + t.Exception?.InnerException?.Message), TaskContinuationOptions.OnlyOnFaulted);
    }

    public void StopUDPListenerTask()
    {
        try
        {
            // Run on the pool, so that blocking here does not wait on the caller's UI context.
            Task.Run(() => MinionNetwork.Instance.StopAsync()).Wait();
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Launcher").Warn("Unable to stop the UDP listener: " + ex.Message);
        }
    }

    public void StartLauncherKeepAliveTask()
    {
        _keepAliveCts = new CancellationTokenSource();
        var token = _keepAliveCts.Token;
        Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    KeepAlive();
                    // When cancellation comes during the delay, the exception is swallowed and the
                    // while test ends the loop. An exception from KeepAlive skips the delay, so
                    // the next tick follows at once.
                    await Task.Delay(1000, token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("Launcher").Error("Keep-alive: " + ex);
                }
            }
        });
    }

    public void StopLauncherKeepAliveTask()
    {
        _keepAliveCts?.Cancel();
    }

    private void KeepAlive()
    {
        List<LauncherAccount> accounts;
        lock (_accountListLock)
        {
            // The snapshot lets StartAccount and StopAccount run without the list lock.
            accounts = LauncherAccountList.ToList();
        }

        var now = DateTime.Now;
        foreach (var acc in accounts)
        {
            if (acc.Status == GameStatus.GSRUNNING || acc.Status == GameStatus.GSSTARTING_ACCOUNT)
            {
                if (!IsRunning(acc.PID))
                {
                    acc.Reset();
                    continue;
                }

                var running = now - acc.LastStart;
                // Hours are total hours, not the hour part: 26 h 5 min 9 s shows as "26:05:09".
                acc.TimeRunning = $"{(int)running.TotalHours:00}:{running:mm\\:ss}";

                // The later of the last status and the start. With FrozenTime 180 and no status at
                // all, the game is ended on the first tick more than 180 seconds after LastStart.
                var lastSign = acc.LastStatusUpdate > acc.LastStart ? acc.LastStatusUpdate : acc.LastStart;
                if ((now - lastSign).TotalSeconds > DortaLorSettings.Instance.FrozenTime)
                {
                    LogManager.GetLogger("Launcher").Warn($"{acc.LauncherAccountName} sent no status for {DortaLorSettings.Instance.FrozenTime} seconds, ending its game.");
                    acc.LastError = GameStatus.GSERROR_FROZEN;
                    StopAccount(acc);
                }

                continue;
            }

            var wanted = acc.AutoStart || acc.ScheduleObjects.Any(s => s.ShouldRun());
            // Skips accounts that are busy in any state other than GSNONE. It also skips an
            // account the user stopped (NextStart MaxValue) while AutoStart or a schedule still
            // wants it.
            if (acc.Status != GameStatus.GSNONE || (acc.NextStart == DateTime.MaxValue && wanted))
            {
                continue;
            }

            if (!wanted)
            {
                // No longer wanted, so a user's stop is cleared: the next time a schedule or
                // AutoStart wants the account, it starts again.
                acc.NextStart = DateTime.MinValue;
                continue;
            }

            // One keep-alive start per LaunchIntervall across all accounts. With 45 seconds and
            // the last start at t, an account wanted at t+10 shows NextStart t+45 and starts on
            // the first tick at or after it.
            var nextSlot = _lastAutoStart.AddSeconds(DortaLorSettings.Instance.LaunchIntervall);
            if (now < nextSlot)
            {
                acc.NextStart = nextSlot;
                continue;
            }

            _lastAutoStart = now;
            StartAccount(acc);
        }
    }
}
