/*
 * Keeps every user and appearance setting in one process-wide object and persists it as
 * MessagePack in settings.bin, a path relative to the current working directory. LoadSettings
 * first hands any settings.dat to an external DatConverter.exe, then reads settings.bin and
 * replaces the shared Instance with the result; with no file it applies defaults and writes one.
 * SaveSettings always serializes the shared Instance. Both set MessagePack's process-wide default
 * options to include the Color formatter before use.
 */
using FirstFloor.ModernUI.Presentation;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using NLog;
using ComponentModel = System.ComponentModel;

namespace DORTALOR.Settings
{
    [Serializable]
    [MessagePackObject]
    public class DortaLorSettings : ComponentModel.INotifyPropertyChanged
    {
        [IgnoreDataMember]
        private static DortaLorSettings instance;
        /// <summary>
        /// Created lazily on first read and replaced outright by LoadSettings, so code should read
        /// Instance again after loading rather than keep an earlier reference.
        /// </summary>
        [IgnoreDataMember]
        public static DortaLorSettings Instance => instance ?? (instance = new DortaLorSettings());

        /// <summary>
        /// Integer keys make MessagePack store members by position, so renumbering or reusing a key
        /// makes existing settings.bin files load into the wrong members; new members take the next
        /// free key.
        /// </summary>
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
        [IgnoreDataMember]
        private readonly string settingsPath = "settings.bin";
        [IgnoreDataMember]
        private readonly string oldSettingsPath = "settings.dat";
        [IgnoreDataMember]
        private List<int> hiddenAddons;
        /// <summary>
        /// The getter creates an empty list on demand, so it never returns null, even when the file
        /// stored none or a caller assigned null.
        /// </summary>
        [Key(27)]
        public List<int> HiddenAddons
        {
            get
            {
                return hiddenAddons ?? (hiddenAddons = new List<int>());
            }
            set
            {
                hiddenAddons = value;
            }
        }
        
        [Key(28)]
        public bool UnforceAcelib { get; set; }
        public DortaLorSettings()
        {
            Appearance = new AppearanceSettings();
        }
        
        public void LoadSettings()
        {
            try
            {
                // Conversion runs first so that a freshly converted settings.bin is the one read
                // below.
                if (File.Exists(oldSettingsPath))
                {
                    ConvertOldBinaryToMessagePack();
                }
                if (File.Exists(settingsPath))
                {
                    // The composite resolver tries ColorMessagePackFormatter for Color values
                    // first and falls back to StandardResolver for every other type.
                    var resolver = CompositeResolver.Create(
                        new IMessagePackFormatter[] { new ColorMessagePackFormatter() }, 
                        new[] { StandardResolver.Instance }
                    );
                    // Assigning DefaultOptions changes the settings for every later MessagePack
                    // call in the process, not just this one.
                    MessagePackSerializer.DefaultOptions = MessagePackSerializerOptions.Standard.WithResolver(resolver);
                    byte[] messagePackBytes = File.ReadAllBytes(settingsPath);
                    // The deserialized object becomes the shared instance; the object this method
                    // runs on keeps its old values.
                    instance = MessagePackSerializer.Deserialize<DortaLorSettings>(messagePackBytes);
                    LogManager.GetLogger("Main").Info("Successfully loaded settings.bin.");
                }
                else
                {
                    // With no file, defaults are applied and written at once so the next start
                    // finds settings.bin.
                    InitializeDefaultSettings();
                    SaveSettings();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("Main").Fatal($"Failed to load settings: {ex}");
                // A read or parse failure leaves the previous Instance in place, applies defaults
                // to this object and leaves the unreadable file as it is.
                InitializeDefaultSettings();
            }
        }

        private void ConvertOldBinaryToMessagePack()
        {
            try
            {
                if (!File.Exists(oldSettingsPath))
                {
                    return;
                }
                // The backup is overwritten on every conversion and never deleted here, so it
                // holds the last converted settings.dat.
                string backupPath = oldSettingsPath + ".bak";
                File.Copy(oldSettingsPath, backupPath, true);
                string converterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DatConverter.exe");
                if (!File.Exists(converterPath))
                {
                    LogManager.GetLogger("Main").Info("DatConverter.exe not found!", converterPath);
                }
                // The converter receives the old and new file names as two quoted arguments; if
                // the executable is absent, Process.Start throws, the catch below logs it and the
                // delete is skipped, so settings.dat stays.
                using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = converterPath,
                    Arguments = $"\"{oldSettingsPath}\" \"{settingsPath}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                process.WaitForExit();
                if (!File.Exists(settingsPath))
                {
                    LogManager.GetLogger("Main").Info("Converted settings file not found.");
                }
                // settings.dat is removed even when the check above found no settings.bin; the
                // .bak copy then remains as the old data.
                File.Delete(oldSettingsPath);
                LogManager.GetLogger("Main").Info("Successfully converted settings.dat to settings.bin.");
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("Main").Fatal($"Failed to convert old settings: {ex}");
            }
        }

        public void SaveSettings()
        {
            try
            {
                var resolver = CompositeResolver.Create(
                    new IMessagePackFormatter[] { new ColorMessagePackFormatter() }, 
                    new[] { StandardResolver.Instance }
                );
                MessagePackSerializer.DefaultOptions = MessagePackSerializerOptions.Standard.WithResolver(resolver);
                byte[] messagePackBytes = MessagePackSerializer.Serialize(instance);
                // WriteAllBytes replaces the whole file; a failure is logged and the settings stay
                // only in memory.
                File.WriteAllBytes(settingsPath, messagePackBytes);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("Main").Fatal($"Failed to save settings: {ex}");
            }
        }

        /// <summary>
        /// Only these members are reset and the rest keep their values. On a fresh object the
        /// accent becomes 0,80,239 instead of the constructor's 27,161,226, and the NLog warning
        /// and error levels start enabled.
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
            Width = 1200;
            Height = 768;
            LaunchIntervall = 45;
            Appearance.Color = Color.FromArgb(255, 0, 80, 239);
            Region = -1;
            NLogLevelWarning = true;
            NLogLevelError = true;
        }
        
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // When run as a deserialization callback, this makes Appearance non-null even if the
            // data lacked it, so callers can set Appearance.Color without a check.
            if (Appearance == null)
                Appearance = new AppearanceSettings();
        }

        public event ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
