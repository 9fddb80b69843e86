/*
 * An add-on package found on disk: its path and the header read from it.
 */
namespace DORTALOR.Api.Model
{
    public class MinionLocalAddon
    {
        public string LocalPath { get; set; }
        public PAFHeader Header { get; set; }
    }
}
