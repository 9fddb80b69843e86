/*
 * Drives LauncherViewModel against a real game process started from GamePath. The tests cover
 * saving and reloading the account list, a start that reaches GSRUNNING through the UDP listener
 * and is then stopped, attaching to a game that is already running, and a schedule-driven start
 * that the keep-alive task ends as frozen. WaitFor polls a condition and HasExited checks a PID,
 * so asynchronous status changes are asserted without fixed sleeps. Tests that share the
 * container's view model lock _accountListLock around list edits, and their finally blocks stop
 * the background task and the account.
 */
using System.Diagnostics;
using System.Net;
using DORTALOR;
using DORTALOR.Core.Networking.Data;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DORTALOR.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, and every test class here joins
/// "Launcher", so their changes to singletons, App.ServiceProvider and environment variables never
/// overlap.
/// </summary>
[Collection("Launcher")]
public class LauncherTests
{
    // The stand-in game (stubs/Game), copied beside the tests by the project reference.
    private static readonly string GamePath = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Game.exe" : "Game");

    /// <summary>
    /// A fresh 32-hex-character UID keeps a status datagram or a "uid=" argument from one test from
    /// matching another test's account; with Attach false the start command launches the game
    /// instead of looking for one.
    /// </summary>
    private static LauncherAccount GameAccount() => new() { UID = Guid.NewGuid().ToString("N"), PathToExe = GamePath, Attach = false };

    private static async Task<bool> WaitFor(Func<bool> condition, int seconds = 20)
    {
        // Polls every 100 ms for up to seconds * 10 rounds: the default 20 seconds gives at most
        // 200 polls, and 3 seconds gives 30; the condition is checked once more after the loop, so
        // a change during the last delay still counts.
        for (var i = 0; i < seconds * 10 && !condition(); i++)
        {
            await Task.Delay(100);
        }

        return condition();
    }

    private static bool HasExited(int pid)
    {
        try
        {
            using var p = Process.GetProcessById(pid);
            return p.HasExited;
        }
        catch (ArgumentException)
        {
            // GetProcessById throws ArgumentException when no process has that id, which here
            // counts as exited.
            return true;
        }
    }

    [Fact]
    public async Task AccountListIsSavedAndLoadedBackWithIpsAndSchedules()
    {
        var vm = new LauncherViewModel();
        var acc = new LauncherAccount { UID = "acc1", ProductID = 8, Keycode = "KEY-1", Group = "G2", Notes = "note", AutoStart = true };
        acc.AllowedIPAddresses.Add(new SerializableIP(IPAddress.Parse("192.168.1.20")));
        acc.ScheduleObjects.Add(new ScheduleObject { AllDays = false, DayOfWeek = DayOfWeek.Friday, StartTime = new DateTime(2000, 1, 1, 22, 30, 0), Duration = 90, Enabled = false });
        vm.LauncherAccountList.Add(acc);
        // The second view model starts empty and gets the account only from what SaveAccountList
        // wrote, so the check covers persistence and not a shared list.
        vm.SaveAccountList();

        var loaded = new LauncherViewModel();
        await loaded.LoadAccountList();

        var l = Assert.Single(loaded.LauncherAccountList);
        Assert.Equal(("acc1", 8, "KEY-1", "G2", "note", true), (l.UID, l.ProductID, l.Keycode, l.Group, l.Notes, l.AutoStart));
        Assert.Equal("192.168.1.20", Assert.Single(l.AllowedIPAddresses).IPAddress);
        var s = Assert.Single(l.ScheduleObjects);
        // Only the hour and minute of StartTime are compared, so the date given to it does not
        // matter.
        Assert.Equal((false, DayOfWeek.Friday, 22, 30, 90, false), (s.AllDays, s.DayOfWeek, s.StartTime.Hour, s.StartTime.Minute, s.Duration, s.Enabled));
    }

    [Fact]
    public async Task StartedGameReachesRunningThroughUdpAndStops()
    {
        // App.ServiceProvider is static and shared with other test classes, so it is configured
        // only once.
        if (App.ServiceProvider == null)
        {
            App.ConfigureServices();
        }

        // The container's LauncherViewModel is the one whose list the UDP listener updates, unlike
        // a view model created with new.
        var vm = App.ServiceProvider.GetRequiredService<LauncherViewModel>();
        var acc = GameAccount();
        lock (vm._accountListLock)
        {
            vm.LauncherAccountList.Add(acc);
        }

        vm.StartUDPListenerTask();
        try
        {
            // The command returns with the account already marked as starting and its PID set;
            // GSRUNNING follows only once the game's bot reports over UDP.
            vm.StartStopAccountCommand.Execute(acc);
            Assert.Equal(GameStatus.GSSTARTING_ACCOUNT, acc.Status);
            var pid = (int)acc.PID;

            Assert.True(await WaitFor(() => acc.Status == GameStatus.GSRUNNING));
            // The PID heard over UDP must be the one from the launch, showing the report was
            // matched to this account.
            Assert.Equal(pid, (int)acc.PID);
            Assert.NotEqual(DateTime.MinValue, acc.LastStatusUpdate);
            Assert.False(vm.CanInstallUpdate());

            // A second Execute on a running account stops it: Status and PID are reset and the
            // process is gone before the command returns.
            vm.StartStopAccountCommand.Execute(acc);
            Assert.Equal((GameStatus.GSNONE, 0u), (acc.Status, acc.PID));
            Assert.True(HasExited(pid));
            Assert.True(vm.CanInstallUpdate());
        }
        finally
        {
            // Cleanup runs even after a failed assertion; the account is removed from the shared
            // list so later tests using the container do not find it.
            vm.StopUDPListenerTask();
            vm.StopAccount(acc);
            lock (vm._accountListLock)
            {
                vm.LauncherAccountList.Remove(acc);
            }
        }
    }

    [Fact]
    public void AttachTakesARunningGameAndFailsWithoutOne()
    {
        var vm = new LauncherViewModel();
        var acc = GameAccount();
        acc.Attach = true;
        vm.LauncherAccountList.Add(acc);

        vm.StartStopAccountCommand.Execute(acc);
        // With no matching process, an attach leaves Status at GSNONE and records GSERROR_ATTACH
        // as the last error.
        Assert.Equal((GameStatus.GSNONE, GameStatus.GSERROR_ATTACH), (acc.Status, acc.LastError));

        // The game gets the account's UID as "uid=<UID>", which is how the attach finds this
        // process.
        using var game = Process.Start(GamePath, "uid=" + acc.UID);
        try
        {
            vm.StartStopAccountCommand.Execute(acc);
            Assert.Equal((GameStatus.GSSTARTING_ACCOUNT, (uint)game.Id), (acc.Status, acc.PID));
        }
        finally
        {
            game.Kill();
            game.WaitForExit();
        }
    }

    [Fact]
    public async Task OpenScheduleStartsAccountAndFrozenGameIsEnded()
    {
        // A window that began yesterday and runs past midnight is still open.
        Assert.True(new ScheduleObject { DayOfWeek = DateTime.Now.AddMinutes(-1410).DayOfWeek, StartTime = DateTime.Now.AddMinutes(30), Duration = 1439 }.ShouldRun());
        // LaunchIntervall is set to 600 so the restart delay checked below lands past 500 seconds
        // ahead.
        DortaLorSettings.Instance.FrozenTime = 3;
        DortaLorSettings.Instance.LaunchIntervall = 600;
        var vm = new LauncherViewModel();
        var acc = GameAccount();
        // The window opened a minute ago, so the keep-alive task treats it as open and starts the
        // account.
        acc.ScheduleObjects.Add(new ScheduleObject { AllDays = true, StartTime = DateTime.Now.AddMinutes(-1), Duration = 30 });
        vm.LauncherAccountList.Add(acc);

        vm.StartLauncherKeepAliveTask();
        try
        {
            // This list is not the one the UDP listener updates, so the game's bot is never heard.
            Assert.True(await WaitFor(() => acc.PID != 0));
            var pid = (int)acc.PID;

            // The bot is never heard, so the keep-alive task ends the game as frozen and resets
            // Status; the small FrozenTime keeps this within WaitFor's 20 seconds.
            Assert.True(await WaitFor(() => acc.LastError == GameStatus.GSERROR_FROZEN && acc.Status == GameStatus.GSNONE));
            Assert.True(HasExited(pid));
            // The schedule is still open, but the next start waits one LaunchIntervall.
            Assert.True(await WaitFor(() => acc.NextStart > DateTime.Now.AddSeconds(500), 3));
            // The open schedule did not start the game again, because NextStart lies in the
            // future.
            Assert.Equal(GameStatus.GSNONE, acc.Status);
        }
        finally
        {
            // The task is stopped first so it cannot start the account again after StopAccount.
            vm.StopLauncherKeepAliveTask();
            vm.StopAccount(acc);
        }
    }
}
