using FirebirdSql.Data.FirebirdClient;
using Xunit;

// The panels' classes keep their connection strings in static instances, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtilitarioZenrizo.Tests
{
    /// <summary>
    /// The tests' own access to the stand-in database that stubs/firebird.sh creates on this machine.
    /// </summary>
    internal static class Banco
    {
        public const string Servidor = "127.0.0.1";

        private const string Conexao = "User=SYSDBA;Password=masterkey;Database=ZENRIZOG5;DataSource=" + Servidor + ";Port=3050;Dialect=3;Charset=NONE;";

        public static void Executar(params string[] sentencas)
        {
            using (var conexao = new FbConnection(Conexao))
            {
                conexao.Open();
                foreach (var sentenca in sentencas)
                {
                    new FbCommand(sentenca, conexao).ExecuteNonQuery();
                }
            }
        }

        public static object Valor(string sql)
        {
            using (var conexao = new FbConnection(Conexao))
            {
                conexao.Open();
                return new FbCommand(sql, conexao).ExecuteScalar();
            }
        }
    }
}
