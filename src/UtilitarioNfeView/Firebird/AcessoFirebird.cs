/*
 * Keeps one process-wide instance that holds a connection string and builds a new, unopened
 * FbConnection from it on every GetConexao call, so the string must be assigned before connections
 * are requested.
 */
using FirebirdSql.Data.FirebirdClient;

namespace UtilitarioNfeView.Firebird
{
    public class AcessoFirebird
    {
        private static readonly AcessoFirebird InstanciaFirebird = new AcessoFirebird();

        public string StringConexao;

        public static AcessoFirebird GetInstancia()
        {
            return InstanciaFirebird;
        }

        public FbConnection GetConexao()
        {
            return new FbConnection(StringConexao);
        }
    }
}
