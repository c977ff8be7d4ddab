/*
 * Builds a Firebird connection string and runs SQL through it, with the string stored in the
 * shared AcessoFirebird instance. ConexaoBancoDeDados has to run before the data methods, since
 * they read that string. Each data method asks the shared instance for a new connection, opens it,
 * runs one command and closes it in finally, so no connection is kept between calls. Errors reach
 * callers as a plain Exception carrying only the original message.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Data;

namespace UtilitarioGeneratorView.Firebird
{
    public class ConexaoFirebird
    {
        #region Banco de Dados

        /// <summary>
        /// Metodo utilizado para conectar banco de dados;
        /// </summary>
        public void ConexaoBancoDeDados(string ip)
        {
            // User and password come from the ISC_USER and ISC_PASSWORD environment variables when
            // set, and otherwise from built-in defaults. The database name and port are fixed, and
            // only the server address comes from the caller. Because the result goes into the
            // shared instance, every later GetConexao call in the process uses it.
            AcessoFirebird.GetInstancia().StringConexao = "User=" + (Environment.GetEnvironmentVariable("ISC_USER") ?? "SYSDBA") + ";Password=" + (Environment.GetEnvironmentVariable("ISC_PASSWORD") ?? "masterkey") + ";Database=ZENRIZOG5;DataSource =" + ip + ";Port=3050;Dialect=3;Charset=NONE;";
        }

        #endregion Banco de Dados

        #region SELECT - INSERT - UPDATE - DELETE
        /// <summary>
        /// Metodo para executar SELECT SQL no Banco de Dados;
        /// </summary>
        public static DataTable SelecionarInformacoes(string sql)
        {
            // The using block disposes the connection even when the catch rethrows.
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    var comando = new FbCommand(sql, conexao);
                    FbDataAdapter adaptador = new FbDataAdapter(comando);
                    DataTable tabela = new DataTable();
                    // The table is filled completely before the connection closes, so the returned
                    // DataTable is still usable after finally runs.
                    adaptador.Fill(tabela);
                    return tabela;
                }
                catch (Exception ex)
                {
                    // The original exception type and stack trace are not kept, only its message
                    // text.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }
        /// <summary>
        /// Executar UPDATE e DELETE no Banco de Dados; 
        /// </summary>
        public void AtualizarInformacoes(string sentenca)
        {
            // The statement text runs exactly as given, with no parameters. View uses this method
            // to send SET GENERATOR statements.
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    FbCommand comando = new FbCommand(sentenca, conexao);
                    // The count of affected rows is discarded, so the caller cannot tell whether
                    // any row changed.
                    comando.ExecuteNonQuery();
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
        /// Executar INSERT no Banco de Dados;
        /// </summary>
        public void InserirInformacoes(int id,
                                       string situacao,
                                       string observacao,
                                       DateTime datahora,
                                       int movimentacaoid)
        {
            using (FbConnection conexao = AcessoFirebird.GetInstancia().GetConexao())
            {
                try
                {
                    conexao.Open();
                    // Values are bound as named parameters, so none of the five arguments is
                    // pasted into the SQL text.
                    var comando = new FbCommand("INSERT INTO MOVIMENTACAOSITUACAO (ID, SITUACAO, OBSERVACAO, DATAHORA, MOVIMENTACAOID) " +
                                                        "VALUES(@ID, @SITUACAO, @OBSERVACAO, @DATAHORA, @MOVIMENTACAOID)", conexao);
                    comando.Parameters.AddWithValue("@ID", id);
                    comando.Parameters.AddWithValue("@SITUACAO", situacao);
                    comando.Parameters.AddWithValue("@OBSERVACAO", observacao);
                    comando.Parameters.AddWithValue("@DATAHORA", datahora);
                    comando.Parameters.AddWithValue("@MOVIMENTACAOID", movimentacaoid);
                    comando.ExecuteNonQuery();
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
        #endregion
    }
}
