// Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): a button, styled as the standard one.
using System.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Controls;

public class ModernButton : Button
{
}
