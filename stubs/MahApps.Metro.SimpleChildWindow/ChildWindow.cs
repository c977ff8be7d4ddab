// Stand-in for MahApps.Metro.SimpleChildWindow, which is not served here: a ChildWindow with the
// Title and IsModal that the callers set, shown over its owner window by ShowChildWindowAsync.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public string Title { get; set; }

        public bool IsModal { get; set; }
    }

    public static class ChildWindowManager
    {
        /// <summary>
        /// Shows the child window's content in a window owned by the given one, titled with its
        /// Title, modal when IsModal is set; the task ends when that window closes.
        /// </summary>
        public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog)
        {
            var janela = new Window
            {
                Owner = window,
                Title = dialog.Title,
                Content = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var fechada = new TaskCompletionSource<bool>();
            janela.Closed += (sender, e) => fechada.SetResult(true);
            if (dialog.IsModal)
            {
                janela.ShowDialog();
            }
            else
            {
                janela.Show();
            }
            return fechada.Task;
        }
    }
}
