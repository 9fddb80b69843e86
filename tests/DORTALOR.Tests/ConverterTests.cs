/*
 * Tests the launcher's settings classes and the DatConverter tool, each test working in a fresh
 * temporary folder that it makes the current directory, because the settings files (settings.dat,
 * settings.bin) are found there. The conversion test writes settings.dat with the old settings
 * class, then loads the new settings in the same folder and checks that every value came across
 * and that settings.dat was moved to settings.dat.bak. The other tests run the converter on bad
 * arguments and check the defaults and save/load round trip of the new settings.
 */
using System.Diagnostics;
using DORTALOR.Settings;
using FirstFloor.ModernUI.Presentation;
using DortaLorSettings_Old = OldDataConverter.DortaLorSettings_Old;
using Xunit;

namespace DORTALOR.Tests;

/// <summary>
/// xUnit does not run tests of one collection in parallel, which these need since they change the
/// process-wide current directory and the static Instance singletons.
/// </summary>
[Collection("Launcher")]
public class ConverterTests
{
    /// <summary>
    /// Reads standard output to the end before waiting for exit, so a full output pipe cannot stall
    /// the converter; ArgumentList passes each argument as given, without quoting.
    /// </summary>
    private static string RunConverter(string workDir, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DatConverter.dll"));
        foreach (var a in args) info.ArgumentList.Add(a);
        using var p = Process.Start(info)!;
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>
    /// The previous directory is restored even when the action throws; the temporary folder is
    /// returned, not deleted, so asserts can inspect its files afterwards.
    /// </summary>
    private static string InTempDir(Action action)
    {
        var dir = Directory.CreateTempSubdirectory("dortalor").FullName;
        var old = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(dir);
        try { action(); } finally { Directory.SetCurrentDirectory(old); }
        return dir;
    }

    [Fact]
    public void LauncherConvertsSettingsDatOnLoadAndKeepsEveryValue()
    {
        // The launcher runs DatConverter.exe from its own folder; the build makes it DatConverter
        // on Linux.
        var exe = Path.Combine(AppContext.BaseDirectory, "DatConverter.exe");
        // Copied only when missing, so later runs reuse the copy.
        if (!File.Exists(exe)) File.Copy(Path.Combine(AppContext.BaseDirectory, "DatConverter"), exe);
        var dir = InTempDir(() =>
        {
            var old = DortaLorSettings_Old.Instance;
            old.Username = "alice";
            old.Region = 3;
            old.Language = "de-DE";
            old.FrozenTime = 90;
            old.Appearance.Color = System.Drawing.Color.FromArgb(255, 10, 20, 30);
            old.Appearance.Theme = AppearanceManager.LightThemeSource;
            old.Appearance.FontSize = FontSize.Small;
            old.HiddenAddons.Add(42);
            old.SaveSettings();
            // The converter's own load reads the file back (a refused type leaves the old instance).
            old.LoadSettings();
            Assert.NotSame(old, DortaLorSettings_Old.Instance);

            // Loading the new settings in the folder holding settings.dat is the step under test;
            // the asserts below check what it produced.
            DortaLorSettings.Instance.LoadSettings();
        });

        var s = DortaLorSettings.Instance;
        Assert.Equal(("alice", 3, "de-DE", 90), (s.Username, s.Region, s.Language, s.FrozenTime));
        // Colour parts are cast to int so both tuples have the same type for Assert.Equal.
        Assert.Equal((10, 20, 30, 255), ((int)s.Appearance.Color.R, (int)s.Appearance.Color.G, (int)s.Appearance.Color.B, (int)s.Appearance.Color.A));
        Assert.Equal(AppearanceManager.LightThemeSource, s.Appearance.Theme);
        Assert.Equal(FontSize.Small, s.Appearance.FontSize);
        Assert.Equal(new[] { 42 }, s.HiddenAddons);
        Assert.False(File.Exists(Path.Combine(dir, "settings.dat")));
        Assert.True(File.Exists(Path.Combine(dir, "settings.dat.bak")));
    }

    /// <summary>
    /// The first case passes no output name, so its out.bin check holds trivially; the second
    /// checks that a missing input writes nothing.
    /// </summary>
    [Theory]
    [InlineData("Usage:", "only-one-argument")]
    [InlineData("Error: Old settings file not found!", "missing.dat", "out.bin")]
    public void ConverterReportsUsageAndMissingInput(string expected, params string[] args)
    {
        var dir = Directory.CreateTempSubdirectory("dortalor").FullName;
        Assert.StartsWith(expected, RunConverter(dir, args));
        Assert.False(File.Exists(Path.Combine(dir, "out.bin")));
    }

    [Fact]
    public void SavedSettingsLoadBackAndDefaultsApplyWithoutFile()
    {
        InTempDir(() =>
        {
            DortaLorSettings.Instance.LoadSettings();
            // Defaults with no settings file: FrozenTime 180, LaunchIntervall 45, Region -1; the
            // load also writes settings.bin.
            Assert.Equal((180, 45, -1), (DortaLorSettings.Instance.FrozenTime, DortaLorSettings.Instance.LaunchIntervall, DortaLorSettings.Instance.Region));
            Assert.True(File.Exists("settings.bin"));

            DortaLorSettings.Instance.Username = "bob";
            DortaLorSettings.Instance.HiddenAddons = new List<int> { 1, 2 };
            DortaLorSettings.Instance.SaveSettings();
            // The asserts after this reload show Username and HiddenAddons surviving a save and
            // load.
            DortaLorSettings.Instance.LoadSettings();
        });
        Assert.Equal("bob", DortaLorSettings.Instance.Username);
        Assert.Equal(new[] { 1, 2 }, DortaLorSettings.Instance.HiddenAddons);
    }
}
