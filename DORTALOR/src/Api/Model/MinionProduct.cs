/*
 * A bot product of the store (7, 8 or 9) with its add-ons, add-on categories and the user's local
 * settings (bot folder and game executable).
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using NLog;

using System.IO;

namespace DORTALOR.Api.Model
{
    public partial class MinionProduct : ObservableObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Is64 { get; set; }
        public List<AddonCategory> CategoryList { get; set; } = new();

        [JsonIgnore] public ProductSettings Settings { get; set; } = new();
        [JsonIgnore] public ObservableCollection<MinionAddon> Addons { get; } = new();

        [ObservableProperty]
        [property: JsonIgnore]
        private byte[] icon;

        public bool LocalPathOk => !string.IsNullOrEmpty(Settings.Path) && Directory.Exists(Path.Combine(Settings.Path, "LuaMods"));
        public bool ExepathOk => !string.IsNullOrEmpty(Settings.ExePath) && File.Exists(Settings.ExePath);

        /// <summary>Takes the product's add-ons, marks the hidden ones and reads their local state.</summary>
        public void PopulateAddons(IEnumerable<MinionAddon> addons, List<int> hiddenAddons)
        {
            foreach (var addon in addons)
            {
                addon.ParentProduct = this;
                addon.IsHidden = hiddenAddons?.Contains(addon.Id) ?? false;
                Addons.Add(addon);
            }
            PopulateLocalAddons();
        }

        /// <summary>Matches the .paf files under LuaMods to the add-ons by the UUID in their header.</summary>
        public void PopulateLocalAddons()
        {
            var local = new Dictionary<string, MinionLocalAddon>();
            if (LocalPathOk)
            {
                foreach (var file in Directory.GetFiles(Path.Combine(Settings.Path, "LuaMods"), "*.paf", SearchOption.AllDirectories))
                {
                    try
                    {
                        var header = PAFHeader.Read(file);
                        local[header.AddonUUid] = new MinionLocalAddon { Header = header, LocalPath = file };
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger("MAPI").Warn($"Error reading {file}: {ex.Message}");
                    }
                }
            }
            foreach (var addon in Addons)
            {
                local.TryGetValue(addon.AddonUUid, out var localAddon);
                addon.LocalAddon = localAddon;
            }
            OnPropertyChanged(nameof(LocalPathOk));
        }

        /// <summary>Deletes the installed package of an add-on the store has disabled.</summary>
        public async Task DeleteDisabledPafAsync(string addonUuid)
        {
            var addon = Addons.FirstOrDefault(p => p.AddonUUid == addonUuid && p.Installed);
            if (addon != null) await Task.Run(addon.Uninstall);
        }
    }
}
