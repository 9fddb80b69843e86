/*
 * One file that an update check reported for an update folder: its path inside that folder, its
 * state (Changed, Missing or Removed) and whether the user chose to leave it out.
 */
using System.IO;

namespace DORTALOR.Api.Model
{
    public class MinionFile
    {
        public MinionFile(string fullPath, string rootFolder)
        {
            FullPath = fullPath;
            Name = Path.GetFileName(fullPath);
            FolderPath = Path.Combine(rootFolder, Path.GetDirectoryName(fullPath));
        }

        public string FullPath { get; set; }
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public string RootUpdateFolder { get; set; }
        public string Status { get; set; }
        public bool DeleteMe { get; set; }
        public bool Ignore { get; set; }
    }
}
