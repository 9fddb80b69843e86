/*
 * Holds the add-on filter choices a dialog edits and turns them into one LINQ expression over
 * MinionAddon. Every change to a filter property or to the tag collection sends this view model
 * through the default weak-reference messenger, so a recipient can call GetFilter and rebuild its
 * view. GetFilter starts from an always-true predicate and ANDs one clause for each active choice,
 * with the chosen tags ORed together into a single clause.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using MinionAPI;
using DORTALOR.Api.Model;
using DORTALOR.Core.Helper;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Settings;
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.Messaging;

namespace DORTALOR.ViewModels
{
    public partial class AddonFilterDialogViewModel : ObservableObject
    {
        private readonly ObservableCollection<string> tags;

        [ObservableProperty]
        private string selectedDeveloper;

        [ObservableProperty]
        private string selectedSort;

        [ObservableProperty]
        private string selectedShowAddon;

        [ObservableProperty]
        private string addonDescription;

        [ObservableProperty]
        private string addonName;

        [ObservableProperty]
        private AddonCategory selectedCategory;

        public ObservableCollection<string> Tags => tags;

        public AddonFilterDialogViewModel()
        {
            tags = new ObservableCollection<string>();
            // Adding or removing a tag raises no property change on its own, so this handler
            // raises one for Tags and sends the change message.
            tags.CollectionChanged += Tags_CollectionChanged;
        }

        private void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Tags));

            WeakReferenceMessenger.Default.Send(this);
        }

        partial void OnSelectedDeveloperChanged(string value)
        {
            WeakReferenceMessenger.Default.Send(this);
        }

        partial void OnSelectedSortChanged(string value)
        {
            WeakReferenceMessenger.Default.Send(this);
        }

        partial void OnSelectedShowAddonChanged(string value)
        {
            WeakReferenceMessenger.Default.Send(this);
        }

        partial void OnAddonDescriptionChanged(string value)
        {
            WeakReferenceMessenger.Default.Send(this);
        }

        partial void OnAddonNameChanged(string value)
        {
            WeakReferenceMessenger.Default.Send(this);
        }

        partial void OnSelectedCategoryChanged(AddonCategory value)
        {
            WeakReferenceMessenger.Default.Send(this);
        }

        /// <summary>
        /// The lambdas using AddonName, SelectedCategory and SelectedDeveloper read those
        /// properties through this when the filter is evaluated, while the set of clauses is fixed
        /// when it is built, so rebuild the filter after each change message instead of keeping an
        /// old one.
        /// </summary>
        public Expression<Func<MinionAddon, bool>> GetFilter()
        {
            var filter = PredicateBuilder.True<MinionAddon>();

            // Keeps purchasable add-ons, plus non-purchasable ones the user owns or still has
            // trial minutes on; a non-purchasable, unowned add-on with 0 trial minutes left is
            // dropped.
            filter = filter.And(p => p.Purchaseable || (!p.Purchaseable && (p.Owned || p.RemainingTrialTime.TotalMinutes > 0)));

            if (!DortaLorSettings.Instance.ShowMandatoryAddons)
            {
                filter = filter.And(p => p.Mandatory == 0);
            }

            if (!string.IsNullOrWhiteSpace(AddonName))
            {
                filter = filter.And(p => p.Name.Contains(AddonName, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(AddonDescription))
            {
                // Each word becomes its own AND clause, so every longer word must appear. Words of
                // three characters or fewer, and the empty pieces left by double spaces, are
                // skipped: "fast bot" filters on "fast" only.
                var keywords = AddonDescription.Split(' ');
                foreach (var keyword in keywords)
                {
                    if (keyword.Length > 3)
                    {
                        filter = filter.And(p =>
                            p.Description != null && p.Description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }

            // Category Id "1" keeps only add-ons with no category, Id "0" or no selection adds no
            // category clause, and any other Id must match exactly.
            if (SelectedCategory?.Id == "1")
            {
                filter = filter.And(p => p.Category == null);
            }
            else if (SelectedCategory != null && SelectedCategory.Id != "0")
            {
                filter = filter.And(p => p.Category != null && p.Category.Id == SelectedCategory.Id);
            }

            // Empty, whitespace or the localized "all" text means any developer.
            if (!string.IsNullOrWhiteSpace(SelectedDeveloper) && SelectedDeveloper != Resources.AllFilter)
            {
                filter = filter.And(p => p.Developer.Equals(SelectedDeveloper, StringComparison.OrdinalIgnoreCase));
            }

            // Cases compare against localized resource strings, so SelectedShowAddon must hold the
            // text from the same culture; null or any other value falls to the default, which
            // leaves out hidden add-ons.
            switch (SelectedShowAddon)
            {
                case var option when option == Resources.OwnedFilter:
                    filter = filter.And(p => (p.Owned && p.IsFree == 0) || (p.Price == 0 && p.Installed));
                    break;

                case var option when option == Resources.UnownedFilter:
                    filter = filter.And(p => !p.Owned);
                    break;

                case var option when option == Resources.InstalledFilter:
                    filter = filter.And(p => p.Installed);
                    break;

                case var option when option == Resources.UninstalledFilter:
                    filter = filter.And(p => !p.Installed && p.Owned && p.IsFree == 0);
                    break;

                case var option when option == Resources.TrailsFilter:
                    filter = filter.And(p => p.IsFreeTrialInstalled);
                    break;

                case var option when option == Resources.FreeFilter:
                    filter = filter.And(p => p.IsFree == 1);
                    break;

                case var option when option == Resources.HiddenFilter:
                    filter = filter.And(p => p.IsHidden);
                    break;

                default:
                    filter = filter.And(p => p.IsNotHidden);
                    break;
            }

            // Tags are ORed, so an add-on matches if it carries any chosen tag, compared
            // case-insensitively; "All" entries are ignored, and a collection holding only "All"
            // or nothing adds no tag clause.
            if (Tags.Any(tag => tag != "All"))
            {
                // Starts from false so the first Or yields just that tag's test.
                var combinedTagFilter = PredicateBuilder.False<MinionAddon>();
                foreach (var tag in Tags)
                {
                    if (tag == "All")
                        continue;

                    combinedTagFilter = combinedTagFilter.Or(p =>
                        p.Tags.Select(t => t.Tag.ToLowerInvariant()).Contains(tag.ToLowerInvariant()));
                }

                filter = filter.And(combinedTagFilter);
            }

            return filter;
        }
    }
}
