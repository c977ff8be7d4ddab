/*
 * Repairs a fiscal note's records in the Firebird database by looking the note up and then issuing
 * updates through ConexaoFirebird. ObterNfe picks the search column from the input's length, and
 * each public action reads only the first row of that lookup. Its columns are used by position: 0
 * is the movement id, 1 the number, 2 the fiscal document id and 3 the access key. The movement id
 * from column 0 also fetches the note's product rows, which the stock updates consume.
 */
using System;
using System.Data;
using UtilitarioNfeView.Firebird;

namespace UtilitarioNfeView.Metodos
{
    public class CorrigirNfe
    {
        public static void IniciarConexao(string ip)
        {
            ConexaoFirebird.ConexaoBancoDeDados(ip);
        }

        private static DataRow[] ObterNfe(string numeroChave, string tipoNotaDeSaida)
        {
            // Only exact length 44 counts as an access key: '1234' and a mistyped 43-character key
            // are both searched as Numero.
            return numeroChave.Length == 44 ? 
                ConexaoFirebird.SelecionarNotas(numeroChave, "ChaveDeAcesso", tipoNotaDeSaida) : 
                ConexaoFirebird.SelecionarNotas(numeroChave, "Numero", tipoNotaDeSaida);
        }

        private static DataRow[] ObterProdutoNfe(int movimentacaoId)
        {
            return ConexaoFirebird.SelecionarProdutosNotas(movimentacaoId);
        }

        public static void Corrigir(string numeroChave, DateTime dataHoraEfetivacao, string protocolo, string tipo, string tipoNotaDeSaida, bool baixarEstoque,
            bool gerarFinanceiro)
        {
            // Only nfe[0] is used, so when the lookup returns no rows the indexing throws before
            // any update runs. The int casts require those columns to come back as Int32 values.
            var nfe = ObterNfe(numeroChave, tipoNotaDeSaida);

            CorrigirNota((int)nfe[0].ItemArray[1], (int)nfe[0].ItemArray[0], (int)nfe[0].ItemArray[2], dataHoraEfetivacao,
                (string)nfe[0].ItemArray[3], protocolo);

            var produtos = ObterProdutoNfe((Int32) nfe[0].ItemArray[0]);

            // Stock and financial steps run after the note itself has been updated, each only when
            // its flag is true.
            if (baixarEstoque) CorrigirProdutosNota(produtos);

            if (gerarFinanceiro) CorrigirFinanceiroNota((int)nfe[0].ItemArray[0]);
        }

        public static string VerificarNumeroChave(string numeroChave, string tipoNotaDeSaida)
        {
            var nfe = ObterNfe(numeroChave, tipoNotaDeSaida);

            // Returns the identifier the user did not type: a 44-character key yields column 1,
            // the number, and a number yields column 3, the key.
            return numeroChave.Length == 44 ? Convert.ToString(nfe[0].ItemArray[1]) : Convert.ToString(nfe[0].ItemArray[3]);
        }

        private static void CorrigirNota(int numero, int movimentacaoId, int movimentacaoDocFiscalId, DateTime dataHoraEfetivacao,
            string chaveDeAcesso, string protocolo)
        {
            // The effective date is written by movement id, the protocol event by fiscal document
            // id, and the situation by key, number and movement id.
            ConexaoFirebird.AtualizarDataEfetivacao(movimentacaoId, dataHoraEfetivacao);
            ConexaoFirebird.MovimentacaoEventoNfe(protocolo, movimentacaoDocFiscalId);
            ConexaoFirebird.MovimentacaoSituacao(chaveDeAcesso, numero, movimentacaoId);
        }

        private static void CorrigirProdutosNota(DataRow[] produtos)
        {
            ConexaoFirebird.AtualizarQtdProduto(produtos);
        }

        private static void CorrigirFinanceiroNota(int movimentacaoId)
        {
            ConexaoFirebird.PagarReceber(movimentacaoId);
        }

        public static void AdicionarStatus(string numeroChave, string protocolo, string tipoNotaDeSaida, int posicao, bool aumentarEstoque)
        {
            var nfe = ObterNfe(numeroChave, tipoNotaDeSaida);
            var produto = ObterProdutoNfe((int)nfe[0].ItemArray[0]);

            // posicao goes to both the situation and the event insert, so both records are written
            // at the same position.
            ConexaoFirebird.MovimentacaoAdicionarSituacao((int)nfe[0].ItemArray[1], (int)nfe[0].ItemArray[0], posicao);
            ConexaoFirebird.MovimentacaoAdicionarEventoNfe(protocolo, (int)nfe[0].ItemArray[2], posicao);

            // The stock increase uses the product rows fetched before the status inserts.
            if (aumentarEstoque) ConexaoFirebird.AumentarQtdProduto(produto);
        }

        public static void Outros(string numeroChave, string tipoNotaDeSaida, string dataHoraEfetivacao,
            string protocolo, string atualizarNumeroChave)
        {
            var nfe = ObterNfe(numeroChave, tipoNotaDeSaida);
            // An empty string means leave unchanged. A non-empty date is parsed with
            // Convert.ToDateTime and throws FormatException if it is invalid, before any update
            // runs.
            if (dataHoraEfetivacao != "")
                ConexaoFirebird.AtualizarDataEfetivacao((int)nfe[0].ItemArray[0], Convert.ToDateTime(dataHoraEfetivacao));

            if (protocolo != "") ConexaoFirebird.AtualizarProtocolo((int)nfe[0].ItemArray[2], protocolo);

            // The replacement value picks its target by length: 44 characters replaces the key on
            // the fiscal document id, 1 to 43 replaces the number on the movement id, and over 44
            // changes nothing. For example, '1050' updates the number.
            if (atualizarNumeroChave.Length == 44) ConexaoFirebird.AtualizarChaveDeAcesso((int)nfe[0].ItemArray[2], atualizarNumeroChave);

            if (atualizarNumeroChave != "" && atualizarNumeroChave.Length < 44) ConexaoFirebird.AtualizarNumero((int)nfe[0].ItemArray[0], atualizarNumeroChave);
        }

        public static void CorrigirNotaCompra(string numeroNota)
        {
            // Purchase notes are looked up with the type 'Compra' and only have their product
            // quantities increased.
            var nfe = ObterNfe(numeroNota, "Compra");
            var produto = ObterProdutoNfe((int)nfe[0].ItemArray[0]);

            ConexaoFirebird.AumentarQtdProduto(produto);
        }
    }
}
