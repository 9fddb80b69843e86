/*
 * Drives the store screen. UpdateProductDataAsync and ReinstallAddons both lead into
 * UpdateDataTask, which fetches products and addons from the MinionAddonManager singleton, loads
 * their icons, attaches each product's addons and saved settings, and then picks a selected
 * product. Filtering combines the per-product AddonFilterDialogViewModel kept in _filters with the
 * category breadcrumb in NavigatedCategories and CurrentCategories. Views re-read FilteredAddons
 * when told through property-change notifications, because that list is computed on read and never
 * stored. Install, update, remove, trial and keycode commands all go through MinionAddonManager,
 * and the shopping-cart view model receives items only after AddToCartAsync has checked their
 * dependencies. Most members expect SelectedMinionProduct to be set and _filters to hold an entry
 * for its Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FirstFloor.ModernUI.Windows.Controls;
using HtmlAgilityPack;
using DORTALOR.Api;
using DORTALOR.Api.Model;
using DORTALOR.Controls;
using DORTALOR.Services;
using Microsoft.Extensions.DependencyInjection;
using MinionAPI;
using NLog;
using Newtonsoft.Json;
using System.IO;
using System.Linq.Expressions;
using DORTALOR.Core.Constants;
using DORTALOR.Helpers;
using DORTALOR.GUI.Helpers;
using CommunityToolkit.Mvvm.Messaging;
using DORTALOR.ViewModels;
using FirstFloor.ModernUI.Windows;
using DORTALOR.Core.Resources.Languages;

namespace DORTALOR.ViewModels
{
    public partial class StoreViewModel : ObservableRecipient
    {
        /// <summary>
        /// Breadcrumb of the categories the user has drilled into. After ResetCategories, index 0
        /// is the root entry it adds; SelectCategory appends to the end, and ItemClick cuts the
        /// list back to the clicked position.
        /// </summary>
        public ObservableCollection<AddonCategory> NavigatedCategories { get; private set; }
        /// <summary>
        /// Next-level categories offered for selection. It is emptied when a tagged leaf category
        /// is chosen, and ShowCategoriesList then hides the list.
        /// </summary>
        public ObservableCollection<AddonCategory> CurrentCategories { get; private set; }

        /// <summary>
        /// Guard read by UpdateProductDataAsync, so a refresh requested while another is running
        /// returns false instead of running twice. ReinstallAddons sets it without checking it
        /// first.
        /// </summary>
        private bool isRefreshing = false;
        /// <summary>
        /// Breadcrumb position of the last navigation. ItemClick ignores a click on this index, so
        /// choosing the current level again does nothing.
        /// </summary>
        private int lastNavedIndex = 0;

        private readonly INavigationService _navigationService;

        private bool installing = false;
        private bool removing = false;
        private bool updating = false;

        [ObservableProperty]
        private string? _messageToSend;
        private string _newKeyCode;

        /// <summary>
        /// Backing field for the generated UnactivatedKeyCodes property. Assigning a new
        /// collection, as UpdateKeycodesAsync does, also raises a change for
        /// FilteredUnactivatedKeyCodes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredUnactivatedKeyCodes))]
        private MTObservableCollection<UnactivatedMinionKey> unactivatedKeyCodes;
        /// <summary>
        /// Product whose addons, categories and filter are shown. A change also re-announces
        /// InstallBotInfo and ShowLists, which are derived from its name and local path.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(InstallBotInfo), nameof(ShowLists), nameof(FilterViewModel))]
        public MinionProduct selectedMinionProduct;
        /// <summary>
        /// While false, FilteredMinionKeyCodes leaves out every key whose isExpired flag is set.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredMinionKeyCodes))]
        private bool showExpiredKeyCodes = false;
        /// <summary>
        /// Prefix typed by the user. FilteredMinionKeyCodes keeps only the keycodes that start with
        /// it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredMinionKeyCodes))]
        private string searchKeyCodes;
        /// <summary>
        /// Prefix that FilteredUnactivatedKeyCodes matches against each unactivated key string.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredUnactivatedKeyCodes))]
        private string searchUnactivatedKeyCodes;

        /// <summary>
        /// Receives addons only after AddToCartAsync has finished its dependency check, or directly
        /// through AddToCartNoDependencyCheck.
        /// </summary>
        private readonly ShoppingCartStoreViewModel _shoppingCartStoreViewModel;

        /// <summary>
        /// Replaced with a new collection on every UpdateDataTask run rather than edited in place.
        /// </summary>
        public ObservableCollection<MinionProduct> MinionProducts { get; private set; }
        /// <summary>
        /// Rebuilt from the server list by UpdateKeycodesAsync. FilteredMinionKeyCodes is a query
        /// over this collection.
        /// </summary>
        public MTObservableCollection<MinionKey> MinionKeycodes { get; private set; }
        /// <summary>
        /// Constant false, so any view content bound to it stays hidden.
        /// </summary>
        public bool ShowDebug { get { return false; } }
        /// <summary>
        /// Dependencies of CurrentCartItem that the user neither owns nor has on trial. It is
        /// rebuilt on each AddToCartAsync call and reaches the DependencyWarning dialog, which gets
        /// this view model as its DataContext.
        /// </summary>
        public List<MinionAddon> DependencyList { get; private set; }
        /// <summary>
        /// Addon whose dependencies were examined most recently. Both AddToCartAsync and
        /// CheckAndInstallDependenciesAsync set it.
        /// </summary>
        public MinionAddon CurrentCartItem { get; private set; }

        public string NewKeyCode
        {
            get => _newKeyCode;
            set
            {
                // Raises a change only when the value actually differs, so setting the same
                // keycode again does not disturb bindings.
                if (_newKeyCode != value)
                {
                    _newKeyCode = value;
                    OnPropertyChanged(nameof(NewKeyCode));
                }
            }
        }

        /// <summary>
        /// Backs CanInstallBot. InstallBot and SetBotDirectory clear it while they run and set it
        /// back afterwards.
        /// </summary>
        private bool canInstallBot = true;
        private bool canSetBotDirectory = true;
        /// <summary>
        /// Backs CanUpdateAll. It is cleared during UpdateAllAsync, during UpdateAll, and while
        /// SetBotDirectory runs its update check after a folder change.
        /// </summary>
        private bool canUpdateAll = true;
        /// <summary>
        /// Plain public field, not a notifying property. ItemClick switches it off while it
        /// rebuilds the breadcrumb and back on when it is done.
        /// </summary>
        public bool AnimateNavCategories = false;
        private bool checkDependency;
        /// <summary>
        /// Holds one filter view model per product, keyed by product Id. FilterViewModel reads it
        /// with the indexer, so a selected product that has no entry throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, AddonFilterDialogViewModel> _filters;

        [ObservableProperty]
        private ObservableCollection<string> _messages;

        public StoreViewModel(INavigationService navigationService, ShoppingCartStoreViewModel shoppingCartStoreViewModel)
        {
            _navigationService = navigationService;
            _shoppingCartStoreViewModel = shoppingCartStoreViewModel;
            _filters = new Dictionary<int, AddonFilterDialogViewModel>();
            NavigatedCategories = new ObservableCollection<AddonCategory>();
            CurrentCategories = new ObservableCollection<AddonCategory>();
            MinionProducts = new ObservableCollection<MinionProduct>();
            MinionKeycodes = new MTObservableCollection<MinionKey>();
            UnactivatedKeyCodes = new MTObservableCollection<UnactivatedMinionKey>();
            DependencyList = new List<MinionAddon>();
            NavigatedCategories.CollectionChanged += NavigatedCategories_CollectionChanged;
            CurrentCategories.CollectionChanged += CurrentCategories_CollectionChanged;
            MinionKeycodes.CollectionChanged += MinionKeycodes_CollectionChanged;
            Messenger.Register<StoreViewModel, AddonFilterDialogViewModel>(this, (r, filter) => r.FilterViewModel_FilterChanged(r, filter));
        }

        #region Filter properties
        public AddonFilterDialogViewModel FilterViewModel
        {
            // Null when no product is selected. Otherwise it returns that product's own filter, so
            // sort, developer, show-mode and tag choices are kept separately for each product.
            get { return SelectedMinionProduct == null ? null : _filters[SelectedMinionProduct.Id]; }
        }
        public IEnumerable<MinionKey> FilteredMinionKeyCodes
        {
            get
            {
                // Expired keys are included only when ShowExpiredKeyCodes is on. The result is a
                // lazy query that runs again each time the view enumerates it.
                var filteredKeys = !ShowExpiredKeyCodes ? MinionKeycodes.Where(p => !p.isExpired) : MinionKeycodes;
                if (!string.IsNullOrEmpty(SearchKeyCodes))
                {
                    // Culture-aware, case-insensitive prefix match. Typing ab keeps ABC-123 but
                    // not XAB-1.
                    return filteredKeys.Where(p => p.keycode.StartsWith(SearchKeyCodes, StringComparison.CurrentCultureIgnoreCase));
                }
                return filteredKeys;
            }
        }
        public IEnumerable<UnactivatedMinionKey> FilteredUnactivatedKeyCodes
        {
            get
            {
                if (!string.IsNullOrEmpty(SearchUnactivatedKeyCodes))
                {
                    // With a search term, keys are ordered newest first by OrderDate and then
                    // filtered by prefix. Without one, the collection comes back in its stored
                    // order.
                    return UnactivatedKeyCodes.OrderByDescending(p => p.OrderDate).Where(p => p.Key.StartsWith(SearchUnactivatedKeyCodes, StringComparison.CurrentCultureIgnoreCase));
                }
                return UnactivatedKeyCodes;
            }
        }
        #endregion

        /// <summary>
        /// Filtered addons (used in Views to show addons based on severals filters)
        /// </summary>
        public IEnumerable<MinionAddon> FilteredAddons
        {
            get
            {
                // Expression describing the current filter settings. Each branch below compiles it
                // into a delegate at the point of use.
                var filter = FilterViewModel.GetFilter();
                //Filter out addons that are neither owned by the user nor on sale.
                var filteredAddons = SelectedMinionProduct?.Addons?.Where(p =>  p.Name != "HMax ACR Pack" && (p.Owned || p.OnSale == 1)).OrderByDescending(p => p.Id);
                //Filter out not owned upgrades without owned parent
                var listWithoutUnownedUpgrades = MinionAddonListHelper.AddonListWithoutUnownedParentUpgrades(filteredAddons);
                // The default view (newest sort, all developers, all show-modes, at the All
                // category) gets a curated list instead of a plain sort.
                // TakeTopUniqueWithRemaining receives the filtered addons, a count of 20,
                // Developer as the key and not-owned as the condition, and decides the ordering
                // itself.
                if (FilterViewModel.SelectedSort == Resources.Newest && FilterViewModel.SelectedDeveloper == Resources.All && FilterViewModel.SelectedShowAddon == Resources.All && NavigatedCategories?.LastOrDefault()?.Name == "All")
                {
                    return TakeRandomFromList<MinionAddon>.TakeTopUniqueWithRemaining(listWithoutUnownedUpgrades?.Where(filter.Compile()) ?? Enumerable.Empty<MinionAddon>(), 20, addon => addon.Developer, addon => !addon.Owned)
                        ?? Enumerable.Empty<MinionAddon>();
                }
                // Any other combination falls back to a plain sort. Newest means descending Id, so
                // addon 42 lists before addon 17.
                if (FilterViewModel.SelectedSort == Resources.Newest)
                {
                    return listWithoutUnownedUpgrades?.Where(filter.Compile()).OrderByDescending(p => p.Id) ?? Enumerable.Empty<MinionAddon>();
                }
                else if (FilterViewModel.SelectedSort == Resources.Name)
                {
                    return listWithoutUnownedUpgrades?.Where(filter.Compile()).OrderBy(p => p.Name) ?? Enumerable.Empty<MinionAddon>();
                }
                // A sort value other than Newest or Name yields an empty list, not an unsorted
                // one.
                return Enumerable.Empty<MinionAddon>();
            }
        }

        /// <summary>
        /// Applies the same filter expression as FilteredAddons, but skips the owned/on-sale
        /// pre-filter, the single addon excluded by name and the curated default view. Every sort
        /// other than Newest falls through to name order here.
        /// </summary>
        public IEnumerable<MinionAddon> GetFilteredAddons()
        {
            var filter = FilterViewModel.GetFilter();
            var addons = MinionAddonListHelper.AddonListWithoutUnownedParentUpgrades(SelectedMinionProduct?.Addons.OrderByDescending(a => a.Id));
            // A null list from the helper becomes an empty sequence.
            if (addons == null)
            {
                return Enumerable.Empty<MinionAddon>();
            }
            var matching = addons.Where(filter.Compile());
            return FilterViewModel.SelectedSort == Resources.Newest
                ? matching.OrderByDescending(p => p.Id)
                : matching.OrderBy(p => p.Name);
        }

        /// <summary>
        /// Returns the first match by UUID among the selected product's addons, or null. Both
        /// dependency walks skip nulls, so an unknown UUID is passed over without a message.
        /// </summary>
        public MinionAddon GetDependencyAddonByUUID(string addonuid)
        {
            return SelectedMinionProduct.Addons.FirstOrDefault(p => p.AddonUUid == addonuid);
        }

        [RelayCommand]
        public async Task UpdateAsync(MinionAddon addon)
        {
            updating = true;
            var logger = NLog.LogManager.GetLogger("Store");
            logger.Info("Updating Addon " + addon.Name);
            // The whole update of this single addon is done by the manager; this command only logs
            // the action and marks the span.
            await MinionAddonManager.Instance.UpdateAddonAsync(addon);
            updating = false;
        }

        [RelayCommand]
        public void Info(MinionAddon addon)
        {
            // Process open System browser
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = addon.WikiUrl2.ToString(),
                UseShellExecute = true,
            };
            // UseShellExecute hands the URL to the shell, so it opens in the user's default
            // browser instead of being started as an executable.
            Process.Start(psi);
        }

        [RelayCommand]
        public async Task StartTrial(MinionAddon addon)
        {
            // The trial is started with the manager first and its result is kept on the addon. The
            // install then goes through InstallAsync, which also installs owned dependencies.
            addon.TrialInfo = await MinionAddonManager.Instance.StartTrialAsync(addon);
            var logger = NLog.LogManager.GetLogger("Store");
            logger.Info("Starting Trial: " + addon.Name);
            await InstallAsync(addon);
        }

        /// <summary>
        /// With concurrent executions disallowed, the generated command reports itself not
        /// executable while an earlier call is still running, so double clicks cannot stack the
        /// dialogs.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        public async Task AddToCartAsync(MinionAddon addon)
        {
            var logger = LogManager.GetLogger("Store");
            logger.Info("Adding to cart: " + addon.Name);
            CurrentCartItem = addon;
            bool cancel = false;
            if (addon.Ordered)
            {
                // The addon is considered ordered if its "OnSale" value is set to 2, meaning the addon is unowned but previously ordered. 
                // If the user is sure about their decision, the addon can still be purchased (which would set the "OnSale" value to 0).
                MessageBoxResult result = await Application.Current.Dispatcher.InvokeAsync(() => ModernDialog.ShowMessage(Resources.Cart, "WARNING", MessageBoxButton.YesNo));
                // Answering No returns before any dependency work or change to the cart.
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            // GetDependencies yields dependency UUIDs, and each one is resolved against the
            // selected product's addons.
            var dependencyList = addon.GetDependencies();
            // Cleared on every call so the warning lists only this addon's missing dependencies.
            DependencyList.Clear();
            CurrentCartItem = addon;
            foreach (var dependency in dependencyList)
            {
                var foundDependencyAddon = GetDependencyAddonByUUID(dependency);
                if (foundDependencyAddon != null)
                {
                    // A dependency is satisfied if it is owned or on trial. Satisfied dependencies
                    // that are not installed are installed here one after another, before the cart
                    // is touched.
                    if (foundDependencyAddon.Owned || foundDependencyAddon.TrialStarted)
                    {
                        if (!foundDependencyAddon.Installed)
                        {
                            await MinionAddonManager.Instance.InstallAddonAsync(foundDependencyAddon, foundDependencyAddon.ParentProduct.Settings.Path);
                            logger.Info($"Installing \"{addon.Name}\" Dependency \"{foundDependencyAddon.Name}\"");
                        }
                    }
                    else
                    {
                        logger.Info($"\"{addon.Name}\" Dependency \"{foundDependencyAddon.Name}\" is not owned.");
                        // Unowned dependencies are only collected for the warning dialog; nothing
                        // is added to the cart for them.
                        DependencyList.Add(foundDependencyAddon);
                    }
                }
            }
            // The dialog appears only when something is missing. Otherwise cancel stays false and
            // the addon goes straight to the cart.
            if (DependencyList.Count > 0)
            {
                try
                {
                    // Display dependency warning
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            // The dialog is built inside the dispatcher call because WPF controls
                            // must be created and shown on the UI thread. ShowDialog blocks that
                            // call until the dialog closes, so cancel is already set when the
                            // outer await resumes.
                            var dependencyView = new DependencyWarning(this) { DataContext = this };
                            var modernDialog = new ModernDialog
                            {
                                Title = "Dependency Requirement",
                                Content = dependencyView,
                                ResizeMode = ResizeMode.CanResizeWithGrip,
                                Buttons = Array.Empty<Button>()
                            };
                            // The dialog has no standard buttons, so the cancel choice is read
                            // from DependencyWarning.IsCancelled after it closes.
                            modernDialog.ShowDialog();
                            cancel = dependencyView.IsCancelled;
                            if (dependencyView.IsCancelled)
                            {
                                logger.Info("User cancelled dependency warning.");
                            }
                        }
                        catch (Exception ex)
                        {
                            // If showing the dialog fails, the error is logged and cancel stays
                            // false, so the addon is still added to the cart.
                            logger.Error($"Error displaying dependency warning: {ex}");
                        }
                    });
                }
                catch (Exception e)
                {
                    logger.Error($"Error: {e}");
                }
            }
            if (!cancel)
            {
                _shoppingCartStoreViewModel.AddAddonToCart(addon);
            }
        }

        public void AddToCartNoDependencyCheck(MinionAddon addon)
        {
            // This method is part of the "Move to Cart" button at the shopping cart.
            // When moving an item from the cart to the store, the cart could use
            // the "AddToCartAsync" method to verify the dependencies again, but that.
            // would add the addon right back to the cart.
            _shoppingCartStoreViewModel.AddAddonToCart(addon);
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        public async Task InstallAsync(MinionAddon addon)
        {
            installing = true;
            var logger = NLog.LogManager.GetLogger("Store");
            logger.Info("Installing Addon " + addon.Name);
            // Installs into the parent product's Settings.Path, then starts any owned dependencies
            // that are missing, in parallel, through CheckAndInstallDependenciesAsync.
            await MinionAddonManager.Instance.InstallAddonAsync(addon, addon.ParentProduct.Settings.Path);
            await CheckAndInstallDependenciesAsync(addon);
            installing = false;
        }

        [RelayCommand]
        public async Task Remove(MinionAddon addon)
        {
            removing = true;
            var logger = NLog.LogManager.GetLogger("Store");
            logger.Info("Removing Addon " + addon.Name);
            // Uninstall runs on a thread-pool thread so the synchronous call does not block the UI
            // thread.
            await Task.Run(() => addon.Uninstall());
            removing = false;
        }

        /// <summary>
        /// Unlike AddToCartAsync, only Owned counts here, so a trial alone does not qualify.
        /// Missing installs are started together, and unowned dependencies are only logged as
        /// errors.
        /// </summary>
        private async Task CheckAndInstallDependenciesAsync(MinionAddon minionAddon)
        {
            var dependencyList = minionAddon.GetDependencies();
            CurrentCartItem = minionAddon;
            var list = new List<Task>();
            foreach (var dependency in dependencyList)
            {
                var foundDependencyAddon = GetDependencyAddonByUUID(dependency);
                if (foundDependencyAddon != null)
                {
                    if (foundDependencyAddon.Owned)
                    {
                        if (!foundDependencyAddon.Installed)
                        {
                            // The tasks are collected without being awaited, so several
                            // dependencies install at the same time.
                            list.Add(MinionAddonManager.Instance.InstallAddonAsync(foundDependencyAddon, foundDependencyAddon.ParentProduct.Settings.Path));
                            var logger = NLog.LogManager.GetLogger("Store");
                            logger.Info($"Installing \"{minionAddon.Name} dependency \"{foundDependencyAddon.Name}\"");
                        }
                    }
                    else
                    {
                        var logger = NLog.LogManager.GetLogger("Store");
                        logger.Error($"\"{minionAddon.Name}\" dependency \"{foundDependencyAddon.Name}\" is not owned.");
                    }
                }
            }
            // With no installs to run, the list is empty and WhenAll completes at once. If several
            // installs fail, the await rethrows the first exception.
            await Task.WhenAll(list);
        }

        /// <summary>
        /// Raises a change for SelectedMinionProduct without replacing it, so bindings on it read
        /// their values again.
        /// </summary>
        public void AddonDetailPropertyChanged()
        {
            OnPropertyChanged(nameof(SelectedMinionProduct));
        }

        [RelayCommand]
        public async Task ActivateKeycode(string keycode)
        {
            // Null or empty keycodes are ignored. The manager's ActivateKeycode call is not
            // awaited, and both key lists are then fetched again.
            if (!string.IsNullOrEmpty(keycode))
            {
                MinionAddonManager.Instance.ActivateKeycode(keycode);
                await UpdateKeycodesAsync();
            }
        }

        /// <summary>
        /// Same steps as ActivateKeycode, but async void, so callers start it and return without
        /// waiting for the key lists to refresh.
        /// </summary>
        public async void ActivateKeycodeCommandExecute(string keycode)
        {
            if (!string.IsNullOrEmpty(keycode))
            {
                MinionAddonManager.Instance.ActivateKeycode(keycode);
                await UpdateKeycodesAsync();
            }
        }

        [RelayCommand]
        private void ConfirmActivateKeycode(string keycode)
        {
            // Asks for confirmation first, and only a Yes answer activates the keycode.
            if (ModernDialog.ShowMessage(Resources.ConfirmKeycode, Resources.ActivateKeycode, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ActivateKeycodeCommandExecute(keycode);
            }
        }

        private void ConfirmActivateKeycodeCommandExecute(string keycode)
        {
            // Same confirmation as ConfirmActivateKeycode, but with a fixed English title instead
            // of the resource text.
            if (ModernDialog.ShowMessage(Resources.ConfirmKeycode, "Activate keycode", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ActivateKeycodeCommandExecute(keycode);
            }
        }

        [RelayCommand]
        public void CopyKeyCodeToClipboard(string keycode)
        {
            // Copies the keycode to the system clipboard. The WPF Clipboard needs an STA thread,
            // such as the UI thread that commands run on.
            Clipboard.SetDataObject(keycode);
        }

        [RelayCommand]
        public async Task UpdateKeycodesAsync()
        {
            // Fetches the activated list and then the unactivated list, and replaces each
            // collection with a new one instead of editing it.
            var keylist = await MinionAddonManager.Instance.RetrieveUserKeyList();
            MinionKeycodes = new MTObservableCollection<MinionKey>(keylist);
            MinionKeycodes.CollectionChanged += MinionKeycodes_CollectionChanged;
            OnPropertyChanged(nameof(MinionKeycodes));
            OnPropertyChanged(nameof(FilteredMinionKeyCodes));
            var unactivatedkeylist = await MinionAddonManager.Instance.RetrieveUserUnactivatedKeyList();
            UnactivatedKeyCodes = new MTObservableCollection<UnactivatedMinionKey>(unactivatedkeylist);
        }

        [RelayCommand]
        private async Task SetBotDirectory()
        {
            // These flags drop while the folder dialog and the follow-up checks run. The method
            // restores all three at the end, also after an exception has been caught and logged.
            canSetBotDirectory = false;
            canInstallBot = false; 
            try
            {
                string defaultBotFolder;
                Constants.DefaultBotFolders.TryGetValue(SelectedMinionProduct.Id, out defaultBotFolder);
                // The product's default bot folder is resolved against the process working
                // directory, so a relative entry like Bots under C:\App becomes C:\App\Bots.
                defaultBotFolder = Path.Combine(Directory.GetCurrentDirectory(), defaultBotFolder);
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDialog.Description = Resources.SelectMinionBotFolder + " " + SelectedMinionProduct.Name;
                folderBrowserDialog.ShowNewFolderButton = false;
                // Check if the default folder exists and set the initial directory
                if (Directory.Exists(defaultBotFolder))
                {
                    // Convert to full path if it's not already an absolute path
                    folderBrowserDialog.InitialDirectory = Path.GetFullPath(defaultBotFolder);
                }
                // else: Leave InitialDirectory unset - Windows will use its default location
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A folder counts as a bot folder only if it contains a LuaMods subfolder. Any
                    // other choice shows an error and keeps the old path.
                    if (Directory.Exists(Path.Combine(folderBrowserDialog.SelectedPath, "LuaMods")))
                    {
                        var folder = folderBrowserDialog.SelectedPath;
                        SelectedMinionProduct.Settings.Path = folder;
                        // All product paths are written back to app settings and saved before the
                        // update check, so the updater sees the new folder.
                        Settings.DortaLorSettings.Instance.ProductSettings = MinionAddonManager.Instance.getSettings(MinionProducts);
                        Settings.DortaLorSettings.Instance.SaveSettings();
                        canUpdateAll = false;
                        var updaterViewModel = App.ServiceProvider.GetRequiredService<UpdaterViewModel>();
                        // After saving, the updater checks again and the launcher refreshes its
                        // account list. The view moves to the updater page only when an update is
                        // available.
                        await updaterViewModel.CheckForUpdatesAsync(false);
                        var launcherViewModel = App.ServiceProvider.GetRequiredService<LauncherViewModel>();
                        launcherViewModel.RefreshLauncherAccountList();
                        if (updaterViewModel.IsUpdateAvailable)
                        {
                            // Navigate to th updates page
                            await _navigationService.NavigateAsync("/Views/UpdaterView.xaml", "ContentFrame");
                        }

                        // The product object itself is unchanged, so these notifications are what
                        // make the views re-read the path-dependent ShowLists and InstallBotInfo.
                        OnPropertyChanged(nameof(SelectedMinionProduct));
                        OnPropertyChanged(nameof(InstallBotInfo));
                        OnPropertyChanged(nameof(ShowLists));
                    }
                    else
                    {
                        ModernDialog.ShowMessage(folderBrowserDialog.SelectedPath + "\n " + Resources.NoValidMinionBotFolder, "Error", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                var logger = NLog.LogManager.GetLogger("Settings");
                // Any failure here, including one in the dialog or the update check, is logged as
                // fatal under the Settings logger and goes no further.
                logger.Fatal("Error: " + ex.ToString());
            }
            canSetBotDirectory = true;
            canInstallBot = true;
            canUpdateAll = true;
        }

        [RelayCommand(CanExecute = nameof(CanInstallBot))]
        private async Task InstallBot()
        {
            canInstallBot = false;
            // Goes ahead only when the product Id has both a default bot folder and a patcher URL.
            // Otherwise an error message names the product.
            if (Constants.DefaultBotFolders[SelectedMinionProduct.Id] != null && ConstantsPatcher.PatcherURLs[SelectedMinionProduct.Id] != null)
            {
                try
                {

                    var updaterViewModel = App.ServiceProvider.GetRequiredService<UpdaterViewModel>();
                    // Navigate to th updates page
                    await _navigationService.NavigateAsync("/Views/UpdaterView.xaml", "ContentFrame");
                    // The app navigates to the updater page before the install starts. Any
                    // exception from either step is shown to the user in full.
                    await updaterViewModel.InstallBot(SelectedMinionProduct);
                }
                catch (Exception e)
                {
                    ModernDialog.ShowMessage(e.ToString(), "Error", MessageBoxButton.OK);
                }


            }
            else
            {
                ModernDialog.ShowMessage(Resources.CoundNotFindProductSettings + " " + SelectedMinionProduct.Name, "Error", MessageBoxButton.OK);
            }
            canInstallBot = true;
        }

        /// <summary>
        /// Read by the generated InstallBotCommand to decide whether it can execute.
        /// </summary>
        private bool CanInstallBot => canInstallBot;

        [RelayCommand(CanExecute = nameof(CanUpdateAll))]
        private async Task UpdateAllAsync()
        {
            canUpdateAll = false;
            try
            {
                await UpdateProductDataAsync();
            }
            finally
            {
                // The finally block restores the flag even when the refresh throws.
                canUpdateAll = true;
            }
        }

        private bool CanUpdateAll => canUpdateAll;

        /// <summary>
        /// Runs the same refresh as UpdateAllAsync, but is not exposed as a command.
        /// </summary>
        private async Task UpdateAll()
        {
            canUpdateAll = false;
            await UpdateProductDataAsync();
            canUpdateAll = true;
        }

        /// <summary>
        /// Use this method to Update the store.
        /// This will not update any addons or the menu
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateProductDataAsync()
        {
            // Returns false without doing any work while a refresh is running. Otherwise the
            // product data and key lists load concurrently, and ShowPage is re-announced once both
            // are done.
            if (!isRefreshing)
            {
                isRefreshing = true;
                try
                {
                    await Task.WhenAll(
                        UpdateDataTask(false)
                        , UpdateKeycodesAsync()
                    );
                    OnPropertyChanged(nameof(ShowPage));
                }
                finally
                {
                    // Cleared on failure too, so a failed refresh does not block every later one.
                    isRefreshing = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Use this method to reinstall all addons
        /// this will update the Products, Addons, and Settings
        /// </summary>
        /// <returns></returns>
        public async Task ReinstallAddons()
        {
            // Setting isRefreshing makes any UpdateProductDataAsync call made in the meantime
            // return false.
            isRefreshing = true;
            try
            {
                await UpdateDataTask(true);
            }
            finally
            {
                isRefreshing = false;
            }
        }

        /// <summary>
        /// Gets called by the UpdateProductDataAsync() and ReinstallAddons()
        /// </summary>
        /// <param name="reinstall">Enable/Disable reinstall of all addons that are owned by the user</param>
        /// <returns></returns>
        public async Task<bool> UpdateDataTask(bool reinstall)
        {
            var logger = LogManager.GetLogger("Store");
            // A signed-out user gets false and nothing is fetched, so the existing lists stay as
            // they are.
            if (!MinionAddonManager.Instance.LoggedIn)
            { // Signed out
                return false;
            }

            // Both requests start before either is awaited, so products and addons download in
            // parallel.
            var productsTask = MinionAddonManager.Instance.RetrieveProductListAsync();
            var addonsTask = MinionAddonManager.Instance.RetrieveAddonListAsync();
            var tmpProducts = await productsTask;
            var tmpAddons = await addonsTask;
            // Checking if fetching the content was successfull
            if (tmpProducts == null || tmpAddons == null)
            {
                // A null from either request ends the refresh with false and keeps the previous
                // MinionProducts.
                return false;
            }

            // Icons for every product and addon load concurrently. Each failure is swallowed, so
            // one missing icon cannot stop the refresh.
            await Task.WhenAll(tmpProducts
                .Select(async p =>
                {
                    try
                    {
                        await MinionAddonManager.Instance.PopulateProductIconAsync(p);
                    }
                    catch (Exception) { }
                })
                .Concat(tmpAddons
                .Select(async m =>
                {
                    try
                    {
                        await MinionAddonManager.Instance.PopulateAddonIconAsync(m);
                    }
                    catch (Exception) { }
                }))
            );

            // The disabled-addon list is fetched once. Every product then deletes its PAF for each
            // disabled UUID.
            var disabledAddons = await MinionAddonManager.Instance.GetDisabledAddonListAsync();
            MinionProducts = new ObservableCollection<MinionProduct>(tmpProducts);
            OnPropertyChanged(nameof(MinionProducts));
            // Saved settings are applied to the new product objects before the addon loop, because
            // that loop reads each product's Settings.Path.
            MinionAddonManager.Instance.setSettings(MinionProducts, Settings.DortaLorSettings.Instance.ProductSettings);

            try
            {
                await Task.WhenAll(MinionProducts.Select(async product =>
                {
                    // Addons are cleared first so that a repeated refresh does not add them twice.
                    product.Addons.Clear();
                    // Filter addons belonging to this product (or "All" (0)).
                    var filteredAddons = tmpAddons.Where(a => a.Product == product.Id || a.Product == 0).ToList();
                    product.PopulateAddons(filteredAddons, Settings.DortaLorSettings.Instance.HiddenAddons);
                    // Parallel loop for disabled addons
                    await Task.WhenAll(disabledAddons.Select(disabledaddon => product.DeleteDisabledPafAsync(disabledaddon.addonuuid)));
                    // In reinstall mode every local PAF in the bot folder is deleted. Owned,
                    // installed, on-sale addons are then installed again one after another, and
                    // the local addon state is reloaded.
                    if (reinstall && !string.IsNullOrEmpty(product.Settings.Path))
                    {
                        foreach (var pafFile in UpdateHelper.GetLocalPAFs(product.Settings.Path))
                        {
                            pafFile.Delete();
                        }

                        List<MinionAddon> addonList = product.Addons
                            .Where(a => a.Owned && a.Installed && a.OnSale == 1)
                            .ToList();
                        foreach (var addon in addonList)
                        {
                            await MinionAddonManager.Instance.InstallAddonAsync(addon, addon.ParentProduct.Settings.Path);
                        }
                        product.PopulateLocalAddons();
                    }
                }));
            }
            catch (Exception e)
            {
                // A failure in any product is logged, and the refresh still goes on to the
                // exe-path check and the product selection.
                logger.Error($"Error updating product data: {e}");
            }
            await ValidateExePathsAsync();

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Runs on the UI thread because setting SelectedMinionProduct notifies bindings.
                // The selection moves to the new object of the same product; the first product is
                // chosen when none is selected or the selected one is gone.
                SelectedMinionProduct = MinionProducts.FirstOrDefault(p => p.Id == SelectedMinionProduct?.Id) ?? MinionProducts.FirstOrDefault();
            });

            return true;
        }

        /// <summary>
        /// For each product whose ExepathOk is false, tries the registry entries listed for its Id.
        /// Each entry is a key path whose last segment names the value, and the value becomes
        /// ExePath only if it points to an existing file.
        /// </summary>
        private async Task ValidateExePathsAsync()
        {
            var logger = NLog.LogManager.GetLogger("Settings");
            await Task.Run(() =>
            {
                foreach (var item in MinionProducts.Where(s => s.ExepathOk == false))
                {
                    logger.Warn(item.Name + " does not have a default game folder / executable set");
                    try
                    {
                        foreach (var path in Constants.DefaultGameRegistryLinks.Where(s => s.Key == item.Id))
                        {
                            // Get base folder to key value
                            // "Software\\Valve\\Steam" - "SourceModInstallPath"
                            string regkey = path.Value.Replace(Path.GetFileName(path.Value), string.Empty);
                            // GetFileName takes the text after the last backslash as the value
                            // name, and the Replace above removes that text to leave the key. A
                            // path ending in Steam\SourceModInstallPath therefore splits into the
                            // key ending Steam\ and the value SourceModInstallPath.
                            string regvalue = Path.GetFileName(path.Value);
                            // Registry.GetValue returns null when the key or the value is missing,
                            // and the entry is then skipped.
                            var regres = Microsoft.Win32.Registry.GetValue(regkey, regvalue, null);
                            if (regres != null && !string.IsNullOrWhiteSpace(regres.ToString()))
                            {
                                try
                                {
                                    if (File.Exists(regres.ToString()))
                                    {
                                        item.Settings.ExePath = regres.ToString();
                                        logger.Warn($"Setting default exe folder for {item.Name} to: {regres}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error("Failed to validate file path: " + ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An invalid registry root or access error ends that product's lookups and
                        // is logged. The other products are still checked.
                        logger.Fatal($"Registry lookup failed: {e}");
                    }
                }
            });
        }

        [RelayCommand]
        private async Task NavigateToDetail(MinionAddon addon)
        {
            // The detail view model gets its addon before navigation, so the page has it when it
            // loads.
            App.ServiceProvider.GetRequiredService<AddonDetailViewModel>().SelectedAddon = addon;
            await _navigationService.NavigateAsync("/Views/AddonDetail.xaml", "ContentFrame");
        }

        [RelayCommand]
        private void SelectCategory(AddonCategory category)
        {
            if (category != null)
            {
                // A category whose name matches the last breadcrumb entry is not added again, so
                // repeated clicks do not lengthen the trail.
                if (NavigatedCategories.Last()?.Name != category.Name)
                {
                    NavigatedCategories.Add(category);
                }
                lastNavedIndex = NavigatedCategories.Count - 1;
                CurrentCategories.Clear();
                // A category without tags is a branch, and its subcategories become the next
                // choices. A tagged category is a leaf: the choices stay empty and the addons are
                // filtered by its tags instead.
                if (category.TagsForCategory == null)
                {

                    foreach (var cat in category.SubCategories)
                    {
                        CurrentCategories.Add(cat);
                    }
                }
                else
                {
                    ApplyTagsFilter(category.TagsForCategory);
                }
                OnPropertyChanged(nameof(ShowCategoriesList));

            }
        }

        public void UpdateFilter()
        {
            // FilteredAddons is computed on read, so announcing it is enough to run the whole
            // filter again.
            OnPropertyChanged(nameof(FilteredAddons));
        }

        /// <summary>
        /// A product gets its own filter the first time it is selected, then starts from its root
        /// categories.
        /// </summary>
        partial void OnSelectedMinionProductChanged(MinionProduct value)
        {
            if (value == null) return;
            if (!_filters.ContainsKey(value.Id))
            {
                var filter = new AddonFilterDialogViewModel();
                _filters[value.Id] = filter;
                filter.SelectedSort = Resources.Newest;
                filter.SelectedDeveloper = Resources.All;
                filter.SelectedShowAddon = Resources.All;
            }
            SelectedMinionProductChangedCommand.Execute(null);
        }

        [RelayCommand]
        private void SelectedMinionProductChanged()
        {
            // Switching products starts again from the root categories of the newly selected
            // product.
            ResetCategories();
        }

        public void ResetCategories()
        {

            // Restores the root view: a breadcrumb holding only the main category with Index -1,
            // no tag filter, and the selected product's top-level categories.
            CurrentCategories.Clear();
            NavigatedCategories.Clear();
            FilterViewModel.Tags.Clear();
            NavigatedCategories.Add(new AddonCategory { Name = Resources.MainCategory, Index = -1, Description = Resources.MainCategoryDesc });

            if (SelectedMinionProduct != null)
            {
                foreach (var cat in SelectedMinionProduct.CategoryList)
                {
                    CurrentCategories.Add(cat);
                }
            }
            OnPropertyChanged(nameof(ShowCategoriesList));
        }

        /// <summary>
        /// True when at least one next-level category exists. It is also false when
        /// CurrentCategories is null.
        /// </summary>
        public bool ShowCategoriesList => CurrentCategories?.Any() ?? false;

        [RelayCommand]
        public void ItemClick(int categoryIndex)
        {
            // categoryIndex is the clicked breadcrumb position. For the trail Main > A > B,
            // clicking 1 keeps Main and A, then shows A's subcategories or applies A's tags.
            if (lastNavedIndex == categoryIndex)
            {
                return;

            }
            AnimateNavCategories = false;
            if (categoryIndex == 0)
            {
                ResetCategories();
                lastNavedIndex = 0;
                AnimateNavCategories = true;
                return;
            }


            // Take keeps entries 0 through categoryIndex. The collection is then cleared and
            // refilled, not trimmed.
            var cats = NavigatedCategories.Take(categoryIndex + 1).ToList();
            NavigatedCategories.Clear();
            foreach (var cat in cats)
            {
                NavigatedCategories.Add(cat);
            }
            //remove tags
            var lastCat = NavigatedCategories.LastOrDefault();
            if (lastCat != null)
            {
                // Here a category with no SubCategories is treated as a tag leaf, whereas
                // SelectCategory decides by TagsForCategory.
                if (lastCat.SubCategories == null)
                {
                    ApplyTagsFilter(lastCat.TagsForCategory);
                }
                else
                {
                    CurrentCategories.Clear();
                    FilterViewModel.Tags.Clear();
                    foreach (var cat in lastCat.SubCategories)
                    {
                        CurrentCategories.Add(cat);
                    }
                }
            }
            OnPropertyChanged(nameof(ShowCategoriesList));
            AnimateNavCategories = true;
        }

        private void ApplyTagsFilter(IEnumerable<string> tags)
        {
            // Null or empty tags clear the tag filter, so the addons show without tag limits
            // again. In both cases FilteredAddons is re-announced.
            if (tags is null || !tags.Any())
            {
                FilterViewModel.Tags.Clear();
                OnPropertyChanged(nameof(FilteredAddons));
                return;
            }

            FilterViewModel.Tags.Clear();
            foreach (var tag in tags)
            {
                FilterViewModel.Tags.Add(tag);
            }

            OnPropertyChanged(nameof(FilteredAddons));
        }

        private void NavigatedCategories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-raises a change to the collection as a property change, so bindings that read the
            // whole collection refresh.
            OnPropertyChanged(nameof(NavigatedCategories));
        }

        private void CurrentCategories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CurrentCategories));
        }

        private void MinionKeycodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adding or removing keys re-announces the filtered view, which is a lazy query over
            // MinionKeycodes.
            OnPropertyChanged(nameof(FilteredMinionKeyCodes));
        }

        private void FilterViewModel_FilterChanged(object sender, AddonFilterDialogViewModel filter)
        {
            // Any change reported by a product's filter dialog runs FilteredAddons again.
            UpdateFilter();
        }

        /// <summary>
        /// True once a refresh has produced at least one product. It is re-announced at the end of
        /// UpdateProductDataAsync.
        /// </summary>
        public bool ShowPage => MinionProducts.Any();
        //trigger property change on Selected Product
        public bool ShowLists => SelectedMinionProduct?.LocalPathOk ?? false;
        /// <summary>
        /// With no product selected, the text is the resource preceded by a space, because a null
        /// name concatenates as an empty string.
        /// </summary>
        public string InstallBotInfo => SelectedMinionProduct?.Name + " " + Resources.IsCurrentlyNotInstalled;
    }
}
