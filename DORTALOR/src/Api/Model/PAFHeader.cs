/*
 * Header of an add-on package (.paf): the first line of the file, "PAF;<add-on uuid>;<version>",
 * followed by the add-on's files.
 */
using System.IO;

namespace DORTALOR.Api.Model
{
    public class PAFHeader
    {
        public string AddonUUid { get; set; }
        public string Version { get; set; }

        /// <summary>Throws InvalidDataException when the file has no PAF header.</summary>
        public static PAFHeader Read(string path)
        {
            using var reader = new StreamReader(path);
            var parts = reader.ReadLine()?.Split(';');
            if (parts == null || parts.Length < 3 || parts[0] != "PAF")
                throw new InvalidDataException($"{path} is not a PAF file");
            return new PAFHeader { AddonUUid = parts[1], Version = parts[2] };
        }
    }
}
