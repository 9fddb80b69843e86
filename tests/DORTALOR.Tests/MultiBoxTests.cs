using System.Xml.Serialization;
using DORTALOR;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using Xunit;

namespace DORTALOR.Tests;

[Collection("Launcher")]
public class MultiBoxTests
{
    // The path expression of MultiBoxViewModel.LoadProfile/SaveProfile; on Linux the "\\" is part of the file name.
    private static string ProfilePath(string name) => Constants.SettingsPath + "\\MBox_" + name + ".xml";

    // SaveProfile and LoadProfile wrap each entry in a MultiBoxUnit (a WPF control), so the file is
    // written and read here with the serializer they use on the MultiBoxDetails list.
    private static readonly XmlSerializer Serializer = new(typeof(List<MultiBoxDetails>));

    [Fact]
    public void ProfileIsListedSelectedAndReadBackInOrder()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var oldPath = Constants.SettingsPath;
        Constants.SettingsPath = Path.Combine(dir, "Settings");
        Directory.CreateDirectory(Constants.SettingsPath);
        var units = new List<MultiBoxDetails>
        {
            new() { Name = "Main", AccountUID = "acc1", AutoConnect = true, X = 0, Y = 0, Width = 1280, Height = 720 },
            new() { Name = "Second", AccountUID = "acc2", X = 1280, Y = 0, Width = 320, Height = 180 },
        };
        try
        {
            foreach (var path in new[] { ProfilePath("Raid"), ProfilePath("Farm"), Constants.SettingsPath + "\\other.xml" })
            {
                using var writer = new StreamWriter(path);
                Serializer.Serialize(writer, units);
            }

            DortaLorSettings.Instance.MultiBoxProfile = "Raid";
            var vm = new MultiBoxViewModel();
            Assert.Equal(new[] { "Farm", "Raid" }, vm.ProfileList);
            Assert.Equal("Raid", vm.CurrentProfile);
            Assert.True(vm.CanEdit);

            using (var reader = new StreamReader(ProfilePath(vm.CurrentProfile)))
            {
                var read = (List<MultiBoxDetails>)Serializer.Deserialize(reader);
                Assert.Equal(units.Select(u => (u.Name, u.AccountUID, u.AutoConnect, u.X, u.Y, u.Width, u.Height)),
                    read.Select(u => (u.Name, u.AccountUID, u.AutoConnect, u.X, u.Y, u.Width, u.Height)));
            }

            // A saved profile whose file is gone is not selected.
            File.Delete(ProfilePath("Raid"));
            Assert.Null(new MultiBoxViewModel().CurrentProfile);
        }
        finally
        {
            Constants.SettingsPath = oldPath;
            DortaLorSettings.Instance.MultiBoxProfile = "";
            Directory.Delete(dir, true);
        }
    }
}
