/*
 * Reads the CEST table from TABELACEST.DBF through AcessoDbf, then checks ConexaoFirebird against
 * seeded Firebird rows. The DBF part checks the column order and some known values. The Firebird
 * part checks which products ObterListaRelacaoProdutoNcm lists, and that AtualizarCest writes a
 * CEST only for the products it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UtilitarioCestView;
using UtilitarioCestView.Dbf;
using UtilitarioCestView.Firebird;
using Xunit;

namespace UtilitarioZenrizo.Tests
{
    public class CestTests
    {
        [Fact]
        public void Confirmar_LeTabelaCestELista_EGravaOsCestDosProdutos()
        {
            // As the View does with the program's folder, where the build copies TABELACEST.DBF.
            AcessoDbf.ConexaoArquivoDbf(AppDomain.CurrentDomain.BaseDirectory, "TABELACEST");
            var tabelaCest = AcessoDbf.Tabela("TABELACEST");

            Assert.Equal(new[] { "CEST", "NCM" }, tabelaCest.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("100100", tabelaCest.Rows[0].ItemArray[0].ToString());
            Assert.Equal("38151210", tabelaCest.Rows[0].ItemArray[1].ToString());
            // One NCM can match several CEST codes; 22021000 has three rows in the table.
            Assert.Equal(3, tabelaCest.Select("NCM='22021000'").Length);

            // Product 3 has the same NCM as product 1 but also a SERVICOID, and the expected list
            // below leaves it out.
            Banco.Executar("delete from PRODUTOESERVICO", "delete from CODIGOFISCALTRIBUTARIO",
                "insert into CODIGOFISCALTRIBUTARIO (ID, NUMERO) values (1, '38151210')",
                "insert into CODIGOFISCALTRIBUTARIO (ID, NUMERO) values (2, '22021000')",
                "insert into PRODUTOESERVICO (ID, NCMID) values (1, 1)",
                "insert into PRODUTOESERVICO (ID, NCMID) values (2, 2)",
                "insert into PRODUTOESERVICO (ID, NCMID, SERVICOID) values (3, 1, 7)");
            var conexao = new ConexaoFirebird();
            conexao.ConexaoBancoDeDados(Banco.Servidor);

            var produtos = conexao.ObterListaRelacaoProdutoNcm().OrderBy(p => p.Id).ToList();

            // Each entry ends in a space because no CEST was seeded, so Cest is empty or null for
            // both products.
            Assert.Equal(new[] { "1 38151210 ", "2 22021000 " }, produtos.Select(p => p.Id + " " + p.Ncm + " " + p.Cest));

            conexao.AtualizarCest(new List<ResumoProduto> { new ResumoProduto { Id = 1, Ncm = "38151210", Cest = "0100100" } });

            // The value is written as given, seven digits with its leading zero.
            Assert.Equal("0100100", Banco.Valor("select CEST from PRODUTOESERVICO where ID = 1"));
            // Product 2 was not in the list, so its CEST stays null.
            Assert.Equal(DBNull.Value, Banco.Valor("select CEST from PRODUTOESERVICO where ID = 2"));
        }
    }
}
