/*
 * Reads and rewrites invoice records in a Firebird database. It looks up invoices and their item
 * quantities, rewrites number, access key, effective date and protocol, and rebuilds or appends
 * status and NF-e event history rows. It also settles or defers receivable entries and moves
 * product stock up or down. Every query takes a fresh connection from the AcessoFirebird
 * singleton, so ConexaoBancoDeDados has to run before any other method. SelecionarProdutosNotas
 * yields rows that AtualizarQtdProduto and AumentarQtdProduto read back by position.
 */
using FirebirdSql.Data.FirebirdClient;
using System;

using System.Data;

namespace UtilitarioNfeView.Firebird
{
    /// <summary>
    /// All members are static and share no fields; each call opens and closes its own connection.
    /// Every method turns any failure into a plain Exception that carries only the original
    /// message, so callers cannot catch driver-specific exception types.
    /// </summary>
    public class ConexaoFirebird
    {
        /// <summary>
        /// Stores the connection string on the shared AcessoFirebird instance. Only the server
        /// address and the login (ISC_USER, ISC_PASSWORD; SYSDBA, masterkey when unset) vary;
        /// database, port, dialect and charset are fixed.
        /// </summary>
        public static void ConexaoBancoDeDados(string ip)
        {
            AcessoFirebird.GetInstancia().StringConexao = "User=" + (Environment.GetEnvironmentVariable("ISC_USER") ?? "SYSDBA") + ";Password=" + (Environment.GetEnvironmentVariable("ISC_PASSWORD") ?? "masterkey") + ";Database=ZENRIZOG5;DataSource =" + ip + ";Port=3050;Dialect=3;Charset=NONE;";
        }

        /// <summary>
        /// Runs one non-query statement on its own connection; the driver's affected-row count is
        /// discarded. Several public updates and PagarReceber build on it, each call committing
        /// separately, so a loop of calls is not atomic as a whole.
        /// </summary>
        private static void Atualizar(string sql, params FbParameter[] parametros)
        {
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    FbCommand comando = new FbCommand(sql,conexao);
                    // The params array is empty when the caller passes no parameters, which is how
                    // the fully concatenated statements run.
                    comando.Parameters.AddRange(parametros);
                    comando.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }

        }

        /// <summary>
        /// Finds the movement and fiscal-document rows for one invoice, newest movement id first.
        /// Any tipo other than "Numero" searches by access key instead of number. Both filters also
        /// require origem to equal tipoNotaDeSaida.
        /// </summary>
        public static DataRow[] SelecionarNotas(string numeroChave, string tipo, string tipoNotaDeSaida)
        {
                using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
                {
                    try
                    {
                            string sql = "select m.id, m.numero, mdoc.id, mdoc.chaveacesso from movimentacao m inner join movimentacaodocumentofiscal mdoc on(m.movimentacaodocfiscalid = mdoc.id) ";

                            // Both branches bind the same two parameters, so only the filtered
                            // column changes between them.
                            string where = tipo == "Numero" ? @"where m.numero = @numeroChave and m.origem = @origem order by m.id descending" : @"where mdoc.chaveacesso = @numeroChave and m.origem = @origem order by m.id descending";

                           FbDataAdapter dataAdapter = new FbDataAdapter(sql+where,conexao);
                           dataAdapter.SelectCommand.Parameters.AddWithValue("@numeroChave", numeroChave);
                           dataAdapter.SelectCommand.Parameters.AddWithValue("@origem", tipoNotaDeSaida);

                           DataSet data = new DataSet();

                           dataAdapter.Fill(data);

                           DataTable tabela = data.Tables[0];

                            // An empty result is turned into an error rather than an empty array,
                            // so callers can take the first row without checking the count.
                            if (tabela.Rows.Count == 0)
                            {
                                 throw new Exception("Nota Fiscal não foi localizada.");
                            }

                           return tabela.Select();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conexao.Close();
                    }
                }
        }

        /// <summary>
        /// Returns one row per item of the movement, with the company product id at position 0 and
        /// the quantity at position 1. That is the layout AtualizarQtdProduto and
        /// AumentarQtdProduto index into. An unknown movimentacaoId yields an empty array, not an
        /// error.
        /// </summary>
        public static DataRow[] SelecionarProdutosNotas(int movimentacaoId)
        {
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {

                    string sql = "select pe.id, mi.quantidade from movimentacaoitem mi";
                    string where = @" inner join produtoeservico ps on(ps.id = mi.produtoeservicoid) inner join produtoeservicoempresa pse on(pse.produtoeservicoid = ps.id) inner join produtoempresa pe on(pe.id = pse.produtoempresaid) where mi.movimentacaoid = " + movimentacaoId; 
                    FbDataAdapter dataAdapter = new FbDataAdapter(sql + where, conexao);

                    DataSet data = new DataSet();

                    dataAdapter.Fill(data);

                    DataTable tabela = data.Tables[0];

                    return tabela.Select();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        public static void AtualizarProtocolo(int movimentacaoDocumentoFiscalId, string protocolo)
        {

                // Marks the event as authorized by writing code '100', its description and the
                // AutorizacaoDeUsoNfe type along with the given protocol.
                string sql = @"update movimentacaoeventonfe mnfe set mnfe.numeroprotocolo = @protocolo,mnfe.codigosituacao = '100', mnfe.descricaosituacao = 'Autorizado o uso da NF-e',mnfe.tipoeventonfe = 'AutorizacaoDeUsoNfe'";

                // The correlated subquery limits the update to the event row with the highest id
                // for this fiscal document; older events keep their values.
                string where = @" where mnfe.id = (select max(mnf.id) from movimentacaoeventonfe mnf where mnf.movimentacaodocumentofiscalid = mnfe.movimentacaodocumentofiscalid and mnf.movimentacaodocumentofiscalid = '" + movimentacaoDocumentoFiscalId + "')";
                Atualizar(sql + where, new FbParameter("@protocolo", protocolo));
        }

        public static void AtualizarDataEfetivacao(int movimentacaoId, DateTime dataHora)
        {
                // The date is written month first with unpadded parts, so month 3, day 5, hour 14,
                // minute 7 and second 9 produce '3/5/<year> 14:7:9'.
                string sql = "update movimentacao set datahoraefetivacao = '" + dataHora.Month + "/"+ dataHora.Day + "/"+ dataHora.Year + " " + dataHora.Hour + ":" + dataHora.Minute + ":" + dataHora.Second + "'";

                string where = @" where id ='" + movimentacaoId + "'";

                Atualizar(sql + where);
        }
        public static void AtualizarNumero(int movimentacaoId, string numero)
        {
                string sql = "update movimentacao set numero = @numero";
                string where = @" where id ='" + movimentacaoId + "'";
                Atualizar(sql + where, new FbParameter("@numero", numero));
        }

        public static void AtualizarChaveDeAcesso(int movimentacaoDocumentoFiscalId, string chaveDeAcesso)
        {
                string sql = "update movimentacaodocumentofiscal set chaveacesso = @chaveDeAcesso";

                string where = @" where id ='" + movimentacaoDocumentoFiscalId + "'";
                Atualizar(sql + where, new FbParameter("@chaveDeAcesso", chaveDeAcesso));
        }

        /// <summary>
        /// Draws the next value from the named generator. RDB$DATABASE always has exactly one row,
        /// so the result is a single cell. Each call uses its own connection, apart from any
        /// connection the caller has open.
        /// </summary>
        private static int ValorGenerator(string generator)
        {
                using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
                {
                    try
                    {
                            string sql = "SELECT NEXT VALUE FOR " + generator + " FROM RDB$DATABASE";

                            FbDataAdapter dataAdapter = new FbDataAdapter(sql, conexao);

                            DataSet data = new DataSet();

                            dataAdapter.Fill(data);

                            DataTable tabela = data.Tables[0];

                            return Convert.ToInt32(tabela.Rows[0].ItemArray[0]);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conexao.Close();
                    }
                }
        }

        /// <summary>
        /// Replaces the whole status history of a movement with four fixed steps, written in a
        /// single adapter update.
        /// </summary>
        public static void MovimentacaoSituacao(string chaveDeAcesso, int numero, int movimentacaoId)
        {
           
                using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
                {
                    try
                    { 
                    conexao.Open();
                     
                     string sql = @"select * from movimentacaosituacao where movimentacaoid = '"+ movimentacaoId + "'";

                     FbDataAdapter dataAdapter = new FbDataAdapter(sql,conexao);

                     DataSet data = new DataSet();

                     dataAdapter.Fill(data);

                     DataTable tabela = data.Tables[0];

                     // Deleting only marks loaded rows; the DELETE statements run when Update is
                     // called, together with the inserts below.
                     foreach (DataRow row in tabela.Rows)
                     {
                          row.Delete();
                     }

                    string colunasSituacao = "Aguardando,Transmitido,Autorizado,Concluido";
                    // Split on commas, this gives four texts matched by index to the four
                    // situations in colunasSituacao. The access key and number are embedded in the
                    // third and fourth entries.
                    string dadosSituacao = @"Aguardando,103-Lote recebido com sucesso,100-Autorizado o uso da NF-eChave:" + chaveDeAcesso + ",Nota Fiscal " + numero + " finalizada";

                    var colunas = colunasSituacao.Split(',');

                    var dados = dadosSituacao.Split(',');

                    for (int i = 0; i < 4; i++)
                    {
                        DataRow linha = tabela.NewRow();
                        // Each new row gets its id from the generator before the insert, because
                        // the adapter's generated INSERT includes the ID column.
                        linha["ID"] = ValorGenerator("movimentacaosituacaogen");
                        linha["SITUACAO"] = colunas[i];
                        linha["OBSERVACAO"] = dados[i];
                        linha["DATAHORA"] = DateTime.Now;
                        linha["MOVIMENTACAOID"] = movimentacaoId;

                        tabela.Rows.Add(linha);

                    }

                    // Creating the builder attaches it to the adapter, and Update relies on it for
                    // the INSERT and DELETE commands it derives from the select. The variable
                    // itself is never read.
                    var cmdBuilder = new FbCommandBuilder(dataAdapter);

                    dataAdapter.Update(tabela);

                        

                }
             catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
             }

        }

        /// <summary>
        /// Appends one status row without touching existing ones. posicao 0 adds Concluido with
        /// "Nota Fiscal N finalizada" and 1 adds Cancelado with "Nota fiscal N cancelada". Any
        /// other value fails on the array index and surfaces as a plain Exception.
        /// </summary>
        public static void MovimentacaoAdicionarSituacao(int numero, int movimentacaoId, int posicao)
        {

            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();

                    string sql = @"select * from movimentacaosituacao where movimentacaoid = '" + movimentacaoId + "'";

                    FbDataAdapter dataAdapter = new FbDataAdapter(sql, conexao);

                    DataSet data = new DataSet();

                    dataAdapter.Fill(data);

                    DataTable tabela = data.Tables[0];

                    string colunasSituacao = "Concluido,Cancelado";
                    string dadosSituacao = @"Nota Fiscal " + numero + " finalizada,Nota fiscal " + numero + " cancelada";

                    var colunas = colunasSituacao.Split(',');

                    var dados = dadosSituacao.Split(',');

                        DataRow linha = tabela.NewRow();
                        linha["ID"] = ValorGenerator("movimentacaosituacaogen");
                        linha["SITUACAO"] = colunas[posicao];
                        linha["OBSERVACAO"] = dados[posicao];
                        linha["DATAHORA"] = DateTime.Now;
                        linha["MOVIMENTACAOID"] = movimentacaoId;

                    tabela.Rows.Add(linha);
                    var cmdBuilder = new FbCommandBuilder(dataAdapter);
                    dataAdapter.Update(tabela);


                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }

        }

        /// <summary>
        /// Replaces all NF-e events of a fiscal document with two rows carrying the same protocol.
        /// The rows are 103 / RetornoLoteNfe and 100 / AutorizacaoDeUsoNfe, inserted in that order.
        /// Deleted rows and new rows are sent by the one Update call.
        /// </summary>
        public static void MovimentacaoEventoNfe(string protocolo, int movimentacaoDocumentoFiscalId)
        {

            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();

                    string sql = @"select * from movimentacaoeventonfe where movimentacaodocumentofiscalid = '" + movimentacaoDocumentoFiscalId + "'";

                    FbDataAdapter dataAdapter = new FbDataAdapter(sql, conexao);

                    DataSet data = new DataSet();

                    dataAdapter.Fill(data);

                    DataTable tabela = data.Tables[0];

                    
                    foreach(DataRow row in tabela.Rows)
                    {
                        row.Delete();
                    }

                        string codigos = "103,100";
                    string dadosDescricao = @"Lote recebido com sucesso,Autorizado o uso da NF-e";
                    string eventos = "RetornoLoteNfe,AutorizacaoDeUsoNfe";

                    var codigo = codigos.Split(',');

                    var descricao = dadosDescricao.Split(',');

                    var evento = eventos.Split(',');

                    // Index i picks the matching entry from each of the three split lists, so the
                    // lists must keep equal length and order.
                    for (int i = 0; i < 2; i++)
                    {
                        DataRow linha = tabela.NewRow();
                        linha["ID"] = ValorGenerator("movimentacaoeventonfegen");
                        linha["DATAHORA"] = DateTime.Now;
                        linha["NUMEROPROTOCOLO"] = protocolo;
                        linha["CODIGOSITUACAO"] = codigo[i];
                        linha["DESCRICAOSITUACAO"] = descricao[i];
                        linha["TIPOEVENTONFE"] = evento[i];
                        linha["MOVIMENTACAODOCUMENTOFISCALID"] = movimentacaoDocumentoFiscalId;

                        tabela.Rows.Add(linha);

                    }

                   var cmdBuilder = new FbCommandBuilder(dataAdapter);

                    // Update(DataSet) writes the table the adapter filled, the same one as tabela.
                    dataAdapter.Update(data);


                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }

        }

        /// <summary>
        /// Appends one event row for the document. posicao 0 gives code 100 / AutorizacaoDeUsoNfe
        /// and 1 gives 135 / EventoCancelamentoNfe, both with the given protocol.
        /// </summary>
        public static void MovimentacaoAdicionarEventoNfe(string protocolo, int movimentacaoDocumentoFiscalId, int posicao)
        {

            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();

                    string sql = @"select * from movimentacaoeventonfe where movimentacaodocumentofiscalid = '" + movimentacaoDocumentoFiscalId + "'";

                    FbDataAdapter dataAdapter = new FbDataAdapter(sql, conexao);

                    DataSet data = new DataSet();

                    dataAdapter.Fill(data);

                    DataTable tabela = data.Tables[0];

                    string codigos = "100,135";
                    string dadosDescricao = @"Autorizado o uso da NF-e,Evento registrado e vinculado a NF-e";
                    string eventos = "AutorizacaoDeUsoNfe,EventoCancelamentoNfe";

                    var codigo = codigos.Split(',');

                    var descricao = dadosDescricao.Split(',');

                    var evento = eventos.Split(',');

                    DataRow linha = tabela.NewRow();
                        linha["ID"] = ValorGenerator("movimentacaoeventonfegen");
                        linha["DATAHORA"] = DateTime.Now;
                        linha["NUMEROPROTOCOLO"] = protocolo;
                        linha["CODIGOSITUACAO"] = codigo[posicao];
                        linha["DESCRICAOSITUACAO"] = descricao[posicao];
                        linha["TIPOEVENTONFE"] = evento[posicao];
                        linha["MOVIMENTACAODOCUMENTOFISCALID"] = movimentacaoDocumentoFiscalId;

                        tabela.Rows.Add(linha);

                    var cmdBuilder = new FbCommandBuilder(dataAdapter);

                    dataAdapter.Update(data);


                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }

        }

        /// <summary>
        /// Inserts one payment-history row and returns its generator id so PagarReceber can link
        /// the receivable to it. The select gives the adapter the columns the command builder needs
        /// for the INSERT. Adjustment fields are fixed at zero with reajuste type "Desconto".
        /// </summary>
        private static int HistoricoPagarReceber(DateTime dataInclusao, double valor, DateTime dataHora, int especiePagamentoId, int contaId, int usuarioId)
        {

            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();

                    string sql = @"select * from historicopagarreceber";

                    FbDataAdapter dataAdapter = new FbDataAdapter(sql, conexao);

                    DataSet data = new DataSet();

                    dataAdapter.Fill(data);

                    DataTable tabela = data.Tables[0];


                    DataRow linha = tabela.NewRow();
                    linha["ID"] =  ValorGenerator("historicopagarrecebergen");
                    linha["ATIVO"] = true;
                    linha["DATAINCLUSAO"] = dataInclusao;
                    linha["VALOR"] = valor;
                    linha["DATAHORA"] = dataHora;
                    linha["DESCONTOACRESCIMO"] = 0;
                    linha["JURO"] = 0;
                    linha["MULTA"] = 0;
                    linha["QUITADONOECF"] = 0;
                    linha["TIPOREAJUSTE"] = "Desconto";
                    linha["ESPECIEPAGAMENTOID"] = especiePagamentoId;
                    linha["CONTAID"] = contaId;
                    linha["USUARIOID"] = usuarioId;

                    tabela.Rows.Add(linha);

                    var cmdBuilder = new FbCommandBuilder(dataAdapter);

                    dataAdapter.Update(tabela);

                    // The id is read back from the row itself, since it was assigned from the
                    // generator before Update.
                    return Convert.ToInt32(linha["ID"]);

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }

        }

        /// <summary>
        /// Processes every receivable row of the movement, reading columns by position. Each row
        /// first gets a generated history text. Rows in "Aguardando" whose dates at positions 2 and
        /// 9 share day and month become 'Quitados' and receive a linked history entry.
        /// </summary>
        public static void PagarReceber(int movimentacaoId)
        {

            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();

                    string sql = @"select * from pagarreceber where movimentacaoid = "+ movimentacaoId;

                    FbDataAdapter dataAdapter = new FbDataAdapter(sql, conexao);

                    DataSet data = new DataSet();

                    dataAdapter.Fill(data);

                    DataTable tabela = data.Tables[0];

                    // The rows were fully loaded by Fill, so the per-row updates, each on its own
                    // connection, do not disturb this loop.
                    foreach(DataRow linha in tabela.Rows)
                    {
                        // The text joins positions 3 and 4 after "00"; values 123 and A give
                        // "Gerado pelo sistema - Faturamento número 00123 A".
                        Atualizar(@"update pagarreceber pr set pr.historico = @historico where id = " + linha.ItemArray[0], new FbParameter("@historico", "Gerado pelo sistema - Faturamento número 00" + linha.ItemArray[3].ToString().Trim() + " " + linha.ItemArray[4].ToString().Trim()));

                        // Only day and month are compared here, not the year. An "Aguardando" row
                        // with equal months but different days matches neither branch and keeps
                        // its situation.
                        if(linha.ItemArray[11].ToString().Trim() == "Aguardando" && Convert.ToDateTime(linha.ItemArray[2]).Day == Convert.ToDateTime(linha.ItemArray[9]).Day  && Convert.ToDateTime(linha.ItemArray[2]).Month == Convert.ToDateTime(linha.ItemArray[9]).Month   )
                        {
                            Atualizar(@"update pagarreceber pr set pr.situacao = 'Quitados' where id = " + linha.ItemArray[0]);
                            // Arguments are taken by position: 2 becomes the inclusion date, 8 the
                            // value, 7 the date-time, and 14, 17 and 16 the species, account and
                            // user ids.
                            int historicoId = HistoricoPagarReceber(Convert.ToDateTime(linha.ItemArray[2]), Convert.ToDouble(linha.ItemArray[8]), Convert.ToDateTime(linha.ItemArray[7]), Convert.ToInt32(linha.ItemArray[14]), Convert.ToInt32(linha.ItemArray[17]), Convert.ToInt32(linha.ItemArray[16]));
                            // Linking happens after the history insert because the history id only
                            // exists once HistoricoPagarReceber returns.
                            Atualizar(@"update pagarreceber pr set pr.historicopagarreceberid = " + historicoId +" where id = " + linha.ItemArray[0]);
                        }
                        else if (linha.ItemArray[11].ToString().Trim() == "Aguardando" && Convert.ToDateTime(linha.ItemArray[2]).Month != Convert.ToDateTime(linha.ItemArray[9]).Month)
                        {
                            Atualizar(@"update pagarreceber pr set pr.situacao = 'Pendentes' where id = " + linha.ItemArray[0]);
                        }
                    }

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        /// <summary>
        /// Subtracts each row's quantity from the stock of the product at position 0, one separate
        /// update per row. Rows come in the layout of SelecionarProdutosNotas.
        /// </summary>
        public static void AtualizarQtdProduto(DataRow[] produtos)
        {
            foreach(var linha in produtos)
            {
                // Replacing the comma lets a decimal quantity formatted with a comma, such as
                // "2,5", be written as the SQL literal 2.5.
                string sql = "update produtoempresa p set p.quantidade = p.quantidade - " + linha.ItemArray[1].ToString().Replace(',','.');

                string where =  @" where id = " + linha.ItemArray[0];

                Atualizar(sql + where);
            }

        }

        /// <summary>
        /// Mirror of AtualizarQtdProduto that adds the quantities back. It applies the same
        /// comma-to-dot change and uses one update per row.
        /// </summary>
        public static void AumentarQtdProduto(DataRow[] produtos)
        {
            foreach (var linha in produtos)
            {
                string sql = "update produtoempresa p set p.quantidade = p.quantidade + " + linha.ItemArray[1].ToString().Replace(',', '.');

                string where = @" where id = " + linha.ItemArray[0];

                Atualizar(sql + where);
            }

        }
    }
}
