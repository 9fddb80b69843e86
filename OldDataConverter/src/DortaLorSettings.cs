/*
 * Defines the MessagePack form of the settings, with one integer-keyed property for each value the
 * old BinaryFormatter settings carry, plus key 28. Members marked IgnoreDataMember hold runtime
 * state outside the keyed layout. A static Instance property hands out one shared object that is
 * created on first use. A private method holds the defaults for a fresh object.
 */
using System.Drawing;
using System.Runtime.Serialization;
using MessagePack;

namespace OldDataConverter
{
    /// <summary>
    /// Integer keys make MessagePack write this object as an array indexed by key, so renumbering
    /// or reusing a key breaks reading data already written. The keys follow the property order of
    /// DortaLorSettings_Old, so converted data lines up field for field.
    /// </summary>
    [MessagePackObject]
    public class DortaLorSettings
    {
        /// <summary>
        /// The constructor does nothing, so after construction every property holds its type
        /// default: null for strings and Appearance, 0 for numbers and false for flags.
        /// </summary>
        public DortaLorSettings() { }

        [IgnoreDataMember]
        private static DortaLorSettings instance;

        /// <summary>
        /// The first read creates an empty object through the constructor and stores it; every
        /// later read returns that same object.
        /// </summary>
        [IgnoreDataMember]
        public static DortaLorSettings Instance => instance ?? (instance = new DortaLorSettings());

        [Key(0)]
        public int Width { get; set; }

        [Key(1)]
        public int Height { get; set; }

        [Key(2)]
        public bool NLogLevelAll { get; set; }

        [Key(3)]
        public bool NLogLevelError { get; set; }

        [Key(4)]
        public bool NLogLevelWarning { get; set; }

        [Key(5)]
        public bool NLogLevelInfo { get; set; }

        [Key(6)]
        public bool NLogLevelDebug { get; set; }

        [Key(7)]
        public string UId { get; set; }

        [Key(8)]
        public string Secret { get; set; }

        [Key(9)]
        public string Signature { get; set; }

        [Key(10)]
        public string Username { get; set; }

        [Key(11)]
        public AppearanceSettings Appearance { get; set; }

        [Key(12)]
        public string ProductSettings { get; set; }

        [Key(13)]
        public int Region { get; set; }

        [Key(14)]
        public string Language { get; set; }

        [Key(15)]
        public int FrozenTime { get; set; }

        [Key(16)]
        public int LaunchIntervall { get; set; }

        [Key(17)]
        public int AttachMethod { get; set; }

        [Key(18)]
        public string MultiBoxProfile { get; set; }

        [Key(19)]
        public bool UseSingleMBUnit { get; set; }

        [Key(20)]
        public bool ReadStoreInfo { get; set; }

        [Key(21)]
        public bool ShowMandatoryAddons { get; set; }

        [Key(22)]
        public bool UseBetaAddons { get; set; }

        [Key(23)]
        public bool DownloadNavGeo { get; set; }

        [Key(24)]
        public string KeyChecksum { get; set; }

        [Key(25)]
        public bool UpdateWasSuccesfull { get; set; }

        [Key(26)]
        public int UpdateWorkers { get; set; }

        /// <summary>
        /// The getter turns a null backing field into a new empty list, so readers never get null
        /// even if data or the setter supplied null. Unlike the old class, this property has a
        /// setter, so a deserializer can assign the list directly.
        /// </summary>
        [Key(27)]
        public System.Collections.Generic.List<int> HiddenAddons { get => hiddenAddons ?? (hiddenAddons = new System.Collections.Generic.List<int>()); set => hiddenAddons = value; }

        /// <summary>
        /// DortaLorSettings_Old has no property that matches this one.
        /// </summary>
        [Key(28)]
        public bool UnforceAcelib { get; set; }

        /// <summary>
        /// Backing field for HiddenAddons; it stays null until the getter first runs or the setter
        /// assigns a list.
        /// </summary>
        [IgnoreDataMember]
        private System.Collections.Generic.List<int> hiddenAddons;

        /// <summary>
        /// These names carry no folder, so any file opened with them is looked up in the current
        /// working directory.
        /// </summary>
        [IgnoreDataMember]
        private readonly string settingsPath = "settings.bin";
        [IgnoreDataMember]
        private readonly string oldSettingsPath = "settings.dat";

        /// <summary>
        /// Assigns through Appearance.Color, so Appearance must already hold an object before this
        /// runs. ProductSettings, AttachMethod and the flags other than warning and error logging
        /// are not set here and keep their type defaults.
        /// </summary>
        private void InitializeDefaultSettings()
        {
            Signature = "";
            UId = "";
            Secret = "";
            Username = "";
            MultiBoxProfile = "";
            KeyChecksum = "";
            Language = "";
            FrozenTime = 180;
            // Defaults for a fresh object. Language starts empty here, while DortaLorSettings_Old
            // uses en-US when no file exists.
            Width = 1200;
            Height = 768;
            LaunchIntervall = 45;
            Appearance.Color = Color.FromArgb(255, 0, 80, 239);
            Region = -1;
            NLogLevelWarning = true;
            NLogLevelError = true;
        }
    }
}
