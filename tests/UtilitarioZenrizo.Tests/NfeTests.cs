/*
 * Drives CorrigirNfe's correction methods against Firebird and reads the results back with plain
 * queries. Lista joins a column's values into one ordered string, and Estoque reads one product's
 * stock, so each check is a simple comparison. The tests cover lookups by number and by key, the
 * full correction with stock and receivables, receivables alone, cancellation, direct edits of
 * date, protocol, key and number, purchase notes, and an unknown note number.
 */
using System;
using UtilitarioNfeView.Metodos;
using Xunit;

namespace UtilitarioZenrizo.Tests
{
    /// <summary>
    /// The NF-e panel's jobs through CorrigirNfe, as View.cs calls it. Each test starts from one
    /// sales note (123) with two products in stock, an old status, two old events and two receivables.
    /// </summary>
    public class NfeTests
    {
        /// <summary>
        /// This is stored as CHAVEACESSO of fiscal document 10, which MOVIMENTACAO 1 points to, so
        /// a lookup by this key reaches note 123.
        /// </summary>
        private const string Chave = "35260312345678000195550010000001231000001234";
        private const string NfeVenda = "NotaFiscalDeVenda";

        public NfeTests()
        {
            // The deletes run first so that rows left by an earlier test can't add to lists or
            // counts. Stock starts at 10 and 20 and the items take 2.5 and 3, so lowering stock
            // gives 7.5 and 17 and raising it gives 12.5 and 23. Receivable 1 falls due on its
            // inclusion day and receivable 2 a month later. Events 9001 and 9002 share one time,
            // so Lista orders them by ID.
            Banco.Executar(
                "delete from MOVIMENTACAO", "delete from MOVIMENTACAODOCUMENTOFISCAL", "delete from MOVIMENTACAOSITUACAO",
                "delete from MOVIMENTACAOEVENTONFE", "delete from MOVIMENTACAOITEM", "delete from PRODUTOESERVICO",
                "delete from PRODUTOESERVICOEMPRESA", "delete from PRODUTOEMPRESA", "delete from PAGARRECEBER",
                "delete from HISTORICOPAGARRECEBER",
                "insert into MOVIMENTACAODOCUMENTOFISCAL (ID, CHAVEACESSO) values (10, '" + Chave + "')",
                "insert into MOVIMENTACAO (ID, NUMERO, ORIGEM, MOVIMENTACAODOCFISCALID) values (1, 123, 'NotaFiscalDeVenda', 10)",
                "insert into PRODUTOESERVICO (ID) values (1)", "insert into PRODUTOESERVICO (ID) values (2)",
                "insert into PRODUTOEMPRESA (ID, QUANTIDADE) values (1, 10)", "insert into PRODUTOEMPRESA (ID, QUANTIDADE) values (2, 20)",
                "insert into PRODUTOESERVICOEMPRESA (ID, PRODUTOESERVICOID, PRODUTOEMPRESAID) values (1, 1, 1)",
                "insert into PRODUTOESERVICOEMPRESA (ID, PRODUTOESERVICOID, PRODUTOEMPRESAID) values (2, 2, 2)",
                "insert into MOVIMENTACAOITEM (ID, MOVIMENTACAOID, PRODUTOESERVICOID, QUANTIDADE) values (1, 1, 1, 2.5)",
                "insert into MOVIMENTACAOITEM (ID, MOVIMENTACAOID, PRODUTOESERVICOID, QUANTIDADE) values (2, 1, 2, 3)",
                "insert into MOVIMENTACAOSITUACAO (ID, SITUACAO, OBSERVACAO, DATAHORA, MOVIMENTACAOID) values (9001, 'Aguardando', 'Aguardando', '2026-03-05 09:00:00', 1)",
                "insert into MOVIMENTACAOEVENTONFE (ID, DATAHORA, NUMEROPROTOCOLO, CODIGOSITUACAO, DESCRICAOSITUACAO, TIPOEVENTONFE, MOVIMENTACAODOCUMENTOFISCALID) " +
                "values (9001, '2026-03-05 09:00:00', '1', '103', 'Lote recebido com sucesso', 'RetornoLoteNfe', 10)",
                "insert into MOVIMENTACAOEVENTONFE (ID, DATAHORA, NUMEROPROTOCOLO, CODIGOSITUACAO, DESCRICAOSITUACAO, TIPOEVENTONFE, MOVIMENTACAODOCUMENTOFISCALID) " +
                "values (9002, '2026-03-05 09:00:00', '1', '204', 'Rejeicao: Duplicidade de NF-e', 'RetornoLoteNfe', 10)",
                "insert into PAGARRECEBER (ID, DATAINCLUSAO, DOCUMENTO, PARCELA, DATAHORA, VALOR, DATAVENCIMENTO, MOVIMENTACAOID, SITUACAO, ESPECIEPAGAMENTOID, USUARIOID, CONTAID) " +
                "values (1, '2026-03-05', '123', '1/2', '2026-03-05 14:00:00', 100, '2026-03-05', 1, 'Aguardando', 3, 4, 5)",
                "insert into PAGARRECEBER (ID, DATAINCLUSAO, DOCUMENTO, PARCELA, DATAHORA, VALOR, DATAVENCIMENTO, MOVIMENTACAOID, SITUACAO, ESPECIEPAGAMENTOID, USUARIOID, CONTAID) " +
                "values (2, '2026-03-05', '123', '2/2', '2026-03-05 14:00:00', 50, '2026-04-05', 1, 'Aguardando', 3, 4, 5)");

            // The connection is opened after seeding. The password test reopens it with another
            // login.
            CorrigirNfe.IniciarConexao(Banco.Servidor);
        }

        private static string Lista(string coluna, string tabela, string filtro)
        {
            // LIST joins the values with '|' in DATAHORA-then-ID order, so each expected string
            // reads oldest first. Any table passed in must have both columns.
            return Convert.ToString(Banco.Valor("select list(v, '|') from (select " + coluna + " as v from " + tabela + " where " + filtro + " order by datahora, id)"));
        }

        private static decimal Estoque(int id)
        {
            // Stock is read from PRODUTOEMPRESA, which PRODUTOESERVICOEMPRESA links to the product
            // of the same ID.
            return Convert.ToDecimal(Banco.Valor("select QUANTIDADE from PRODUTOEMPRESA where ID = " + id));
        }

        [Fact]
        public void Verificar_NumeroDaAChaveEChaveDaONumero()
        {
            // The lookup goes both ways: a number gives its key, and a key gives its number.
            Assert.Equal(Chave, CorrigirNfe.VerificarNumeroChave("123", NfeVenda));
            Assert.Equal("123", CorrigirNfe.VerificarNumeroChave(Chave, NfeVenda));

            // The login is the one ISC_USER and ISC_PASSWORD set, not a fixed one.
            Environment.SetEnvironmentVariable("ISC_PASSWORD", "outrasenha");
            try
            {
                CorrigirNfe.IniciarConexao(Banco.Servidor);
                // Assert.Throws passes only for exactly System.Exception, not for a subclass.
                Assert.Contains("password", Assert.Throws<Exception>(() => CorrigirNfe.VerificarNumeroChave("123", NfeVenda)).Message);
            }
            finally
            {
                // This is cleared in finally so a failed assertion can't leave the wrong password
                // behind; the next test's constructor reopens the connection with the usual login.
                Environment.SetEnvironmentVariable("ISC_PASSWORD", null);
            }
        }

        [Fact]
        public void Corrigir_ComBaixarEstoqueEGerarFinanceiro()
        {
            // Both of the last two flags are true here. The receivables test passes false then
            // true and stock stays at 10, so the first flag controls lowering the stock.
            CorrigirNfe.Corrigir("123", new DateTime(2026, 3, 5, 14, 7, 9), "135260000000009", "Corrigir", NfeVenda, true, true);

            Assert.Equal(new DateTime(2026, 3, 5, 14, 7, 9), Banco.Valor("select DATAHORAEFETIVACAO from MOVIMENTACAO where ID = 1"));
            // No event is added: both existing events take the protocol, and the later one changes
            // from 204 to 100.
            Assert.Equal("135260000000009/103|135260000000009/100",
                Lista("NUMEROPROTOCOLO || '/' || CODIGOSITUACAO", "MOVIMENTACAOEVENTONFE", "MOVIMENTACAODOCUMENTOFISCALID = 10"));
            Assert.Equal("Aguardando|Transmitido|Autorizado|Concluido", Lista("SITUACAO", "MOVIMENTACAOSITUACAO", "MOVIMENTACAOID = 1"));
            Assert.Equal("Nota Fiscal 123 finalizada", Banco.Valor("select OBSERVACAO from MOVIMENTACAOSITUACAO where SITUACAO = 'Concluido'"));
            // Each item's quantity comes off its product's stock: 10 - 2.5 and 20 - 3.
            Assert.Equal(7.5m, Estoque(1));
            Assert.Equal(17m, Estoque(2));

            // Receivable 1, due on its inclusion day, is settled and receivable 2 becomes
            // Pendentes.
            Assert.Equal("Quitados|Pendentes", Lista("SITUACAO", "PAGARRECEBER", "MOVIMENTACAOID = 1"));
            // The note number is zero-padded to five digits and followed by the installment.
            Assert.Equal("Gerado pelo sistema - Faturamento número 00123 1/2", Banco.Valor("select HISTORICO from PAGARRECEBER where ID = 1"));
            // The history row carries the full 100, with the account, user and payment type copied
            // from the receivable.
            Assert.Equal(100m, Convert.ToDecimal(Banco.Valor(
                "select h.VALOR from HISTORICOPAGARRECEBER h join PAGARRECEBER p on p.HISTORICOPAGARRECEBERID = h.ID where p.ID = 1 and h.CONTAID = 5 and h.USUARIOID = 4 and h.ESPECIEPAGAMENTOID = 3")));
            Assert.Equal(1, Convert.ToInt32(Banco.Valor("select count(*) from HISTORICOPAGARRECEBER")));
        }

        [Fact]
        public void GerarFinanceiro_QuitaSoAguardandoComVencimentoNoDiaDaInclusao()
        {
            Banco.Executar(
                "insert into PAGARRECEBER (ID, DATAINCLUSAO, DOCUMENTO, PARCELA, DATAHORA, VALOR, DATAVENCIMENTO, MOVIMENTACAOID, SITUACAO, ESPECIEPAGAMENTOID, USUARIOID, CONTAID) " +
                "values (3, '2026-03-05', '123', '3/4', '2026-03-05 14:00:00', 25, '2026-03-20', 1, 'Aguardando', 3, 4, 5)",
                "insert into PAGARRECEBER (ID, DATAINCLUSAO, DOCUMENTO, PARCELA, DATAHORA, VALOR, DATAVENCIMENTO, MOVIMENTACAOID, SITUACAO, ESPECIEPAGAMENTOID, USUARIOID, CONTAID) " +
                "values (4, '2026-03-05', '123', '4/4', '2026-03-05 14:00:00', 25, '2026-03-05', 1, 'Cancelados', 3, 4, 5)");

            // The stock flag is false and the receivables flag is true.
            CorrigirNfe.Corrigir("123", new DateTime(2026, 3, 5, 14, 7, 9), "135260000000013", "Corrigir", NfeVenda, false, true);

            // Same month on another day stays Aguardando; only Aguardando rows are settled.
            Assert.Equal("Quitados|Pendentes|Aguardando|Cancelados", Lista("SITUACAO", "PAGARRECEBER", "MOVIMENTACAOID = 1"));
            // Only receivable 1 gets a history row; the Cancelados row due on the same day does
            // not.
            Assert.Equal(1, Convert.ToInt32(Banco.Valor("select count(*) from HISTORICOPAGARRECEBER")));
            // With the stock flag false, stock is left as seeded.
            Assert.Equal(10m, Estoque(1));
        }

        [Fact]
        public void AdicionarStatus_CanceladoComAumentarEstoque()
        {
            // With 1 as the fourth argument and the last flag true, this records Cancelado,
            // appends a cancellation event after the two old ones, and returns each item's
            // quantity to stock: 10 + 2.5 and 20 + 3.
            CorrigirNfe.AdicionarStatus("123", "135260000000010", NfeVenda, 1, true);

            Assert.Equal("Aguardando|Cancelado", Lista("SITUACAO", "MOVIMENTACAOSITUACAO", "MOVIMENTACAOID = 1"));
            Assert.Equal("RetornoLoteNfe|RetornoLoteNfe|EventoCancelamentoNfe", Lista("TIPOEVENTONFE", "MOVIMENTACAOEVENTONFE", "MOVIMENTACAODOCUMENTOFISCALID = 10"));
            Assert.Equal(12.5m, Estoque(1));
            Assert.Equal(23m, Estoque(2));
        }

        [Fact]
        public void Outros_GravaDataProtocoloChaveENumeroInformados()
        {
            const string novaChave = "35260312345678000195550010000004561000004567";

            // The second call finds the note by the key the first call wrote, so their order
            // matters. Its empty date and protocol leave the first call's values in place.
            CorrigirNfe.Outros("123", NfeVenda, "2026-03-06 08:30:00", "135260000000011", novaChave);
            CorrigirNfe.Outros(novaChave, NfeVenda, "", "", "456");

            Assert.Equal(new DateTime(2026, 3, 6, 8, 30, 0), Banco.Valor("select DATAHORAEFETIVACAO from MOVIMENTACAO where ID = 1"));
            // Only the newest event takes the protocol and becomes the authorization.
            Assert.Equal("1/103|135260000000011/100", Lista("NUMEROPROTOCOLO || '/' || CODIGOSITUACAO", "MOVIMENTACAOEVENTONFE", "MOVIMENTACAODOCUMENTOFISCALID = 10"));
            Assert.Equal(novaChave, Banco.Valor("select CHAVEACESSO from MOVIMENTACAODOCUMENTOFISCAL where ID = 10"));
            Assert.Equal(456, Banco.Valor("select NUMERO from MOVIMENTACAO where ID = 1"));
        }

        [Fact]
        public void NotaDeCompra_AumentaEstoquePelosItens()
        {
            // The note is seeded as a sale, so its origin is changed to Compra first.
            Banco.Executar("update MOVIMENTACAO set ORIGEM = 'Compra' where ID = 1");

            CorrigirNfe.CorrigirNotaCompra("123");

            // Each item's quantity is added back to stock: 10 + 2.5 and 20 + 3.
            Assert.Equal(12.5m, Estoque(1));
            Assert.Equal(23m, Estoque(2));
        }

        [Fact]
        public void NotaInexistente_FalhaSemAlterarNada()
        {
            // No MOVIMENTACAO has number 999.
            var erro = Assert.Throws<Exception>(() =>
                CorrigirNfe.Corrigir("999", new DateTime(2026, 3, 5), "135260000000012", "Corrigir", NfeVenda, true, true));

            Assert.Equal("Nota Fiscal não foi localizada.", erro.Message);
            // The lookup fails before any write, so statuses, stock and receivables all stay as
            // seeded.
            Assert.Equal("Aguardando", Lista("SITUACAO", "MOVIMENTACAOSITUACAO", "MOVIMENTACAOID = 1"));
            Assert.Equal(10m, Estoque(1));
            Assert.Equal("Aguardando|Aguardando", Lista("SITUACAO", "PAGARRECEBER", "MOVIMENTACAOID = 1"));
        }
    }
}
