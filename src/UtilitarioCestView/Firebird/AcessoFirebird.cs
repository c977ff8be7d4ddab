using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

namespace UtilitarioCestView.Firebird
{
    /// <summary>
    /// Process-wide holder of the current Firebird connection string.
    /// </summary>
    public class AcessoFirebird
    {
        private static readonly AcessoFirebird InstanciaFirebird = new AcessoFirebird();
        /// <summary>
        /// Holds a full connection string despite the name; every connection built here reads it.
        /// </summary>
        public string Diretorio;

        public static AcessoFirebird GetInstancia()
        {
            return InstanciaFirebird;
        }

        public FbConnection GetConexao()
        {
            string sqlBuilder = Diretorio;
            // Returns a new, unopened connection; the caller owns opening and disposing it.
            var conexao = new FbConnection(sqlBuilder);
            return conexao;
        }
    }
}
