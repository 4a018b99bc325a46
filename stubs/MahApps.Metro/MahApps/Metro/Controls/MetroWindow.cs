// Stand-in for MahApps.Metro's MetroWindow (the package is not served here): a plain WPF
// Window, without the Metro chrome, so that MiniWindow and the windows built on it run.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
