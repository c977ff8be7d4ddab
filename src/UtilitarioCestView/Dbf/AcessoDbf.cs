/*
 * Runs SQL against Visual FoxPro DBF tables through the VFP OLE DB provider. ConexaoArquivoDbf
 * must run first, because it stores the connection string on the shared ConexaoDbf instance. Every
 * other method builds a fresh connection from that string, opens it, runs one statement and closes
 * it. Failures come back as a new Exception that keeps only the original message.
 */
using System;
using System.Data;
using System.Data.Common;
using VfpClient;

namespace UtilitarioCestView.Dbf
{
    public class AcessoDbf
    {
        public static void ConexaoArquivoDbf(string diretorio, string tabela)
        {
            // The directory and table name are upper-cased before going into the string, and the
            // result replaces any earlier string for every later caller.
            ConexaoDbf.GetInstancia().Conexao = "Provider=vfpoledb.1;Data Source=" + diretorio.ToUpper() + ";Data Base=" + tabela.ToUpper() + ";Collating Sequence = machine;";
        }

        /// <summary>
        /// Runs a statement that returns no rows, such as an insert or update.
        /// </summary>
        public void GerarAtualizarInformacoes(string sentenca)
        {
            using (VfpConnection conexao = ConexaoDbf.GetInstancia().GetConexaoDbf())
            {
                try
                {
                    conexao.Open();
                    var command = new VfpCommand(sentenca, conexao);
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
        /// Reads every row and column of the named table into a new DataTable; the name goes into
        /// the query exactly as given.
        /// </summary>
        public static DataTable Tabela(string tabela)
        {
            using (var conexao = ConexaoDbf.GetInstancia().GetConexaoDbf())
            {
                try
                {
                    conexao.Open();
                    string sql = "select * from " + tabela;
                    var comando = new VfpCommand(sql, conexao);
                    var dataAdapter = new VfpDataAdapter(comando);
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
        /// Fills a DataTable from any query text, unlike Tabela, which builds the select itself.
        /// </summary>
        public static DataTable Sentenca(string sentenca)
        {
            using (var conexao = ConexaoDbf.GetInstancia().GetConexaoDbf())
            {
                try
                {
                    DataTable dt = new DataTable();              
                    conexao.Open();
                    var comando = new VfpCommand(sentenca, conexao);
                    var dataAdapter = new VfpDataAdapter(comando);                   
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
    }
}
