/*
 * Writes a System.Drawing.Color as a four-element MessagePack array in R, G, B, A order and reads
 * it back, rejecting any other array length.
 */
using MessagePack;
using MessagePack.Formatters;
using System.Drawing;

namespace DORTALOR.Settings;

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
        // DepthStep counts this nesting level against the security depth limit; the finally block
        // undoes it even when reading throws.
        options.Security.DepthStep(ref reader);

        try
        {
            int length = reader.ReadArrayHeader();
            if (length != 4)
                throw new MessagePackSerializationException($"Invalid Color format. Expected 4 elements, got {length}.");

            int r = reader.ReadInt32();
            int g = reader.ReadInt32();
            int b = reader.ReadInt32();
            int a = reader.ReadInt32();
            // FromArgb takes alpha first, so the stored order is rearranged here; a component
            // outside 0 to 255 makes it throw.
            return Color.FromArgb(a, r, g, b);
        }
        finally
        {
            reader.Depth--;
        }
    }
}
