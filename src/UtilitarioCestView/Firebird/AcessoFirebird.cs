/*
 * Holds the Firebird connection string on one static instance, read through GetInstancia.
 * GetConexao returns a new, unopened FbConnection from it on each call, which the caller opens and
 * disposes.
 */
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

namespace UtilitarioCestView.Firebird
{
    public class AcessoFirebird
    {
        private static readonly AcessoFirebird InstanciaFirebird = new AcessoFirebird();
        /// <summary>
        /// The connection string that every connection built here reads.
        /// </summary>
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
