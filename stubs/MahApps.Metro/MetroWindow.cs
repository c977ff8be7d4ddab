// Stand-in for MahApps.Metro, which is not served here: only the MetroWindow that the main
// window derives from, as a plain WPF window under the library's XAML namespace.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
