/*
 * Holds settings in the layout that BinaryFormatter reads from and writes to a settings file.
 * LoadSettings replaces the shared static object with one read from the file, using a binder that
 * admits only a fixed set of types. When no file exists, it fills the object it was called on with
 * defaults instead. SaveSettings writes the shared static object back. Because reading and saving
 * act on the static field rather than on the calling object, the two only meet up when callers go
 * through Instance. A deserialization callback restores Appearance, which a stream read can leave
 * null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace OldDataConverter
{
    /// <summary>
    /// BinaryFormatter refuses types without this attribute, and it applies as well to any object
    /// stored in a field, such as AppearanceSettings_Old.
    /// </summary>
    [Serializable]
    public class DortaLorSettings_Old
    {
        private static DortaLorSettings_Old instance;
        private List<int> hiddenAddons;

        /// <summary>
        /// BinaryFormatter does not run this constructor when it reads an object, which is why
        /// OnDeserializedMethod repeats the Appearance setup.
        /// </summary>
        public DortaLorSettings_Old() => Appearance = new AppearanceSettings_Old();

        public static DortaLorSettings_Old Instance => instance ?? (instance = new DortaLorSettings_Old());

        public int Width { get; set; }

        public int Height { get; set; }

        public bool NLogLevelAll { get; set; }

        public bool NLogLevelError { get; set; }

        public bool NLogLevelWarning { get; set; }

        public bool NLogLevelInfo { get; set; }

        public bool NLogLevelDebug { get; set; }

        public string UId { get; set; }

        public string Secret { get; set; }

        public string Signature { get; set; }

        public string Username { get; set; }

        public AppearanceSettings_Old Appearance { get; set; }

        public string ProductSettings { get; set; }

        public int Region { get; set; }

        public string Language { get; set; }

        public int FrozenTime { get; set; }

        public int LaunchIntervall { get; set; }

        public int AttachMethod { get; set; }

        public string MultiBoxProfile { get; set; }

        public bool UseSingleMBUnit { get; set; }

        public bool ReadStoreInfo { get; set; }

        public bool ShowMandatoryAddons { get; set; }

        public bool UseBetaAddons { get; set; }

        public bool DownloadNavGeo { get; set; }

        public string KeyChecksum { get; set; }

        public bool UpdateWasSuccesfull { get; set; }

        public int UpdateWorkers { get; set; }

        /// <summary>
        /// There is no setter: BinaryFormatter fills the backing field directly, and if that field
        /// comes back null, the first read of this property gives an empty list.
        /// </summary>
        public List<int> HiddenAddons { get => hiddenAddons ?? (hiddenAddons = new List<int>()); }

        /// <summary>
        /// This is an instance field without NonSerialized, so BinaryFormatter writes this path
        /// into the file and restores it along with the settings.
        /// </summary>
        private string settingsPath = "settings.dat";

        public void LoadSettings()
        {
            // The binder limits which types the stream may name while it is read; see
            // SettingsBinder.
            var formatter = new BinaryFormatter { Binder = new SettingsBinder() };

            // Any failure, such as an unreadable file, a corrupt stream or a type rejected by
            // SettingsBinder, is caught below. In that case instance is not assigned and keeps its
            // previous value.
            try
            {
                if (File.Exists(settingsPath))
                {
                    using var fs = File.Open(settingsPath, FileMode.Open);
                    // The as cast gives null when the stream holds an object of a different
                    // allowed type. That stores null in instance, and the next read of Instance
                    // builds an empty object.
                    instance = formatter.Deserialize(fs) as DortaLorSettings_Old;
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                }
                else
                {
                    Signature = "";
                    UId = "";
                    Secret = "";
                    Username = "";
                    MultiBoxProfile = "";
                    KeyChecksum = "";
                    Language = "en-US";
                    FrozenTime = 180;
                    Width = 1200;
                    Height = 768;
                    LaunchIntervall = 45;
                    // The constructor has already created Appearance, so this write has an object
                    // to change.
                    Appearance.Color = Color.FromArgb(255, 0, 80, 239);
                    Region = -1;
                    NLogLevelWarning = true;
                    NLogLevelError = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serializes the static instance, not the object this is called on. File.Create truncates
        /// an existing file before writing.
        /// </summary>
        public void SaveSettings()
        {
            using Stream fs = File.Create(settingsPath);
            // No binder is set, since a binder only decides which types a stream may name when it
            // is read.
            var formatter = new BinaryFormatter();
            formatter.Serialize(fs, instance);
            fs.Flush();
            fs.Close();
            fs.Dispose();
        }

        /// <summary>
        /// Runs after the formatter has filled the fields, so a file that stored no Appearance
        /// still ends up with an empty AppearanceSettings_Old object.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (Appearance == null)
            {
                Appearance = new AppearanceSettings_Old();
            }
        }

        internal sealed class SettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type name and assembly name come from the stream, and GetType returns null
                // when that type cannot be found.
                var type = Type.GetType($"{typeName}, {assemblyName}");
                if (type != null && IsAllowed(type))
                {
                    return type;
                }

                // Both unknown and disallowed types end here. The exception stops Deserialize, and
                // LoadSettings catches it.
                throw new SerializationException($"Unexpected type in settings file: {typeName}");
            }

            /// <summary>
            /// Arrays are checked by their element type, for example int[][] down to int. Of the
            /// generic types, only List&lt;T&gt; with allowed arguments passes, so List&lt;int&gt;
            /// is accepted and Dictionary&lt;string,int&gt; is rejected. Everything else must be a
            /// primitive, an enum, one of the listed types (Uri holds the appearance theme), or come
            /// from this assembly or the assembly that holds Color.
            /// </summary>
            internal static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    // Example: List<int> passes because int is primitive, and List<List<int>>
                    // passes by recursing through both levels.
                    return type.GetGenericTypeDefinition() == typeof(List<>)
                        && type.GetGenericArguments().All(IsAllowed);
                }

                // decimal, DateTime and TimeSpan are listed by name because IsPrimitive is false
                // for each of them.
                return type.IsPrimitive
                    || type.IsEnum
                    || type == typeof(string)
                    || type == typeof(decimal)
                    || type == typeof(DateTime)
                    || type == typeof(TimeSpan)
                    || type == typeof(Uri)
                    || type.Assembly == typeof(DortaLorSettings_Old).Assembly
                    || type.Assembly == typeof(Color).Assembly;
            }
        }
    }
}
