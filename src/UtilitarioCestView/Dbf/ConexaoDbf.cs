/*
 * Keeps one shared VFP connection string on a static instance; GetConexaoDbf builds a new,
 * unopened connection from it on each call.
 */
using System.Data.Common;
using VfpClient;

namespace UtilitarioCestView.Dbf
{
    public class ConexaoDbf
    {

        public static readonly ConexaoDbf InstanciaDbf = new ConexaoDbf();
        public string Conexao;

        public static ConexaoDbf GetInstancia()
        {
            return InstanciaDbf;
        }

        public VfpConnection GetConexaoDbf()
        {
            return new VfpConnection(Conexao);
        }
    }
}
