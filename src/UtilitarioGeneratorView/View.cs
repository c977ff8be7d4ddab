/*
 * A child window that resets Firebird generators to the highest ID in their tables. On load it
 * shows the server address and stores it in the shared AcessoFirebird instance. The confirm button
 * starts a background task, which first reads that address back from the text box on the UI thread
 * and builds the full connection string. It then goes through each table and generator pair,
 * reading max(id) and setting the generator to that value while a counter updates. The first error
 * stops the loop and is shown in a message box.
 */
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using UtilitarioGeneratorView.Firebird;

namespace UtilitarioGeneratorView
{
    public partial class View : ChildWindow
    {
        #region Variaveis e Construtor
        private readonly string _ip;
        private readonly List<object> _generators = new List<object>();
        private readonly List<object> _tabelas = new List<object>();
        
        public View(string ip)
        {
            _ip = ip;
            InitializeComponent();
        }
        #endregion

        #region Métodos
        private void AtualizaGenerators()
        {
            // This flag is set only after the loop and the counter reset both finish, so the
            // success message never appears after an error.
            bool confirmacao = false;

            try
            {
                int contador = 0;
                var conexao = new ConexaoFirebird();
                // The method runs on a worker thread, so the text box is read through the
                // Dispatcher.
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(delegate
                    {
                        // The shown prefix "Local Banco de Dados: " has 22 characters, so
                        // Substring(22) returns the address as typed.
                        // This call replaces the StringConexao set in Loaded with a full
                        // connection string.
                        conexao.ConexaoBancoDeDados(TxtLocalBancoDeDados.Text.Substring(22));
                    }));

                TabelasGenerators tabelasGenerators = new TabelasGenerators();
              string[]tabelasGeneratorsVetor = tabelasGenerators.ListaTabelasGenerators();

                foreach (string tabelaGenerator in tabelasGeneratorsVetor)
                {
                    string[] tabelaGenVetor = tabelaGenerator.Split(',');

                    var tabela = tabelaGenVetor[0];
                    var generator = tabelaGenVetor[1];

                    contador++;

                    // Invoke waits for the UI thread, so the captured counter is shown before the
                    // next increment.
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(delegate { TxtContador.Text = Convert.ToString(contador); }));

                    // The CASE turns an empty table's NULL into 0. For example, an empty table
                    // gives SET GENERATOR g TO 0, and a table whose largest id is 57 gives SET
                    // GENERATOR g TO 57.
                    var maiorId =
                        ConexaoFirebird.SelecionarInformacoes("select case when max(tabela.id) is not null then max(tabela.id) else '0' end from " +
                                                              tabela + " tabela");

                    // Trim removes any padding from the value's text before it is appended to the
                    // statement.
                    conexao.AtualizarInformacoes("SET GENERATOR " + generator + " TO " +
                                                 maiorId.Rows[0].ItemArray[0].ToString().Trim());
                }
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(delegate { TxtContador.Text = ""; }));

                confirmacao = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (confirmacao)
                {
                    MessageBox.Show("Procedimento concluido com sucesso!");
                }
            }
        }
        #endregion

        #region Eventos
        private void BtnConfirma_Click(object sender, RoutedEventArgs e)
        {
            TxtStatus.Text = "Aguarde, atualizando generators!";

            // The work runs on a thread-pool task to keep the window responsive.
            // AtualizaGenerators catches its own errors, so the status text is reset after either
            // success or failure.
            Task.Factory.StartNew(() => {

                AtualizaGenerators();

                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(delegate { TxtStatus.Text = "Bem Vindo!"; }));

            });
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TxtLocalBancoDeDados.Text = "Local Banco de Dados: " + _ip;
            // The shared instance holds this address until ConexaoBancoDeDados overwrites it
            // with a full connection string.
            AcessoFirebird.GetInstancia().StringConexao = _ip;
        }
        #endregion
    }
}
