/*
 * Builds the Firebird connection string and runs this tool's product and CEST queries against it.
 * ConexaoBancoDeDados writes the string onto the shared AcessoFirebird instance, and every other
 * method takes a new connection from there, so it must run first. Each method opens its own
 * connection inside a using block and closes it afterwards. Failures are rethrown as a plain
 * Exception holding only the original message, except in ObterListaRelacaoProdutoNcm, which
 * rethrows the original.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;

namespace UtilitarioCestView.Firebird
{
    public class ConexaoFirebird
    {
        /// <summary>
        /// User and password come from the ISC_USER and ISC_PASSWORD environment variables, with
        /// built-in defaults when they are unset. The server is the given ip on port 3050, using
        /// SQL dialect 3 and character set NONE.
        /// </summary>
        public void ConexaoBancoDeDados(string ip)
        {
            AcessoFirebird.GetInstancia().StringConexao =
                "User=" + (Environment.GetEnvironmentVariable("ISC_USER") ?? "SYSDBA") + ";Password=" +
                (Environment.GetEnvironmentVariable("ISC_PASSWORD") ?? "masterkey") + ";Database=ZENRIZOG5;DataSource =" + ip +
                ";Port=3050;Dialect=3;Charset=NONE;";
        }

         /// <summary>
         /// Static, so callers need no instance; returns all rows of any select as a DataTable.
         /// </summary>
         public static DataTable SelecionarInformacoes(string sql)
        {
            using (var conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    var comando = new FbCommand(sql, conexao);
                    var dataAdapter = new FbDataAdapter(comando);
                    var dt = new DataTable();
                    dataAdapter.Fill(dt);
                    return dt;
                }
                catch (Exception exception)
                {
                    throw new Exception(exception.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        /// <summary>
        /// Runs one statement that returns no rows on its own connection.
        /// </summary>
        public void AtualizarInformacoes(string sentenca)
        {
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    var command = new FbCommand(sentenca, conexao);
                    command.ExecuteNonQuery();
                    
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
        /// Adds one row to MOVIMENTACAOSITUACAO with values passed as named parameters, so the text
        /// of situacao and observacao never becomes part of the SQL.
        /// </summary>
        public void InserirInformacoes(int id, string situacao, string observacao, DateTime datahora, int movimentacaoid)
        {
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    var command = new FbCommand("INSERT INTO MOVIMENTACAOSITUACAO (ID, SITUACAO, OBSERVACAO, DATAHORA, MOVIMENTACAOID) VALUES(@ID, @SITUACAO, @OBSERVACAO, @DATAHORA, @MOVIMENTACAOID)", conexao);
                    command.Parameters.AddWithValue("@ID", id);
                    command.Parameters.AddWithValue("@SITUACAO", situacao);
                    command.Parameters.AddWithValue("@OBSERVACAO", observacao);
                    command.Parameters.AddWithValue("@DATAHORA", datahora);
                    command.Parameters.AddWithValue("@MOVIMENTACAOID", movimentacaoid);
                    command.ExecuteNonQuery();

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

        public List<ResumoProduto> ObterListaRelacaoProdutoNcm()
        {
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    // The left join keeps products that have no NCM. Their numero column is DBNull
                    // and becomes empty text in Ncm, as does a null cest. Rows with a servicoid
                    // are services and are left out.
                    string sql =
                        "select ps.id, cf.numero, ps.cest from produtoeservico ps left join codigofiscaltributario cf on cf.id = ps.ncmid where ps.servicoid is null;";
                    var comando = new FbCommand(sql, conexao);
                    var dataAdapter = new FbDataAdapter(comando);
                    var dt = new DataTable();
                    dataAdapter.Fill(dt);

                    List<ResumoProduto> lista = new List<ResumoProduto>();
                    foreach (DataRow row in dt.Rows)
                    {
                        ResumoProduto itemResumo = new ResumoProduto();
                        // Columns are read by position, so the select must keep the order id,
                        // numero, cest.
                        itemResumo.Id = Convert.ToInt32(row.ItemArray[0]);
                        itemResumo.Ncm = row.ItemArray[1].ToString();
                        itemResumo.Cest = row.ItemArray[2].ToString();
                        lista.Add(itemResumo);
                    }
                    return lista;
                }
                catch (Exception)
                {
                    // Unlike the other methods, this rethrows the original exception with its type
                    // and stack trace.
                    throw;
                }
            }

        }
        public void AtualizarCest(List<ResumoProduto> lista)
        {
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                // Each product gets its own open, update and close on the same connection object.
                // No transaction spans the loop, so a failure stops the loop at that product and
                // this code does not undo the earlier updates.
                foreach (ResumoProduto item in lista)
                {
                    try
                    {
                        conexao.Open();
                        var sql = @"update produtoeservico ps 
                                 set ps.cest = @CEST " +
                                 "where ps.id = @ID";
                        var comando = new FbCommand(sql, conexao);
                        // The CEST is trimmed before saving, so " 0100100 " is stored as
                        // "0100100".
                        comando.Parameters.AddWithValue("@CEST", item.Cest.Trim());
                        comando.Parameters.AddWithValue("@ID", item.Id);
                        comando.ExecuteNonQuery();
                    }
                    catch (Exception exception)
                    {
                        throw new Exception(exception.Message);
                    }
                    finally
                    {
                        conexao.Close();
                    }
                }
            }
        }
    }
}
