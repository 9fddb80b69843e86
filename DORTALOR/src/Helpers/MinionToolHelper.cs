using FirstFloor.ModernUI.Presentation;
using DORTALOR.Api.Model;
using DORTALOR.GUI.Helpers;
using Newtonsoft.Json;
using NLog;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace DORTALOR.Helpers
{
    public class MinionToolhelper
    {
        public enum MTErrorCodes
        {
            NotInited = -1,
            None = 0,
            //Update process already running when Updater runs
            UpdateProcessRunning = 2,
            ToolCrashed = 3,
        }

        private static readonly HttpClient httpClient = new HttpClient(new HttpClientHandler { MaxConnectionsPerServer = 25, UseProxy = false, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate }) { Timeout = TimeSpan.FromSeconds(5) };

        private string[] baseUrls = Constants.StubUrl != null ? [Constants.StubUrl.TrimEnd('/') + "/"] : ["https://cdn.updates.example/", "https://updater.updates.example/"];

        private string[] updateFolders = { "GUI", "LuaMods", "MinionFiles", "Navigation" };

        private string cdnBaseUrl = "";

        /// <summary>
        /// URL to the MINION toolhelper .exe
        /// </summary>
        private string mtUrl = "";

        private ConcurrentBag<MinionFile> filelist = new ConcurrentBag<MinionFile>();
        private ConcurrentBag<MinionFile> filelistToDelete = new ConcurrentBag<MinionFile>();

        //these lists keep track of how many files we have updated from this update task
        private ConcurrentBag<MinionFile> updatedFiles = new ConcurrentBag<MinionFile>();

        //tracks the time taken for the update to complete
        private Stopwatch updateTime = new Stopwatch();

        //tracks the current folder we are checking/updating
        private string currentBaseFolder = "";

        //the base folder to DORTALOR executable
        private string currentBasePath = "";

        private int _workers = 10;

        //keeps track of folders we couldn't generate hashes from because of HD error
        private List<string> failedHashFolders = new List<string>();

        #region fields
        //keep track of error code
        private MTErrorCodes _ErrorCode = MTErrorCodes.NotInited;

        /// <summary>
        /// path to the minionmultitool we are running
        /// </summary>
        public static readonly string exeName = "minionmultitool";

        /// <summary>
        /// handles communication between a console process and 
        /// our app
        /// </summary>
        private ConsoleAppManager consoleMgr;

        //a context from the UI thread so we can post back
        private SynchronizationContext context;

        //whether we are updating
        public static bool UpdatingDortalor = false;

        //keep track of the number of updates we have to do before
        //the folder completes
        private int totalFilesToUpdate = 0;
        private int folderFileCount = 0;

        //keep track of the average speed of each file, doesn't take into account
        //the number of filesDownloading happening simultaneously (1-25)
        private List<int> fileAvgSpeeds;

        //keep track of our average bytes per sec 
        //taking into account the number of parallel filesDownloading
        private int avgBytesPerSec;

        #endregion fields

        #region Constructors
        /// <summary>
        /// Create a new MINION Toolhelper instance
        /// MinionToolhelper cannot be instatiated directly, you 
        /// MUST use the CreateAsync function to make this instance
        /// </summary>
        /// <param name="workers">how many threads to use for downloading</param>
        /// <param name="isinteractive">whether the toolhelper should be in interactive
        /// mode AKA only report finished status, or whether it should just download
        /// all updates automatically without any control from us</param>
        private MinionToolhelper(int workers, bool isinteractive)
        {
            _workers = workers;
            InteractiveMode = isinteractive;
        }

        public static async Task<MinionToolhelper?> CreateAsync(int workers = 10, bool isinteractive = true)
        {
            // minimum of 10 workers
            if (workers < 10) workers = 10;

            var instance = new MinionToolhelper(workers, isinteractive);

            instance.HasValidUrl = await instance.SetValidBaseUrlAsync();
            if (!instance.HasValidUrl)
            {
                LogManager.GetLogger("ToolHelper").Warn("No valid base URL found.");
                return null;
            }

            if (!await instance.CheckForToolAsync())
            {
                LogManager.GetLogger("ToolHelper").Error("Tool download failed.");
                return null;
            }

            instance.consoleMgr = new ConsoleAppManager(exeName + ".exe");
            if (isinteractive)
            {
                instance.consoleMgr.Execute("-i", false);
                instance.consoleMgr.StandardTextReceived += instance.ConsoleMgr_StandardTextReceived;
                instance.consoleMgr.ErrorTextReceived += instance.ConsoleMgr_ErrorTextReceived;
                instance.context = SynchronizationContext.Current;
                instance.SendCommand("workers " + workers);
            }

            return instance;
        }
        #endregion Constructors

        /// <summary>
        /// Checks if minionmultitool.exe is downloaded and exists, downloads the toolhelper if it doesn't
        /// </summary>
        /// <returns>true on success </returns>
        public async Task<bool> CheckForToolAsync()
        {
            string toolPath = Path.Combine(Environment.CurrentDirectory, exeName + ".exe");

            if (!File.Exists(toolPath))
            {
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, mtUrl);
                    using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();

                    // Stream content directly to file (no memory buffering)
                    using var contentStream = await response.Content.ReadAsStreamAsync();
                    using var fileStream = new FileStream(toolPath, FileMode.Create, FileAccess.Write, FileShare.None);
                    await contentStream.CopyToAsync(fileStream);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error downloading tool: " + ex.Message);
                    // A part-written tool would count as present on the next run.
                    File.Delete(toolPath);
                    return false;
                }
            }

            return true;
        }

        public async Task<bool> SetValidBaseUrlAsync()
        {
            // Make sure connections are closed after each request
            httpClient.DefaultRequestHeaders.ConnectionClose = true;

            foreach (var url in baseUrls)
            {
                string fileUrl = url + "DortaLor.csm";

                try
                {
                    LogManager.GetLogger("ToolHelper").Info($"Checking URL: {fileUrl}...");
                    using var request = new HttpRequestMessage(HttpMethod.Head, fileUrl);
                    using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    LogManager.GetLogger("ToolHelper").Info($"Response received: {response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    {
                        cdnBaseUrl = url;
                        mtUrl = cdnBaseUrl + "DortaLor/" + exeName + ".exe";
                        return await CheckForToolAsync();
                    }
                }
                catch (HttpRequestException ex)
                {
                    LogManager.GetLogger("ToolHelper").Warn($"Failed to reach {fileUrl}: {ex.Message}");
                }
                catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
                {
                    LogManager.GetLogger("ToolHelper").Warn($"Timeout while trying {fileUrl}: {ex.Message}");
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("ToolHelper").Error($"Unexpected error checking {fileUrl}: {ex}");
                }
            }

            return false;
        }

        private void ConsoleMgr_ErrorTextReceived(object sender, string e)
        {

        }

        ~MinionToolhelper()
        {
            Quit();
        }

        /// <summary>
        /// Raises the event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFileDownloadFinished(UpdatedFilesEventArgs e)
        {
            EventHandler<UpdatedFilesEventArgs> handler = FileDownloadFinished;
            if (handler != null)
            {
                if (context != null)
                {
                    //post it back to the UI thread
                    context.Post(a =>
                    {
                        handler(this, e);
                    }, null);
                }
                else
                {
                    //just raise it, we are probably not updating a UI element
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// Run me after downoading the list of files to download in interactive
        /// mode (D_FileList event is fired when receiving list from app)
        /// </summary>
        public void Quit()
        {
            consoleMgr?.EndProcess();
        }

        #region properties
        /// <summary>
        /// returns whether the file list was set
        /// </summary>
        public bool IsListSet { get; private set; } = false;

        public int Workers
        {
            get { return _workers; }
            set
            {
            }
        }

        /// <summary>
        /// whether the url we got from the main toolhelper exe is valid (reachable)
        /// </summary>
        public bool HasValidUrl { get; private set; }

        /// <summary>
        /// if the toolhelper is updating something
        /// </summary>
        public bool UpdatingNow { get; private set; }

        /// <summary>
        /// whether the toolhelper should send a message after each file is updated
        /// or after all files in a category are updated
        /// 
        /// if interactive is true, a message will be sent after every file
        /// is updated. if false, only one message is sent after all files are
        /// updated
        /// </summary>
        public bool InteractiveMode { get; private set; }

        /// <summary>
        /// Whether the toolhelper is finished with its task
        /// </summary>
        public bool UpdateDone { get; private set; }

        /// <summary>
        /// The folder we are currently checking or updating
        /// </summary>
        public string CurrentBaseFolder
        {
            get { return currentBaseFolder; }
        }

        /// <summary>
        /// The current error code of the toolhelper or ConsoleAppManager
        /// </summary>
        public MTErrorCodes CurrentErrorCode
        {
            get
            {
                if (consoleMgr == null)
                    return MTErrorCodes.NotInited;
                if (consoleMgr.ErrorCode == ConsoleAppManager.CAMErrorCode.None)
                    return MTErrorCodes.None;
                if (consoleMgr.ErrorCode == ConsoleAppManager.CAMErrorCode.ToolCrashed)
                    return MTErrorCodes.ToolCrashed;

                return _ErrorCode;
            }
            private set
            {

            }
        }

        /// <summary>
        /// returns the number of files that were updated in the last
        /// update operation
        /// </summary>
        public int NumFilesUpdated { get; private set; }
        #endregion properties


        #region events
        /// <summary>
        /// event that fires whenever a message is received from the application
        /// </summary>
        public event EventHandler<UpdatedFilesEventArgs> FileDownloadFinished;

        private void ConsoleMgr_StandardTextReceived(object sender, string e)
        {
            if (e == null) return;

            if (e.StartsWith("[S]"))
            {
                //this notification comes first and it tells us that we need to create a new file list
                IsListSet = false;

                //reset the file count for the folder
                folderFileCount = 0;
            }
            else if (e.StartsWith("[C]"))
            {
                MinionFile file = new MinionFile(e.Substring(3, e.Length - 3), currentBaseFolder);
                file.RootUpdateFolder = currentBaseFolder;
                file.Status = "Changed";
                filelist.Add(file);

            }
            else if (e.StartsWith("[D]"))
            {
                MinionFile file = new MinionFile(e.Substring(3, e.Length - 3), currentBaseFolder);
                file.RootUpdateFolder = currentBaseFolder;
                file.Status = "Removed";
                file.DeleteMe = true;
                filelist.Add(file);
                filelistToDelete.Add(file);
            }
            else if (e.StartsWith("[m]"))
            {
                MinionFile file = new MinionFile(e.Substring(3, e.Length - 3), currentBaseFolder);
                file.RootUpdateFolder = currentBaseFolder;
                file.Status = "Missing";
                filelist.Add(file);
            }
            else if (e.StartsWith("[F]") && e.Length > 3)
            {
                //A file was downloaded and written
                //store the file info in updatedFiles
                MinionFile file = new MinionFile(e.Substring(3, e.Length - 3), currentBaseFolder);
                updatedFiles.Add(file);
                file.RootUpdateFolder = currentBaseFolder;

                // Fire the FileDownloadFinished event
                UpdatedFilesEventArgs ev = new UpdatedFilesEventArgs();
                ev.TotalFiles = totalFilesToUpdate;
                ev.UpdateFinished = DateTime.Now;
                ev.CompletedFiles = updatedFiles.ToList();
                ev.UpdateDuration = updateTime.ElapsedMilliseconds;
                ev.AverageBytesPerSecond = avgBytesPerSec;
                OnFileDownloadFinished(ev);

                NumFilesUpdated++;
                folderFileCount++;
            }
            //update in progress
            else if (e.StartsWith("[%]"))
            {
                //we have all the data we need, send it to any event listeners
                string line = e.Substring(3, (e.Length) - 3);
                string[] args = line.Split('/');

                //[%] [chunks All / chunk download time / File Avg Speed]
                if (args.Length == 3)
                {
                    double bytesPerSecond = Convert.ToDouble(args[2]);
                    fileAvgSpeeds.Add(((int)bytesPerSecond) * Workers);
                    avgBytesPerSec = ((int)bytesPerSecond) * Workers;
                    //avoid division by zero or extreme i/o cases
                    if (fileAvgSpeeds.Count > 1)
                    {
                        avgBytesPerSec = (int)fileAvgSpeeds.Average();
                    }
                }

                WriteLog(string.Format("{0} MB/s", (avgBytesPerSec / 1000000.0).ToString("0.00")));
            }
            //List of files we need to download is set
            //could be 0 or more, depending on if we have generated hashes 
            //many times ago or not
            else if (e.StartsWith("[E]") || e.StartsWith("[N]"))
            {
                IsListSet = true;
            }
            //completed a full update for a folder
            else if (e.StartsWith("[!]") || e.StartsWith("[/]") || e.StartsWith("[&]"))
            {
                UpdateDone = true;
            }
        }
        #endregion events

        public void WriteLog(string str)
        {
        }

        public void SendCommand(string command)
        {
            if (HasValidUrl)
                consoleMgr.Write(command);
        }

        /// <summary>
        /// The path under where DORTALOR executable lies
        /// </summary>
        /// <param name="basePath"></param>
        /// <returns></returns>
        public void SetBasePath(string basePath)
        {
            currentBasePath = basePath;
        }

        /// <summary>
        /// Clears the hashes for DortaLor and its update folders, 
        /// so you can fix a folder that has crashed the ToolCrashed bug
        /// </summary>
        public void ClearAllHashes()
        {
            foreach (var folder in updateFolders)
            {
                string hashPath = currentBasePath + "/hashes/" + folder + ".csm";
                if (File.Exists(hashPath))
                {
                    if (UpdateHelper.IsFileAccessible(hashPath))
                        File.Delete(hashPath);
                }
            }
        }

        /// <summary>
        /// Clears only failed hashes after trying to scan Update folders
        /// </summary>
        public void ClearFailedHashes()
        {
            foreach (var folderName in failedHashFolders)
            {
                string hashPath = currentBasePath + "/hashes/" + folderName + ".csm";
                if (File.Exists(hashPath))
                {
                    if (UpdateHelper.IsFileAccessible(hashPath))
                        File.Delete(hashPath);
                }
            }
        }

        /// <summary>
        /// Clears only the hash for the currently selected folder
        /// </summary>
        public void ClearCurrentFolderHash()
        {
            string hashPath = currentBasePath + "/hashes/" + currentBaseFolder + ".csm";

            if (File.Exists(hashPath))
            {
                if (UpdateHelper.IsFileAccessible(hashPath))
                    File.Delete(hashPath);
            }
        }

        /// <summary>
        /// Must be done last after setting base path
        /// </summary>
        /// <param name="folder">the folder to use inside the update folder</param>
        /// <param name="isDortalorFolder">whether this is the folder path of the DortaLor executable</param>
        public void SetFolder(string folder, bool isDortalorFolder = false)
        {
            if (!Directory.Exists(currentBasePath + "/hashes"))
            {
                Directory.CreateDirectory(currentBasePath + "/hashes");
            }

            currentBaseFolder = folder;
            string[] cmds;

            if (isDortalorFolder)
            {
                cmds = new string[] { "baseurl " + cdnBaseUrl + folder, "fileb " + cdnBaseUrl + folder + ".csm", "filea " + currentBasePath + "/hashes/" + folder + ".csm", "folder " + currentBasePath };
            }
            else
            {
                string folderPath = Path.Combine(currentBasePath, folder);
                cmds = new string[] { "baseurl " + cdnBaseUrl + folder, "fileb " + cdnBaseUrl + folder + ".csm", "filea " + currentBasePath + "/hashes/" + folder + ".csm", "folder " + folderPath };
            }

            foreach (string cmd in cmds)
            {
                if (HasValidUrl)
                    consoleMgr.Write(cmd);
            }
        }

        /// <summary>
        /// compares the selectedfolder to the file on the server and 
        /// returns a list of the files that need updating
        /// </summary>
        /// <returns></returns>
        public async Task<(List<MinionFile> files, MTErrorCodes errorCode)> GetDortaLorFileList()
        {
            this.failedHashFolders.Clear();
            filelist = new ConcurrentBag<MinionFile>();
            filelistToDelete = new ConcurrentBag<MinionFile>();

            SetFolder("DortaLor", true);
            SendCommand("checksizes");
            SendCommand("checkmissing");
            SendCommand("check");

            while (!IsListSet && CurrentErrorCode == MTErrorCodes.None)
            {
                await Task.Delay(5);
            }

            IsListSet = false;

            //probably could just return the failed hash folder in the returned value
            if (CurrentErrorCode == MTErrorCodes.ToolCrashed)
            {
                failedHashFolders.Add("DortaLor");
            }
            return (filelist.OrderBy(f => f.FolderPath).ToList(), CurrentErrorCode);
        }

        public async Task<(List<MinionFile> files, MTErrorCodes errorCode)> GetAllUpdateFileList(params string[] ignoreExt)
        {
            filelist = new ConcurrentBag<MinionFile>();
            filelistToDelete = new ConcurrentBag<MinionFile>();

            foreach (string folder in updateFolders)
            {
                SetFolder(folder, false);
                SendCommand("checksizes");
                SendCommand("checkmissing");
                SendCommand("check");

                while (!IsListSet && CurrentErrorCode == MTErrorCodes.None)
                {
                    await Task.Delay(5);
                }

                IsListSet = false;
                //halt checking folders if this problem occurred
                //so we don't keep retrying clear
                if (CurrentErrorCode == MTErrorCodes.ToolCrashed)
                {
                    break;
                }
            }

            return (filelist.Where(f => !ContainsAnyOf(f.Name, ignoreExt)).OrderBy(f => f.FolderPath).ToList(), CurrentErrorCode);
        }

        bool ContainsAnyOf(string word, string[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (word.Contains(array[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks for updates in the DortaLor folder and updates
        /// DortaLor right away
        /// </summary>
        public void UpdateDortaLorFiles()
        {
            if (UpdatingNow || InteractiveMode) return;

            UpdatingNow = true;
            UpdateDone = false;
            UpdatingDortalor = true;

            string updateUrl = cdnBaseUrl + "DortaLor";
            string arguments = $"-u {updateUrl} -a \"{currentBasePath}/hashes/DortaLor.csm\" -b {cdnBaseUrl}DortaLor.csm -n -c upd -f \"{currentBasePath}\" -r \"{currentBasePath}/DORTALOR.exe\" -p { Process.GetCurrentProcess().Id.ToString() }";

            new Process()
            {
                StartInfo = { FileName = currentBasePath + $"/{exeName}.exe", Arguments = arguments, UseShellExecute = false, CreateNoWindow = true }
            }.Start();

            Process.GetCurrentProcess().CloseMainWindow();
        }

        public async Task InstallUpdates(string baseBotFolder, int totalFiles = 0)
        {
            if (UpdatingNow) return;

            UpdatingNow = true;
            UpdateDone = false;

            updatedFiles = new ConcurrentBag<MinionFile>();
            NumFilesUpdated = 0;
            totalFilesToUpdate = totalFiles;
            updateTime.Restart();
            fileAvgSpeeds = new List<int>();

            foreach (string folder in updateFolders)
            {
                SetFolder(folder, false);
                SendCommand("update");

                // A tool that exits or crashes sends no end mark, so its error code ends the wait.
                while (!UpdateDone && CurrentErrorCode == MTErrorCodes.None)
                {
                    await Task.Delay(5);
                }

                UpdateDone = false;
                if (CurrentErrorCode == MTErrorCodes.ToolCrashed)
                {
                    break;
                }
            }

            UpdatingNow = false;
            updateTime.Stop();
        }

        public async Task UpdateFiles(List<MinionFile> flist)
        {
            if (UpdatingNow) return;

            UpdatingNow = true;
            UpdateDone = false;

            updatedFiles = new ConcurrentBag<MinionFile>();
            NumFilesUpdated = 0;
            totalFilesToUpdate = flist.Count();
            updateTime.Restart();
            fileAvgSpeeds = new List<int>();

            foreach (string folder in updateFolders)
            {
                SetFolder(folder, false);

                var filePaths = new StringBuilder();
                int appended = 0;

                IEnumerable<MinionFile> localFiles = flist.Where(f => { return f.RootUpdateFolder == folder; });
                foreach (var file in localFiles)
                {
                    if (file.DeleteMe)
                    {
                        var localpath = Path.Combine(currentBasePath, file.RootUpdateFolder, file.FullPath);
                        if (File.Exists(localpath))
                        {
                            if (UpdateHelper.IsFileAccessible(localpath))
                                File.Delete(localpath);
                        }

                        continue;
                    }

                    filePaths.Append(file.FullPath);
                    if (appended + 1 < localFiles.Count(f => !f.DeleteMe))
                    {
                        filePaths.Append("|");
                    }
                    appended += 1;
                }

                if (filePaths.Length > 0)
                {
                    SendCommand("updatefiles " + filePaths.ToString());

                    while (!UpdateDone && CurrentErrorCode == MTErrorCodes.None)
                    {
                        await Task.Delay(5);
                    }

                    UpdateDone = false;
                    if (CurrentErrorCode == MTErrorCodes.ToolCrashed)
                    {
                        break;
                    }
                }
            }

            UpdatingNow = false;
            updateTime.Stop();
        }

        /// <summary>
        /// Deletes the list of MinionFiles in flist from
        /// disk. flist should be the same list that
        /// UpdateFiles uses, passing this list will only delete
        /// files that are marked as such
        /// </summary>
        /// <param name="flist"></param>
        public async Task DeleteFiles(List<MinionFile> flist)
        {
            if (UpdatingNow) return;

            UpdatingNow = true;
            UpdateDone = false;

            NumFilesUpdated = 0;
            totalFilesToUpdate = flist.Where(f => f.DeleteMe).Count();
            updateTime.Restart();

            foreach (string folder in updateFolders)
            {
                SetFolder(folder, false);
                var filePaths = new StringBuilder();
                int appended = 0;

                var localFiles = flist.Where(f => { return f.RootUpdateFolder == folder && f.DeleteMe; });
                foreach (var file in localFiles)
                {
                    filePaths.Append(file.FullPath);
                    if (appended + 1 < localFiles.Count())
                    {
                        filePaths.Append("|");
                    }
                    appended += 1;
                }

                if (filePaths.Length > 0)
                {
                    SendCommand("deletefiles " + filePaths.ToString());

                    while (!UpdateDone && CurrentErrorCode == MTErrorCodes.None)
                    {
                        await Task.Delay(5);
                    }

                    UpdateDone = false;
                    if (CurrentErrorCode == MTErrorCodes.ToolCrashed)
                    {
                        break;
                    }
                }
            }

            UpdatingNow = false;
            updateTime.Stop();
        }

        /// <summary>
        /// Returns a list of all the files that were locally deleted
        /// </summary>
        /// <returns></returns>
        public List<MinionFile> GetDeletedFileList()
        {
            return filelistToDelete.ToList().OrderBy(f => f.FolderPath).ToList();
        }

        /// <summary>
        /// Kills all minionmultitool.exe processes if they are running
        /// in case the user closes the app before they are completed
        /// </summary>
        public static void KillAllToolProcesses()
        {
            try
            {
                if (UpdatingDortalor)
                    return;
                var processes = Process.GetProcessesByName(exeName);
                foreach (var process in processes)
                {
                    // One process that cannot be killed does not keep the others running.
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                //couldnt find any MT processes, most likely, could also be a process access rights issue
            }
        }
    }
}
