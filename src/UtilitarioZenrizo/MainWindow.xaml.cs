/*
 * When the execute button is clicked, the window copies the data file into a timestamped file in a
 * Backup folder. It then opens one of three modal child views, chosen by the radio buttons, and
 * passes each view the path typed in TxtLocal. If the copy fails, the error message is shown and
 * the window closes without opening any view.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using UtilitarioCestView;
using UtilitarioGeneratorView;
using UtilitarioNfeView;

namespace UtilitarioZenrizo
{
    /// <summary>
    /// Interação lógica para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        public MainWindow()
        {
            InitializeComponent();
        }


        private void BtnExecutar_Click(object sender, RoutedEventArgs e)
        {
            // File.Copy needs the destination folder to exist, so the folder is created first.
            if (!Directory.Exists("C:\\Zenrizo\\SuiteG5\\Servidor\\Dados\\Backup"))
            {
                Directory.CreateDirectory("C:\\Zenrizo\\SuiteG5\\Servidor\\Dados\\Backup");
            }

            var caminhoOrigem = "C:\\Zenrizo\\SuiteG5\\Servidor\\Dados\\DADOS.FDB";
            // Only the month is zero-padded. For example, day 5 of month 3 at 9:07:03 gives
            // "5-03-<year> 9-7-3".
            string caminhoDestino = "C:\\Zenrizo\\SuiteG5\\Servidor\\Dados\\Backup\\DADOS - " + DateTime.Now.Day + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Year + " " +
                                    DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second + ".FDB";
            try
            {
                // File.Copy does not overwrite, so a second click within the same second throws
                // and lands in the catch.
                File.Copy(caminhoOrigem, caminhoDestino);
            }
            catch (Exception exception)
            {
                // Any copy failure ends here, before any child view is opened.
                MessageBox.Show(exception.Message);
                this.Close();
                return;
            }

            if (RbxNfe.IsChecked == true)
            {
                // The task only posts work back to the Dispatcher, so the child window is still
                // built and shown on the UI thread.
                Task.Factory.StartNew(() =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var childWindow = new UtilitarioNfeView.View(TxtLocal.Text);
                        childWindow.IsModal = true;

                        // The call is not awaited, so the handler returns while the child window
                        // is open.
                        this.ShowChildWindowAsync(childWindow);
                    }));

                });
            }
            else if (RbxCest.IsChecked == true)
            {
                Task.Factory.StartNew(() =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var childWindow = new UtilitarioCestView.View(TxtLocal.Text);
                        childWindow.IsModal = true;

                        this.ShowChildWindowAsync(childWindow);
                    }));

                });
            }
            else
            {
                // When neither NFe nor CEST is checked, the generator view is opened.
                Task.Factory.StartNew(() =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var childWindow = new UtilitarioGeneratorView.View(TxtLocal.Text);
                        childWindow.IsModal = true;

                        this.ShowChildWindowAsync(childWindow);
                    }));

                });
            }
        }
    }
}
