/*
 * Loads the page's markup and records the newest instance in a static field.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.ViewModels;

namespace DORTALOR.Views;

public partial class KeycodeView : Page
{
    public static KeycodeView View;
    public KeycodeView()
    {
        InitializeComponent();
        View = this;
    }
}
