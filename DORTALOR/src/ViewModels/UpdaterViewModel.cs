/*
 * Runs update checks and installs for the launcher itself, each locally installed product and the
 * products' add-ons. A check rebuilds UpdateAvailableList in three timed phases: launcher files
 * first, then product files one after another, then add-ons in parallel. An install walks that
 * list for products, then add-ons, then the launcher, and then clears it. UpdateInProgress and
 * UpdateCheckRunning keep checks and installs from overlapping, and _fileTransferInProgress lets
 * only one file comparison or download run at a time. The UpdateWasSuccesfull setting carries a
 * failed download over to the next run, which then discards stored hashes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FirstFloor.ModernUI.Windows.Controls;
using DORTALOR.Api.Model;
using DORTALOR.Helpers;
using DORTALOR.Settings;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Core.Constants;
using DORTALOR.Api;
using DORTALOR.Core.StaticData;


namespace DORTALOR.ViewModels;

public partial class UpdaterViewModel : ObservableObject
{
    #region Private Members

    private readonly StoreViewModel _storeViewModel;
    private readonly LauncherViewModel _launcherViewModel;
    /// <summary>
    /// Entries found by the last check. ID 0 marks the launcher, and other IDs are product or
    /// add-on IDs. The list is cleared at the start of each check and after an install finishes.
    /// </summary>
    private MTObservableCollection<UpdateEntryModel> _updateAvailableList = [];
    private CancellationTokenSource _updateCheckCancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Set while UpdateBotFilesAsync or UpdateDortaLorFilesAsync runs. A second call made in the
    /// meantime does not wait; it returns an empty list at once.
    /// </summary>
    private bool _fileTransferInProgress;
    private bool _updateCheckRunning;
    private bool _updateInProgress;
    /// <summary>
    /// Backing values for the CanExecute checks of the two commands. Each command clears both flags
    /// while it runs and sets them back afterwards.
    /// </summary>
    private bool _canInstallUpdate = true;
    private bool _canCheckNewUpdates = true;
    bool updatecheckrunning;

    #endregion Private Members

    #region Constructors

    public UpdaterViewModel(StoreViewModel storeViewModel, LauncherViewModel launcherViewModel)
    {
        _storeViewModel = storeViewModel;
        _launcherViewModel = launcherViewModel;
        UpdateHelper.Updater = this;
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets or sets the update file name property.
    /// </summary>
    [ObservableProperty]
    private string _updateFileName;

    /// <summary>
    /// Gets or sets the update files property.
    /// </summary>
    [ObservableProperty]
    private string _updateFiles;

    /// <summary>
    /// Gets or sets the update counter property.
    /// </summary>
    [ObservableProperty]
    private string _updateCounter;

    /// <summary>
    /// Gets or sets the update percent property.
    /// </summary>
    [ObservableProperty]
    private float _updatePercent;

    /// <summary>
    /// Gets or sets the update speed property.
    /// </summary>
    [ObservableProperty]
    private string _updateSpeed;

    /// <summary>
    /// Gets or sets the update status property.
    /// </summary>
    [ObservableProperty]
    private string _updateStatus;

    public MTObservableCollection<UpdateEntryModel> UpdateAvailableList
    {
        get => _updateAvailableList;
        set => SetProperty(ref _updateAvailableList, value);
    }

    /// <summary>
    /// True only when the last check found something and no install is running. The
    /// UpdateInProgress setter raises this property's change notice.
    /// </summary>
    public bool IsUpdateAvailable => UpdateAvailableList.Any() && !UpdateInProgress;

    public bool UpdateInProgress
    {
        get => _updateInProgress;
        set
        {
            if (SetProperty(ref _updateInProgress, value))
                OnPropertyChanged(nameof(IsUpdateAvailable));
        }
    }

    public bool UpdateCheckRunning
    {
        get => _updateCheckRunning;
        set
        {
            SetProperty(ref _updateCheckRunning, value);
        }
    }
    #endregion Properties

    #region Commands
    /// <summary>
    /// Installs the listed updates and then checks again, so the list shows only what is still
    /// pending.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanInstallUpdate))]
    private async Task InstallUpdate()
    {
        _canInstallUpdate = false;
        _canCheckNewUpdates = false;

        // Perform the actual update
        await InstallUpdatesAsync();

        // After updates are done, check for new updates
        await CheckForUpdatesAsync(false);
        _canInstallUpdate = true;
        _canCheckNewUpdates = true;
    }
    [RelayCommand(CanExecute = nameof(CanCheckNewUpdates))]
    private async Task CheckUpdate()
    {
        _canInstallUpdate = false;
        _canCheckNewUpdates = false;

        // Awaits the store's UpdateDataTask before checking, so the check works on whatever
        // product and add-on data that call leaves.
        await _storeViewModel.UpdateDataTask(false);
        await CheckForUpdatesAsync(true);
        _canInstallUpdate = true;
        _canCheckNewUpdates = true;
    }

    private bool CanInstallUpdate()
    {
        return _canInstallUpdate;
    }


    private bool CanCheckNewUpdates()
    {
        return _canCheckNewUpdates;
    }

    #endregion Commands

    #region Methods

    public async Task InstallUpdatesAsync()
    {
        // Returns without doing anything while an install or a check is running, so the two never
        // overlap.
        if (UpdateInProgress || UpdateCheckRunning)
            return;
        
        try
        {
            UpdateInProgress = true;

            // The order is products, then add-ons, then the launcher. Each step catches and logs
            // its own errors, so a failure in one step does not stop the next, and the list is
            // still cleared.
            await InstallProductUpdatesAsync();
            await InstallAddonUpdatesAsync();
            await InstallDortaLorUpdatesAsync();

            UpdateAvailableList.Clear();
        }
        finally
        {
            // Reset in finally, which also raises the change notice for IsUpdateAvailable.
            UpdateInProgress = false;
        }
    }

    [RelayCommand]
    public void ShowUpdateDetail(UpdateEntryModel entry)
    {
        // The dialog gets an empty button array, so it shows no buttons of its own. ShowDialog
        // blocks until the dialog closes.
        ModernDialog dlg = new()
        {
            Title = "Update Details",
            Content = new UpdateDetailsDialog(entry),
            MaxHeight = 1000,
            MaxWidth = 1500,
            ResizeMode = ResizeMode.CanResizeWithGrip,
            Buttons = new System.Windows.Controls.Button[0]
        };
        dlg.ShowDialog();
    }

    public async Task CheckForUpdatesAsync(bool clearCache)
    {
        if (UpdateInProgress || UpdateCheckRunning)
            return;

        try
        {
            UpdateCheckRunning = true;
            // The list is emptied before any phase starts, so each check rebuilds it from scratch.
            UpdateAvailableList.Clear();

            // Add timing
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Elapsed time for each phase. A phase that is skipped keeps 0 in the final log line.
            long dortaLorTime = 0;
            long minionProductTime = 0;
            long addonTime = 0;

            // The list was just cleared, and All is true for an empty sequence, so the launcher
            // phase runs on every check.
            if (UpdateAvailableList.All(s => s.ID != 0))
            {
                watch.Restart();
                // The static force flag is passed as doUpdate. When it is set, the launcher files
                // are downloaded during the check itself rather than only compared.
                bool force = DORTALOR.Core.StaticData.DortaLor.ForceDortalorUpdate;
                var changedFileList = await UpdateDortaLorFilesAsync(force);

                if (changedFileList.Any())
                {
                    // ID 0 is the launcher's entry, and InstallDortaLorUpdatesAsync looks for
                    // exactly this ID.
                    UpdateAvailableList.Add(new UpdateEntryModel(0, Constants.ApplicationName, Constants.StartupPath, true, changedFileList));

                    LogManager.GetLogger("Updater").Warn("Update available for DORTALOR");
                }
                watch.Stop();
                dortaLorTime = watch.ElapsedMilliseconds;
            }

            if (_storeViewModel.MinionProducts != null)
            {
                watch.Restart();
                // Every product with a usable local path is checked, one after another, since
                // UpdateBotFilesAsync returns an empty list while another comparison runs. Each
                // check catches its own exception, so one failing product does not end the phase.
                foreach (var product in _storeViewModel.MinionProducts.Where(p => p.LocalPathOk))
                {
                    try
                    {
                        if (UpdateAvailableList.All(e => !(e.ID == product.Id)))
                        {
                            // Passing false only compares files; nothing is downloaded here.
                            var changedFileList = await UpdateBotFilesAsync(product, false);

                            if (changedFileList.Any())
                            {
                                UpdateAvailableList.Add(new UpdateEntryModel(product.Id, product.Name, product.Settings.Path, true, changedFileList));

                                LogManager.GetLogger("Updater").Warn($"Update available for {product.Name}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger("Updater").Error($"Error updating product {product.Name}: {ex.Message}");
                    }
                }
                watch.Stop();
                minionProductTime = watch.ElapsedMilliseconds;
            }

            if (_storeViewModel.MinionProducts != null)
            {
                watch.Restart();
                // Second pass over the products. It checks in parallel every add-on that is
                // enabled and owned and whose product has a usable path, plus the one add-on
                // matched by name, which is checked regardless of those flags as long as its
                // product has a usable path.
                await Task.WhenAll(
                _storeViewModel.MinionProducts
                    .Where(mp => mp.Addons.Count > 0)
                    .SelectMany(mp =>
                        mp.Addons
                            .Where(ma => (ma.Enabled == 1 && mp.LocalPathOk && ma.Owned) 
                                || (ma.Name == "HMax ACR Pack" && mp.LocalPathOk))
                            .Select(async ma =>
                            {
                                try
                                {
                                    if (UpdateAvailableList.All(e => !(e.ID == ma.Id)))
                                    {
                                        // For the add-on matched by name, the check itself
                                        // installs it when it is missing, or updates it when it is
                                        // installed and outdated. This happens before the entry
                                        // logic below runs.
                                        if(ma.Name == "HMax ACR Pack" && 
                                                (ma.Installed == false ||
                                                (ma.NeedsUpdate == true && ma.Installed == true)
                                                ))
                                        {
                                            //if free addon is stuck somewhere, sync installment to owned or else user can't install new versions. Only first autoinstall is performed.
                                            if(ma.Installed == false){                                            
                                                await MinionAPI.MinionAddonManager.Instance.InstallAddonAsync(ma, ma.ParentProduct.Settings.Path);
                                            } else if(ma.NeedsUpdate == true){
                                                await MinionAPI.MinionAddonManager.Instance.UpdateAddonAsync(ma);
                                            }
                                        }
                                                
                                        // An entry is added for an outdated add-on or for a
                                        // mandatory add-on that is not installed. For example,
                                        // Installed false, Mandatory 1 and NeedsUpdate false still
                                        // produce an entry.
                                        if (ma.NeedsUpdate || (!ma.Installed && ma.Mandatory == 1))
                                        {
                                            // Release notes are loaded first because the entry
                                            // below is built from ma.LastVersionReleaseNotes.
                                            await MinionAPI.MinionAddonManager.Instance.PopulateReleaseNotesAsync(ma);
                                            
                                            // Because InstallAddonUpdatesAsync acts only on listed
                                            // IDs, skipping the entry here means this add-on is
                                            // neither shown nor updated by an install.
                                            if(DortaLorSettings.Instance.UnforceAcelib && ma.Name == "AceLib")
                                            {
                                                //if user has unforced acelib, we don't add it to the update list
                                            } else
                                            {
                                                UpdateAvailableList.Add(new UpdateEntryModel(ma.Id, ma.Name, ma.ParentProduct.Settings.Path, true, ma.LastVersionReleaseNotes));
                                                LogManager.GetLogger("Updater").Warn($"Update available for {ma.Name} for {ma.ParentProduct.Name}");
                                            }
                                        }
                                    }

                                    //if addon is in free-mode but we expect it to be in owned-mode, force installation of the owned version.
                                    if (ma.Owned && ma.IsFreeTrialInstalled)
                                    {
                                        // This runs outside the list check above, so it happens
                                        // even when the list already holds an entry for the
                                        // add-on.
                                        await MinionAPI.MinionAddonManager.Instance.InstallAddonAsync(ma, ma.ParentProduct.Settings.Path);
                                        LogManager.GetLogger("Updater").Warn($"{ma.Name} free trial installed, installing full owned version");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.GetLogger("Updater").Error($"Error updating addon {ma.Name}: {ex.Message}");
                                }
                            })));
                watch.Stop();
                addonTime = watch.ElapsedMilliseconds;
            }
            // For example, phases taking 1200, 3400 and 800 ms produce a single Info line with
            // those three values.
            LogManager.GetLogger("Updater")
                .Info($"DortaLor: {dortaLorTime}ms, MinionProducts: {minionProductTime}ms, Addons: {addonTime}ms");

        }
        catch (Exception ex)
        {
            // An error outside the per-item handlers ends the check early, and entries already
            // added stay in the list.
            LogManager.GetLogger("Updater").Error($"Exception: {ex}");
        }
        finally
        {
            UpdateCheckRunning = false;
        }
    }

    private async Task InstallProductUpdatesAsync()
    {
        try
        {
            if (_storeViewModel.MinionProducts != null)
            {
                // Products are updated one after another. Only products with a listed entry whose
                // AutoUpdate is true are updated.
                foreach (var product in _storeViewModel.MinionProducts.Where(p => p.LocalPathOk))
                {
                    UpdateEntryModel updateEntry = UpdateAvailableList.FirstOrDefault(e => e.ID == product.Id && e.AutoUpdate)!;
                    if (updateEntry != null)
                    {
                        // A product for which CanInstallUpdate returns false is skipped with a
                        // warning. Its entry stays until InstallUpdatesAsync clears the list.
                        if (_launcherViewModel.CanInstallUpdate(product))
                        {
                            UpdateInProgress = true;
                            await UpdateFilesAsync(updateEntry);
                        }
                        else
                        {
                            LogManager.GetLogger("Updater").Warn($"{Resources.CannotUpdate} {product.Name}, {Resources.StopBotFirst}");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Updater").Error($"Product Update Error: {ex}");
        }
    }

    private async Task InstallAddonUpdatesAsync()
    {
        try
        {
            if (_storeViewModel.MinionProducts == null)
                return;
            // Only add-ons that are also listed with AutoUpdate are touched, so an add-on the
            // check left out is never installed here.
            foreach (var product in _storeViewModel.MinionProducts.Where(p => p.Addons.Count > 0))
            {
                //show both missing addons and update them as we go

                IEnumerable<MinionAddon> missingMandatoryAddons = product.Addons.Where(addon => addon.Enabled == 1 && product.LocalPathOk &&
                                                                     addon.Owned && !addon.Installed && addon.Mandatory == 1 &&
                                                                     UpdateAvailableList.Any(e => e.ID == addon.Id && e.AutoUpdate == true));

                IEnumerable<MinionAddon> addonsNeedingUpdates = product.Addons.Where(addon => addon.Enabled == 1 && product.LocalPathOk &&
                                     addon.Owned && addon.Installed && addon.NeedsUpdate &&
                                     UpdateAvailableList.Any(e => e.ID == addon.Id && e.AutoUpdate == true));

                // Counter and total are kept per product. With 2 missing mandatory add-ons and 3
                // outdated ones, progress reads 1 of 5 through 5 of 5 and then restarts for the
                // next product. The queries are deferred, so Count() and the loops each evaluate
                // them again.
                var counter = 1;
                var fileCount = missingMandatoryAddons.Count() + addonsNeedingUpdates.Count();

                // Missing add-ons are installed into the product's path before outdated ones are
                // updated, and each runs one at a time.
                foreach (MinionAddon addon in missingMandatoryAddons)
                {
                    UpdateHelper.UpdateProgress(counter, fileCount, addon.Name);
                    UpdateInProgress = true;
                    await MinionAPI.MinionAddonManager.Instance.InstallAddonAsync(addon, product.Settings.Path);
                    counter++;
                }

                foreach (MinionAddon addon in addonsNeedingUpdates)
                {
                    UpdateHelper.UpdateProgress(counter, fileCount, addon.Name);
                    UpdateInProgress = true;
                    await MinionAPI.MinionAddonManager.Instance.UpdateAddonAsync(addon);
                    counter++;
                }
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Updater").Error($"Addon Update Error: {ex}");
        }
    }

    private async Task InstallDortaLorUpdatesAsync()
    {
        try
        {
            // Looks for the ID 0 entry that the check adds for the launcher.
            if (UpdateAvailableList.FirstOrDefault(s => s.ID == 0 && s.AutoUpdate == true) != null)
            {
                if (_launcherViewModel.CanInstallUpdate())
                {
                    UpdateInProgress = true;
                    await UpdateDortaLorFilesAsync();
                }
                else
                {
                    // When the launcher update is refused, a blocking message box is shown instead
                    // of only a log warning.
                    ModernDialog.ShowMessage(Resources.StopBotsFirst, "ERROR", MessageBoxButton.OK);
                }
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Updater").Error($"DortaLor Update Error: {ex}");
        }
    }

    public async Task UpdateFilesAsync(UpdateEntryModel entry)
    {
        // entry.ID indexes PatcherURLs, so it must be a product ID that it contains. The target is
        // the product's own folder (product.Settings.Path), where the check compared the files.
        var patchUrl = ConstantsPatcher.PatcherURLs[entry.ID];
        string fullpath = _storeViewModel.MinionProducts.First(p => p.Id == entry.ID).Settings.Path;


        // The success flag stays false while files download, and files marked Ignore are left out.
        // If DownloadFilesAsync throws, the flag stays false, so the next UpdateBotFilesAsync
        // clears all hashes and compares every file again.
        DortaLorSettings.Instance.UpdateWasSuccesfull = false;
        await UpdateHelper.DownloadFilesAsync(entry.ChangedFiles.Where(f => f.Ignore == false).ToList(), patchUrl, fullpath);
        DortaLorSettings.Instance.UpdateWasSuccesfull = true;
    }

    public async Task<List<MinionFile>> UpdateBotFilesAsync(MinionProduct product, bool doUpdate = true)
    {
        var updateFilesList = new List<MinionFile>();

        if (_fileTransferInProgress)
            return updateFilesList;

        MinionToolhelper toolHelper = null;
        try
        {
            _fileTransferInProgress = true;

            string localBotFolderPath = product.Settings.Path;

            // A new helper is created for each call, sized by the UpdateWorkers setting. Without a
            // valid patch URL, the method returns the empty list.
            toolHelper = await MinionToolhelper.CreateAsync(DortaLorSettings.Instance.UpdateWorkers);
            if (toolHelper?.HasValidUrl != true)
            {
                LogManager.GetLogger("Updater").Error($"Unable to connect to patch server files.");

                return updateFilesList;
            }

            toolHelper.SetBasePath(localBotFolderPath);
            // A transfer that never finished left this flag false. All stored hashes are dropped
            // so every file is compared again, and the flag is reset so this happens only once.
            if (!DortaLorSettings.Instance.UpdateWasSuccesfull)
            {
                //if update was not succesful, force update
                toolHelper.ClearAllHashes();
                DortaLorSettings.Instance.UpdateWasSuccesfull = true;
            }

            // download geo
            if (DortaLorSettings.Instance.DownloadNavGeo)
            {
                // With DownloadNavGeo set, every file is compared. Otherwise .geo files are
                // excluded from the comparison.
                var (allFiles, exitCode) = await toolHelper.GetAllUpdateFileList();
                updateFilesList = allFiles;
                // On a tool crash, the current folder's hash is cleared so the next check reads
                // that folder again. The list the tool returned is still used.
                if (exitCode == MinionToolhelper.MTErrorCodes.ToolCrashed)
                {
                    LogManager.GetLogger("Updater").Error($"minionmulitool.exe crashed. Unable to check folder {toolHelper.CurrentBaseFolder} for updates. Removing hash. Update check failed. Please retry.");
                    toolHelper.ClearCurrentFolderHash();
                }
            }
            else
            {
                var (allFiles, exitCode) = await toolHelper.GetAllUpdateFileList(new[] { ".geo" }); //remove geo files from unchangedlist and changedlist for faster checks on geo bots
                updateFilesList = allFiles;
                if (exitCode == MinionToolhelper.MTErrorCodes.ToolCrashed)
                {
                    LogManager.GetLogger("Updater").Error($"minionmulitool.exe crashed. Unable to check folder {toolHelper.CurrentBaseFolder} for updates. Removing hash. Update check failed. Please retry.");
                    toolHelper.ClearCurrentFolderHash();
                }
            }

            // The download is bracketed by false and then true, as in UpdateFilesAsync. The
            // finished event is wired to UpdateHelper before UpdateFiles runs.
            if (doUpdate)
            {
                DortaLorSettings.Instance.UpdateWasSuccesfull = false;
                toolHelper.FileDownloadFinished += UpdateHelper.MtHelper_FileDownloadFinished;
                await toolHelper.UpdateFiles(updateFilesList);
                DortaLorSettings.Instance.UpdateWasSuccesfull = true;
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Updater").Error($"Error during BOT file update: {ex}");
        }
        finally
        {
            // Released in finally, which also covers the early returns and errors inside the try.
            toolHelper?.Quit();
            _fileTransferInProgress = false;
        }
        // Returns whatever was found, even after a logged error, so the result may be empty.
        return updateFilesList;
    }

    public async Task<List<MinionFile>> UpdateDortaLorFilesAsync(bool doUpdate = true)
    {
        var updateFiles = new List<MinionFile>();

        if (_fileTransferInProgress)
            return updateFiles;

        MinionToolhelper toolHelper = null;
        try
        {
            _fileTransferInProgress = true;

            toolHelper = await MinionToolhelper.CreateAsync(DortaLorSettings.Instance.UpdateWorkers);
            if (toolHelper?.HasValidUrl != true)
            {
                LogManager.GetLogger("Updater").Error($"Unable to connect to patch server files.");
                return updateFiles;
            }


            toolHelper.SetBasePath(Constants.StartupPath);
            // Compares the files under the startup path. On a tool crash only the failed hashes
            // are cleared, while the product path clears the whole folder hash.
            var (changedFiles, exitCode) = await toolHelper.GetDortaLorFileList();
            updateFiles = changedFiles;
            if (exitCode == MinionToolhelper.MTErrorCodes.ToolCrashed)
            {
                LogManager.GetLogger("Updater").Error($"minionmulitool.exe crashed. Unable to check for DortaLor updates. Clearing failed hashes. Update check failed. Please retry.");
                toolHelper.ClearFailedHashes();
            }

            // The checking helper is closed before a second helper is created to do the download;
            // it is created with an extra false argument.
            toolHelper.Quit();

            if (doUpdate && updateFiles.Any())
            {
                MinionToolhelper toolHelperUpdateDortaLor = await MinionToolhelper.CreateAsync(DortaLorSettings.Instance.UpdateWorkers, false);
                if (toolHelperUpdateDortaLor?.HasValidUrl != true)
                {
                    LogManager.GetLogger("Updater").Error($"Unable to connect to patch server files.");
                    return updateFiles;
                }
                toolHelperUpdateDortaLor.SetBasePath(Constants.StartupPath);
                // UpdateDortaLorFiles is called without awaiting, and the method then returns the
                // changed list.
                toolHelperUpdateDortaLor.UpdateDortaLorFiles();
            }
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Updater").Error($"Update DORTALOR Error: {ex}");
        }
        finally
        {
            // The checking helper also ends when its check throws.
            toolHelper?.Quit();
            _fileTransferInProgress = false;
        }
        return updateFiles;
    }
    public void StopUpdateCheckTask()
    {
        _updateCheckCancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Installs a product from scratch in this order: create its default folder, record the path in
    /// the settings, download all its files, then install and update add-ons.
    /// </summary>
    public async Task InstallBot(MinionProduct product)
    {
        // Not during a check either: its comparison holds the file transfer, and the download below
        // would find nothing to do.
        if (UpdateInProgress || UpdateCheckRunning)
            return;

        try
        {
            UpdateInProgress = true;
            string botFolderPath = Path.Combine(Constants.StartupPath, Constants.DefaultBotFolders[product.Id]);
            if (!Directory.Exists(botFolderPath))
                Directory.CreateDirectory(botFolderPath);

            // The path is saved to the settings before any download starts.
            product.Settings.Path = botFolderPath;

            DortaLorSettings.Instance.ProductSettings = MinionAPI.MinionAddonManager.Instance.getSettings(_storeViewModel.MinionProducts);
            DortaLorSettings.Instance.SaveSettings();

            // doUpdate defaults to true, so files are both compared and downloaded.
            await UpdateBotFilesAsync(product);

            // Local add-ons are read after the download, so the Installed flags reflect the new
            // folder before the filters below run.
            product.PopulateLocalAddons();

            // Installs run before updates, and each set runs its tasks in parallel.
            await InstallMandatoryAddonsAsync(product);
            await UpdateMandatoryAddonsAsync(product);

            // The store and the account list are refreshed last, so they pick up the newly
            // installed product.
            _storeViewModel.UpdateAllCommand.Execute(null);

            _launcherViewModel.RefreshLauncherAccountList();
        }
        catch (Exception ex)
        {
            LogManager.GetLogger("Updater").Error($"Error installing bot: {ex}");
        }
        finally
        {
            UpdateInProgress = false;
        }
    }

    private async Task InstallMandatoryAddonsAsync(MinionProduct product)
    {
        // Uses the same filter as the missing-mandatory query in InstallAddonUpdatesAsync, but
        // without requiring a list entry. A failing install faults this await, and InstallBot
        // catches and logs the error.
        await Task.WhenAll(
            product.Addons.Where(a => a.Enabled == 1 && product.LocalPathOk &&
                                     a.Owned && !a.Installed && a.Mandatory == 1)
                          .Select(addon => MinionAPI.MinionAddonManager.Instance.InstallAddonAsync(addon, product.Settings.Path)));
    }

    private async Task UpdateMandatoryAddonsAsync(MinionProduct product)
    {
        // Updates every enabled, owned, installed and outdated add-on, whether it is mandatory or
        // not.
        await Task.WhenAll(
            product.Addons.Where(a => a.Enabled == 1 && product.LocalPathOk && a.Owned && a.Installed && a.NeedsUpdate)
                          .Select(addon => MinionAPI.MinionAddonManager.Instance.UpdateAddonAsync(addon)));
    }
    #endregion Methods
}
