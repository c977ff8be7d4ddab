using FirebirdSql.Data.FirebirdClient;

namespace UtilitarioGeneratorView.Firebird
{
    /// <summary>
    /// One shared instance for the whole process. StringConexao is the connection string used by
    /// every new connection.
    /// </summary>
    public class AcessoFirebird
    {
        //Variável estática que recebe a instância da classe;
        private static readonly AcessoFirebird InstanciaFirebird = new AcessoFirebird();

        public string StringConexao;
        
        /// <summary>
        /// Método que retornar a instancia da classe AcessoFirebird  
        /// </summary>
        public static AcessoFirebird GetInstancia()
        {
            return InstanciaFirebird;
        }

        #region Conexao Banco de Dados

        /// <summary>
        /// Returns a new, unopened connection on each call. The caller opens it and disposes of it.
        /// </summary>
        public FbConnection GetConexao()
        {
            return new FbConnection(StringConexao);
        }

        #endregion
    }
}
