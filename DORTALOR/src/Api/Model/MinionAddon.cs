/*
 * One store add-on as the store API lists it, with the user's ownership, trial and local install
 * state. Installed, NeedsUpdate and IsFreeTrialInstalled are read from LocalAddon, the .paf found
 * under the product's LuaMods folder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

using System.IO;

namespace DORTALOR.Api.Model
{
    public partial class MinionAddon : ObservableObject
    {
        public int Id { get; set; }
        public string AddonUUid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Developer { get; set; }
        public string Version { get; set; }
        public int Product { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// These flags come from the store as integers; Ordered treats OnSale 2 as a special value.
        /// </summary>
        public int IsFree { get; set; }
        public int OnSale { get; set; }
        public bool Purchaseable { get; set; }
        public int Mandatory { get; set; }
        public int Enabled { get; set; }
        public bool IsBeta { get; set; }
        public bool Owned { get; set; }
        public AddonCategory Category { get; set; }
        /// <summary>
        /// A JSON null here replaces the empty default, which is why GetDependencies guards against
        /// null.
        /// </summary>
        public List<string> Dependencies { get; set; } = new();
        public Uri WikiUrl2 { get; set; }
        public string StartDate { get; set; }
        public bool CryptoOnly { get; set; }

        /// <summary>
        /// These members are skipped by JSON and set by code after loading, e.g. ParentProduct by
        /// MinionProduct.PopulateAddons.
        /// </summary>
        [JsonIgnore] public IEnumerable<AddonTag> Tags { get; set; } = Enumerable.Empty<AddonTag>();
        [JsonIgnore] public MinionProduct ParentProduct { get; set; }
        [JsonIgnore] public byte[] Pafcontent { get; set; }

        /// <summary>
        /// Changing IsHidden also raises a change for IsNotHidden.
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        [NotifyPropertyChangedFor(nameof(IsNotHidden))]
        private bool isHidden;

        [ObservableProperty]
        [property: JsonIgnore]
        private byte[] icon;

        [ObservableProperty]
        [property: JsonIgnore]
        [NotifyPropertyChangedFor(nameof(LastVersionReleaseNotes))]
        private List<string> releaseNotes;

        /// <summary>
        /// A new TrialInfo also refreshes RemainingTrialTime and TrialStarted.
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        [NotifyPropertyChangedFor(nameof(RemainingTrialTime), nameof(TrialStarted))]
        private TrialInfo trialInfo;

        private MinionLocalAddon localAddon;

        [JsonIgnore]
        public MinionLocalAddon LocalAddon
        {
            get => localAddon;
            // Installed, NeedsUpdate and IsFreeTrialInstalled are derived from this field, so
            // every assignment raises their changes.
            set { localAddon = value; RaiseNeedsUpdate(); }
        }

        public bool IsNotHidden => !IsHidden;
        /// <summary>OnSale 2: not owned, but ordered before.</summary>
        public bool Ordered => OnSale == 2;
        public bool Installed => LocalAddon != null;
        /// <summary>
        /// Compares plain strings, so "1.2" against "1.2.0" counts as an update. A missing header
        /// compares as null, which differs from any non-null Version.
        /// </summary>
        public bool NeedsUpdate => Installed && LocalAddon.Header?.Version != Version;
        /// <summary>
        /// A trial package is recognised only by the file name prefix "FREE_TRIAL_".
        /// </summary>
        public bool IsFreeTrialInstalled => Installed && Path.GetFileName(LocalAddon.LocalPath).StartsWith("FREE_TRIAL_");
        public bool TrialStarted => TrialInfo?.StartDate != null;
        /// <summary>
        /// Zero when there is no trial, no end date or the end has passed; the lifted comparison is
        /// false when EndDate is null. Compared with local time.
        /// </summary>
        public TimeSpan RemainingTrialTime => TrialInfo?.EndDate > DateTime.Now ? TrialInfo.EndDate.Value - DateTime.Now : TimeSpan.Zero;
        /// <summary>
        /// The first note in the list is taken as the latest version's.
        /// </summary>
        public string LastVersionReleaseNotes => ReleaseNotes?.FirstOrDefault();

        public IEnumerable<string> GetDependencies() => Dependencies ?? Enumerable.Empty<string>();

        /// <summary>Deletes the installed .paf and forgets it.</summary>
        public void Uninstall()
        {
            // A call when nothing is installed does nothing.
            if (!Installed) return;
            File.Delete(LocalAddon.LocalPath);
            // Clearing the value refreshes the derived install flags through the LocalAddon
            // setter.
            LocalAddon = null;
        }

        public void RaiseNeedsUpdate()
        {
            OnPropertyChanged(nameof(Installed));
            OnPropertyChanged(nameof(NeedsUpdate));
            OnPropertyChanged(nameof(IsFreeTrialInstalled));
        }
    }
}
