using System.Windows;

namespace UtilitarioZenrizo
{
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
