/*
 * Converts a legacy settings file to MessagePack. LoadLegacySettings rebuilds the old object graph
 * through CustomBinder, and ConvertOldToNewSettings copies each field into the new type. The
 * result is then serialized with a resolver that handles System.Drawing.Color via
 * ColorMessagePackFormatter and written to the output path. Any failure ends in one printed error
 * line.
 */
using MessagePack;
using MessagePack.Resolvers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using MessagePack.Formatters;

namespace OldDataConverter
{
    class Program
    {
        static void Main(string[] args)
        {
            // With fewer than two arguments, usage is printed and no file is touched; extra
            // arguments are ignored.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: OldDataConverter.exe <settings.dat> <output.bin>");
                return;
            }

            string inputFile = args[0];
            string outputFile = args[1];

            try
            {
                var oldSettings = LoadLegacySettings(inputFile);
                var newSettings = ConvertOldToNewSettings(oldSettings);

                // This must run before Serialize. The composite resolver consults
                // ColorMessagePackFormatter first for Color values and falls back to
                // StandardResolver for every other type. Assigning DefaultOptions changes the
                // process-wide default that the options-less Serialize overload uses.
                MessagePackSerializer.DefaultOptions = MessagePackSerializerOptions.Standard
                    .WithResolver(CompositeResolver.Create(new IMessagePackFormatter[] { new ColorMessagePackFormatter() },
                                        new IFormatterResolver[] { StandardResolver.Instance }));

                byte[] messagePackData = MessagePackSerializer.Serialize(newSettings);
                File.WriteAllBytes(outputFile, messagePackData);

                Console.WriteLine($"Successfully converted settings. Saved to {outputFile}");
            }
            catch (Exception ex)
            {
                // Exceptions from loading, conversion or writing all land here; only the message
                // is shown, and Main still returns normally.
                Console.WriteLine($"Error: {ex.Message}");
            }
        }

        static DortaLorSettings_Old LoadLegacySettings(string oldSettingsPath)
        {
            // This check sits outside the try, so a missing file surfaces as FileNotFoundException
            // carrying the path.
            if (!File.Exists(oldSettingsPath))
            {
                throw new FileNotFoundException("Old settings file not found!", oldSettingsPath);
            }

            try
            {
                using (var stream = new FileStream(oldSettingsPath, FileMode.Open))
                {
                    BinaryFormatter bf = new BinaryFormatter { Binder = new CustomBinder() };
                    return (DortaLorSettings_Old)bf.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to load old settings: {ex.Message}");
            }
        }

        static DortaLorSettings ConvertOldToNewSettings(DortaLorSettings_Old oldSettings)
        {
            // Field-by-field copy. Appearance is rebuilt as the new keyed class, and HiddenAddons
            // is copied into a fresh list that is not shared with the old object. A null
            // Appearance or HiddenAddons in the old data makes this throw.
            return new DortaLorSettings
            {
                Width = oldSettings.Width,
                Height = oldSettings.Height,
                NLogLevelAll = oldSettings.NLogLevelAll,
                NLogLevelError = oldSettings.NLogLevelError,
                NLogLevelWarning = oldSettings.NLogLevelWarning,
                NLogLevelInfo = oldSettings.NLogLevelInfo,
                NLogLevelDebug = oldSettings.NLogLevelDebug,
                UId = oldSettings.UId,
                Secret = oldSettings.Secret,
                Signature = oldSettings.Signature,
                Username = oldSettings.Username,
                Appearance = new AppearanceSettings
                {
                    Color = oldSettings.Appearance.Color,
                    Theme = oldSettings.Appearance.Theme,
                    FontSize = oldSettings.Appearance.FontSize
                },
                ProductSettings = oldSettings.ProductSettings,
                Region = oldSettings.Region,
                Language = oldSettings.Language,
                FrozenTime = oldSettings.FrozenTime,
                LaunchIntervall = oldSettings.LaunchIntervall,
                AttachMethod = oldSettings.AttachMethod,
                MultiBoxProfile = oldSettings.MultiBoxProfile,
                UseSingleMBUnit = oldSettings.UseSingleMBUnit,
                ReadStoreInfo = oldSettings.ReadStoreInfo,
                ShowMandatoryAddons = oldSettings.ShowMandatoryAddons,
                UseBetaAddons = oldSettings.UseBetaAddons,
                DownloadNavGeo = oldSettings.DownloadNavGeo,
                KeyChecksum = oldSettings.KeyChecksum,
                UpdateWasSuccesfull = oldSettings.UpdateWasSuccesfull,
                UpdateWorkers = oldSettings.UpdateWorkers,
                HiddenAddons = new System.Collections.Generic.List<int>(oldSettings.HiddenAddons)
            };
        }
    }

    /// <summary>
    /// Writes a Color as a four-element array in R, G, B, A order, and Deserialize reads it back in
    /// that same order. For example, A=255, R=10, G=20, B=30 is written as [10, 20, 30, 255] and
    /// read back as FromArgb(255, 10, 20, 30).
    /// </summary>
    public class ColorMessagePackFormatter : IMessagePackFormatter<Color>
    {
        public void Serialize(ref MessagePackWriter writer, Color value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(4);
            writer.Write(value.R);
            writer.Write(value.G);
            writer.Write(value.B);
            writer.Write(value.A);
        }
        
        public Color Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // DepthStep raises the reader's nesting depth and enforces the options' maximum; the
            // finally block lowers it again even when reading throws.
            options.Security.DepthStep(ref reader);

            try
            {
                int length = reader.ReadArrayHeader();
                if (length != 4)
                {
                    throw new MessagePackSerializationException($"Invalid Color format. Expected 4 elements, got {length}.");
                }

                // Components are read as Int32, and Color.FromArgb throws ArgumentException for
                // any value outside 0 to 255.
                int r = reader.ReadInt32();
                int g = reader.ReadInt32();
                int b = reader.ReadInt32();
                int a = reader.ReadInt32();

                return Color.FromArgb(a, r, g, b);
            }
            finally
            {
                reader.Depth--;
            }
        }
    }
}
