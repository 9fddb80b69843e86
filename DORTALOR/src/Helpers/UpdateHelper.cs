/*
 * File work of the updater: progress shown on the updater page, downloads of a product's changed
 * files from its patch URL, the local add-on packages, and the temporary download folder.
 */
using DORTALOR.Api.Model;
using DORTALOR.ViewModels;
using System.IO;
using System.Net.Http;

namespace DORTALOR.Helpers
{
    public static class UpdateHelper
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// The updater page's view model, which shows the progress.
        /// </summary>
        public static UpdaterViewModel Updater { get; set; }

        public static void UpdateProgress(int counter, int total, string fileName)
        {
            Updater.UpdateFileName = fileName;
            Updater.UpdateCounter = counter.ToString();
            Updater.UpdateFiles = total.ToString();
            Updater.UpdatePercent = counter * 100f / total;
        }

        public static void MtHelper_FileDownloadFinished(object sender, UpdatedFilesEventArgs e)
        {
            UpdateProgress(e.CompletedFiles.Count, e.TotalFiles, e.CompletedFiles.LastOrDefault()?.Name);
            Updater.UpdateSpeed = (e.AverageBytesPerSecond / 1000000.0).ToString("0.00") + " MB/s";
        }

        /// <summary>
        /// Downloads each file from patchUrl/RootUpdateFolder/FullPath into the same place under
        /// targetPath, by way of the temporary folder; files marked DeleteMe are deleted instead.
        /// </summary>
        public static async Task DownloadFilesAsync(List<MinionFile> files, string patchUrl, string targetPath)
        {
            int counter = 0;
            foreach (var file in files)
            {
                UpdateProgress(++counter, files.Count, file.Name);
                string localPath = Path.Combine(targetPath, file.RootUpdateFolder, file.FullPath);
                if (file.DeleteMe)
                {
                    if (File.Exists(localPath) && IsFileAccessible(localPath))
                        File.Delete(localPath);
                    continue;
                }

                string tmpFile = Path.Combine(Constants.TempPath, file.RootUpdateFolder, file.FullPath);
                Directory.CreateDirectory(Path.GetDirectoryName(tmpFile));
                File.WriteAllBytes(tmpFile, await httpClient.GetByteArrayAsync(patchUrl + file.RootUpdateFolder + "/" + file.FullPath.Replace('\\', '/')));
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                File.Move(tmpFile, localPath, true);
            }
        }

        public static IEnumerable<FileInfo> GetLocalPAFs(string botPath)
        {
            return new DirectoryInfo(botPath).GetFiles("*.paf", SearchOption.AllDirectories);
        }

        public static bool IsFileAccessible(string path)
        {
            try
            {
                using var stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the temporary download folder that an earlier run left.
        /// </summary>
        public static void CleanupFiles()
        {
            if (Directory.Exists(Constants.TempPath))
                Directory.Delete(Constants.TempPath, true);
        }
    }
}
