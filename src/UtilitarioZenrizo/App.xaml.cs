using System.Windows;

namespace UtilitarioZenrizo
{
    /// <summary>
    /// Interação lógica para App.xam
    /// </summary>
    public partial class App : Application
    {
    }
}
