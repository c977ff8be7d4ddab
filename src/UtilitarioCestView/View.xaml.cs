/*
 * Window logic that fills in missing CEST codes on Firebird products from a DBF reference table of
 * CEST and NCM pairs. On load it points both data sources at their locations. Each confirm reads
 * the reference table and all non-service products, then sorts every product with an empty CEST by
 * how many table rows share its NCM. Products with one match are saved at once, products with no
 * match have their NCM written to a text file, and products with several matches are shown so the
 * user can pick a code before a second confirm saves them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using UtilitarioCestView.Dbf;
using UtilitarioCestView.Properties;
using MahApps.Metro.SimpleChildWindow;
using UtilitarioCestView.Firebird;

namespace UtilitarioCestView
{
    public partial class View
    {
        /// <summary>
        /// Firebird server address that is passed to ConexaoBancoDeDados.
        /// </summary>
        private readonly string _ip;
        /// <summary>
        /// Name of the reference DBF table, which is read from the application's base directory.
        /// </summary>
        private readonly string _nomeArquivo = "TABELACEST";
        private string _nomeDiretorio = null;

        /// <summary>
        /// Products whose NCM has exactly one table row and can be saved directly.
        /// </summary>
        private readonly List<ResumoProduto> listaInserir = new List<ResumoProduto>();
        /// <summary>
        /// Products whose NCM is absent from the table; their NCMs go to CEST.txt.
        /// </summary>
        private readonly List<ResumoProduto> listaSemCest = new List<ResumoProduto>();
        /// <summary>
        /// Products whose NCM has several table rows and needs the user to choose a code.
        /// </summary>
        private readonly List<ResumoProduto> listaPedirCest = new List<ResumoProduto>();
        public View(string ip)
        {
            _ip = ip;
            InitializeComponent();
            _nomeDiretorio = AppDomain.CurrentDomain.BaseDirectory;
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The raw ip is stored here. ObterListaProdutosSemCest and ExecutaAtualizacaoCest
                // replace it with a full string through ConexaoBancoDeDados before any query runs.
                AcessoFirebird.GetInstancia().StringConexao = _ip;
                AcessoDbf.ConexaoArquivoDbf(_nomeDiretorio, _nomeArquivo);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Erro ao obter instância da fonte de dados.");
            }
            lstListaNcm.Visibility = Visibility.Hidden;
            lstListaNcm.Items.Clear();
        }

        /// <summary>
        /// Returns one entry per table row rather than one per NCM: an NCM on two rows gives two
        /// entries, each listing both CESTs. Column 0 is read as the CEST and column 1 as the NCM.
        /// On error it shows a message and returns null.
        /// </summary>
        public List<ResumoTabela> ObterListaDoArquivo()
        {
            List<ResumoTabela> listaResultado = new List<ResumoTabela>();
            List<Cest> listaCest = new List<Cest>();
            try
            {
                DataTable dtCest = AcessoDbf.Tabela(_nomeArquivo);
                foreach (DataRow row in dtCest.Rows)
                {
                    Cest itemResumo = new Cest();
                    itemResumo.nCest = row.ItemArray[0].ToString();
                    itemResumo.nNcm = row.ItemArray[1].ToString();
                    listaCest.Add(itemResumo);
                }
                foreach (var item in listaCest)
                {
                    ResumoTabela itemRetorno = new ResumoTabela();
                    // Single quotes in the NCM are doubled so the filter expression stays valid.
                    // The filter reads a column named NCM, so the table must have one.
                    DataRow[] rows = dtCest.Select("NCM='" + item.nNcm.Replace("'", "''") + "'");
                    List<string> listaCestDoNcm = new List<string>();
                    foreach (DataRow row in rows)
                    {
                        listaCestDoNcm.Add(row.ItemArray[0].ToString());
                    }
                    itemRetorno.Ncm = item.nNcm;
                    itemRetorno.listaCest = listaCestDoNcm;
                    listaResultado.Add(itemRetorno);
                }
                return listaResultado;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Erro no método ObterListaDoArquivoDbf");
                return null;
            }
        }
        /// <summary>
        /// Despite the name, all non-service products are returned, and BtnConfirma picks out those
        /// with an empty CEST. On error it shows a message and returns the empty list.
        /// </summary>
        public List<ResumoProduto> ObterListaProdutosSemCest()
        {
            List<ResumoProduto> lista = new List<ResumoProduto>();
            try
            {
                ConexaoFirebird connFirebird = new ConexaoFirebird();
                connFirebird.ConexaoBancoDeDados(_ip);
                lista = connFirebird.ObterListaRelacaoProdutoNcm();
                return lista;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Erro ao obter produtos sem cest do servidor.");
                return lista;
            }
        }

        /// <summary>
        /// Returns false after showing the error, so the caller can stop without clearing its
        /// lists.
        /// </summary>
        public bool ExecutaAtualizacaoCest(List<ResumoProduto> lista)
        {
            try
            {
                ConexaoFirebird connFirebird = new ConexaoFirebird();
                connFirebird.ConexaoBancoDeDados(_ip);
                connFirebird.AtualizarCest(lista);
                return true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Erro ao atualizar produtos.");
                return false;
            }
        }

        private void BtnConfirma_Click(object sender, RoutedEventArgs e)
        {
            // Each confirm rescans the products, so the lists start empty.
            listaInserir.Clear();
            listaSemCest.Clear();
            listaPedirCest.Clear();

            var lstCest = ObterListaDoArquivo();
            // Without the reference table no product can be matched.
            if (lstCest == null)
            {
                return;
            }
            var lstProdutos = ObterListaProdutosSemCest();
            foreach (ResumoProduto item in lstProdutos)
            {
                // A null CEST in the database also arrives here as empty text, so those products
                // are included.
                if (item.Cest == String.Empty)
                {
                    var result = lstCest.Where(i => item.Ncm == i.Ncm).ToList();
                    // More than one entry means the NCM is on several table rows, even if those
                    // rows carry the same CEST.
                    if (result.Count() > 1)
                    {
                        listaPedirCest.Add(item);
                    }
                    else if (result.Count() == 0)
                    {
                        listaSemCest.Add(item);
                    }
                    else
                    {
                        // With a single entry, its listaCest holds exactly one CEST, so both
                        // Single calls succeed.
                        IEnumerable<string> cestencontrado =
                            lstCest.Where(i => item.Ncm == i.Ncm).Select(i => i.listaCest.Single());
                        item.Cest = cestencontrado.Single();
                        // A CEST has 7 digits; one of segments 01 to 09 loses its leading zero
                        // as a number, so a 6-digit "100100" gets it back as "0100100".
                        if (item.Cest.Length < 7)
                        {
                            item.Cest = "0" + item.Cest;
                        }

                        listaInserir.Add(item);
                    }
                }
            }
            // An empty on-screen list means no choice is pending, so this is a first pass.
            // Otherwise the user's picks from the earlier pass are applied.
            if (lstListaNcm.Items.Count == 0)
            {
                // Nothing was saved, so the procedure stops here and a new confirm retries it.
                if (!ExecutaAtualizacaoCest(listaInserir))
                {
                    return;
                }
                listaInserir.Clear();
            }
            else
            {
                // These items are the ResumoTabela entries that an earlier pass assigned as
                // ItemsSource.
                List<ResumoTabela> listaComCest = lstListaNcm.Items.Cast<ResumoTabela>().ToList();
                foreach (ResumoProduto item in listaPedirCest)
                {
                    // If an NCM is listed more than once, the NovoCest of its last entry wins.
                    item.Cest = listaComCest.Where(i => i.Ncm == item.Ncm).Select(i => i.NovoCest).Last();
                    if (item.Cest == null)
                    {
                        item.Cest = DBNull.Value.ToString();
                    }
                    else if (item.Cest.Length < 7)
                    {
                        item.Cest = "0" + item.Cest;
                    }
                }

                if (!ExecutaAtualizacaoCest(listaPedirCest))
                {
                    return;
                }
                listaComCest.Clear();
                listaPedirCest.Clear();
                lstListaNcm.Visibility = Visibility.Hidden;
                BtnConfirma.Visibility = Visibility.Hidden;
                MessageBox.Show("Procedimento finalizado!");
            }

            // Only a first pass gets here with products still to ask about, because a successful
            // second pass clears listaPedirCest.
            if (listaPedirCest.Count > 0)
            {
                MessageBox.Show("Os cadastrs foram atualizados, porém foi encontrado mais que um código CEST para alguns produtos, indique o código CEST correto na relação que aparecerá em seguida e clique novamente em Confirmar.", "Procedimento concluído com Sucesso!");
                lstListaNcm.Visibility = Visibility.Visible;
                // One entry is shown per NCM, taken from its last matching table entry. NovoCest
                // is unset on these entries because ObterListaDoArquivo never fills it, and the
                // next pass reads the value back from them.
                var listaComCest = lstCest.Where(la => listaPedirCest.Select(l => l.Ncm).Contains(la.Ncm)).GroupBy(g => g.Ncm).Select(arg => new ResumoTabela() { listaCest = arg.Last().listaCest, Ncm = arg.Last().Ncm, NovoCest = arg.Last().NovoCest });
                lstListaNcm.ItemsSource = listaComCest;
            }

            if (listaSemCest.Count > 0)
            {
                try
                {
                    // The file is created in the current working directory and replaced on each
                    // run. It gets one line per product, so an NCM shared by several products
                    // repeats.
                    FileStream fs = File.Create("CEST.txt");
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        foreach (var pd in listaSemCest)
                        {
                            writer.WriteLine(pd.Ncm);
                        }
                        writer.Close();
                        fs.Close();
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);
                }
            }
            // A first pass clears listaInserir after saving, so listaInserir is non-empty here
            // only when a second pass found new single-match products.
            if(listaPedirCest.Count == 0 && listaInserir.Count == 0)
            {
                MessageBox.Show("Não há mais produtos com CEST para atualizar.");
            }
        }

    }
}
