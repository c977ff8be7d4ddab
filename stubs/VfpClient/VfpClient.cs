// Stand-in for VfpClient and the Visual FoxPro OLE DB provider behind it, which are not served
// here. It runs only "select * from <table>", reading <table>.DBF (a dBASE/FoxPro table) from the
// connection string's Data Source folder; no SQL engine is written.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VfpClient
{
    public class VfpConnection : IDisposable
    {
        private readonly string _connectionString;

        internal string Pasta { get; private set; }

        public VfpConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Finds the Data Source folder. The provider accepts it in any case, as Windows does, so
        /// folder and file names are matched without regard to case.
        /// </summary>
        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            Pasta = Localizar((string)builder["Data Source"]);
        }

        public void Close()
        {
            Pasta = null;
        }

        public void Dispose()
        {
            Close();
        }

        internal static string Localizar(string caminho)
        {
            var atual = Path.GetPathRoot(caminho);
            foreach (var nome in caminho.Substring(atual.Length).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                atual = Directory.EnumerateFileSystemEntries(atual)
                            .FirstOrDefault(e => string.Equals(Path.GetFileName(e), nome, StringComparison.OrdinalIgnoreCase))
                        ?? throw new FileNotFoundException("File or folder not found: " + caminho);
            }
            return atual;
        }
    }

    public class VfpCommand
    {
        internal readonly string Sql;
        internal readonly VfpConnection Conexao;

        public VfpCommand(string sql, VfpConnection conexao)
        {
            Sql = sql;
            Conexao = conexao;
        }

        public int ExecuteNonQuery()
        {
            throw SomenteSelect();
        }

        internal static NotSupportedException SomenteSelect()
        {
            return new NotSupportedException("This VfpClient stand-in runs only 'select * from <table>'.");
        }
    }

    public class VfpDataAdapter
    {
        private readonly VfpCommand _comando;

        public VfpDataAdapter(VfpCommand comando)
        {
            _comando = comando;
        }

        /// <summary>
        /// Reads the table's header, field descriptors and records: one column per field in file
        /// order, character fields as text without their padding, numeric fields as numbers, and
        /// deleted records left out.
        /// </summary>
        public int Fill(DataTable tabela)
        {
            var select = Regex.Match(_comando.Sql, @"^\s*select\s+\*\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!select.Success) throw VfpCommand.SomenteSelect();

            var dbf = File.ReadAllBytes(VfpConnection.Localizar(Path.Combine(_comando.Conexao.Pasta, select.Groups[1].Value + ".DBF")));
            int registros = BitConverter.ToInt32(dbf, 4);
            int cabecalho = BitConverter.ToUInt16(dbf, 8);
            int tamanhoRegistro = BitConverter.ToUInt16(dbf, 10);

            var tamanhos = new List<int>();
            for (int p = 32; dbf[p] != 0x0D; p += 32)
            {
                char tipo = (char)dbf[p + 11];
                tabela.Columns.Add(Encoding.ASCII.GetString(dbf, p, 11).Split('\0')[0],
                    tipo == 'N' || tipo == 'F' ? typeof(decimal) : typeof(string));
                tamanhos.Add(dbf[p + 16]);
            }

            int lidos = 0;
            for (int r = 0; r < registros; r++)
            {
                int p = cabecalho + r * tamanhoRegistro;
                if (dbf[p++] == '*') continue;

                var valores = new object[tamanhos.Count];
                for (int c = 0; c < tamanhos.Count; c++)
                {
                    var texto = Encoding.Latin1.GetString(dbf, p, tamanhos[c]).TrimEnd();
                    p += tamanhos[c];
                    if (tabela.Columns[c].DataType == typeof(string))
                        valores[c] = texto;
                    else if (texto.Trim().Length == 0)
                        valores[c] = DBNull.Value;
                    else
                        valores[c] = decimal.Parse(texto, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                tabela.Rows.Add(valores);
                lidos++;
            }
            return lidos;
        }
    }
}
