/*
 * One handler stretches header content, the other toggles an addon's hidden state, mirrors it into
 * the settings' hidden-id list and asks the store screen to refilter.
 */
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Api.Model;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DORTALOR.Core.Resources;

/// <summary>
/// Interaction logic for MinionUI.xaml
/// </summary>
public partial class MinionUI
{
    /// <summary>
    /// Makes the ContentPresenter that hosts this Border stretch, so header content spans the full
    /// width.
    /// </summary>
    private void HeaderTemplateStretchHack(object sender, RoutedEventArgs e)
    {
        ((sender as Border).TemplatedParent as ContentPresenter).HorizontalAlignment = HorizontalAlignment.Stretch;
    }
    private void addonHideBtn_Click(object sender, RoutedEventArgs e)
    {
        MinionAddon addon = (sender as Button).DataContext as MinionAddon;
        addon.IsHidden = !addon.IsHidden;
        // Hiding adds the id only if it is absent; unhiding removes every copy. The list changes
        // in memory only until SaveSettings writes it.
        if (addon.IsHidden && !DortaLorSettings.Instance.HiddenAddons.Contains(addon.Id))
        {
            DortaLorSettings.Instance.HiddenAddons.Add(addon.Id);
        }
        else
        {
            DortaLorSettings.Instance.HiddenAddons.RemoveAll(p => p == addon.Id);
        }
        App.ServiceProvider.GetRequiredService<StoreViewModel>().UpdateFilter();
    }
}
