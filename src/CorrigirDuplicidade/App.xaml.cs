using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using UtilitarioGeneratorView;

namespace CorrigirDuplicidade
{
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public class App : Application
    {

    }
}
