/*
 * Adds or deletes a multi-box profile by name. An empty name passed in means add mode. Any other
 * name means edit mode, where the name box is disabled, Save only closes the dialog and Delete
 * removes the profile.
 */
using DORTALOR.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DORTALOR;

public partial class MultiBoxProfileDialog : UserControl
{
    private string _profileName;

    private string _oldprofileName;

    public bool IsEditing { get; set; }

    public MultiBoxProfileDialog(string profilename)
    {
        InitializeComponent();
        base.DataContext = this;
        _profileName = profilename;
        _oldprofileName = profilename;

        if (profilename != "")
        {
            IsEditing = true;
            txbPName.IsEnabled = false;
        }
        else
        {
            IsEditing = false;
        }
    }

    public string ProfileName
    {
        get
        {
            return _profileName;
        }
        set
        {
            // Raises no change event; the name box writes into it as the user types.
            _profileName = value;
        }
    }

    private void btnMBDelete_Click(object sender, RoutedEventArgs e)
    {
        if (IsEditing)
        {
            MultiBoxViewModel.Instance.DeleteProfile(ProfileName);
        }

        CloseDialog();
    }

    private void btnMBSave_Click(object sender, RoutedEventArgs e)
    {
        // Only a new, non-empty name reaches AddProfile; every other case just closes the dialog.
        if (ProfileName == "" || ProfileName.Length <= 0 || IsEditing)
        {
            CloseDialog();
            return;
        }

        MultiBoxViewModel.Instance.AddProfile(ProfileName);
        CloseDialog();
    }

    private void btnMBCancel_Click(object sender, RoutedEventArgs e)
    {
        CloseDialog();
    }

    private void CloseDialog()
    {
        if (base.Parent is FirstFloor.ModernUI.Windows.Controls.ModernDialog)
        {
            ((FirstFloor.ModernUI.Windows.Controls.ModernDialog)base.Parent).Close();
        }
    }
}
