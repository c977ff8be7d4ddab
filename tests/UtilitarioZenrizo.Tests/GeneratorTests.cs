/*
 * Seeds three tables and two generators so that the generators sit above or below their table's
 * highest ID. It then runs the panel's statements for every table/generator pair and checks each
 * generator's next value.
 */
using System;
using UtilitarioGeneratorView.Firebird;
using Xunit;

namespace UtilitarioZenrizo.Tests
{
    public class GeneratorTests
    {
        [Fact]
        public void Confirmar_RealinhaCadaGeneratorAoMaiorIdDaSuaTabela()
        {
            // BANCOGEN starts above its table's max of 150, and ABASTECIMENTOGEN starts above an
            // empty table, so generators must be able to move down as well as up.
            Banco.Executar("delete from BANCO", "delete from MOVIMENTACAOEXPORTACAO", "delete from ABASTECIMENTO",
                "insert into BANCO (ID) values (7)", "insert into BANCO (ID) values (150)",
                "insert into MOVIMENTACAOEXPORTACAO (ID) values (42)",
                "SET GENERATOR BANCOGEN TO 500", "SET GENERATOR ABASTECIMENTOGEN TO 99");

            // The statements of View.AtualizaGenerators, which is WPF and can't run here.
            var conexao = new ConexaoFirebird();
            // This connects before the loop, because the static SelecionarInformacoes is called
            // with no connection of its own.
            conexao.ConexaoBancoDeDados(Banco.Servidor);
            foreach (string tabeleGeneratorVetor in new TabelasGenerators().ListaTabelasGenerators())
            {
                // Each entry is "TABLE,GENERATOR".
                string[] tabelaGenVetor = tabeleGeneratorVetor.Split(',');
                // On an empty table this yields '0' instead of null.
                var performance = ConexaoFirebird.SelecionarInformacoes("select case when max(tabela.id) is not null then max(tabela.id) else '0' end from " +
                                                                        tabelaGenVetor[0] + " tabela");
                conexao.AtualizarInformacoes("SET GENERATOR " + tabelaGenVetor[1] + " TO " +
                                             performance.Rows[0].ItemArray[0].ToString().Trim());
            }

            // SET GENERATOR stores the current value, so the next value is the highest ID plus
            // one: 150 gives 151, 42 gives 43, and an empty table (0) gives 1.
            Assert.Equal(151, Convert.ToInt32(Banco.Valor("select next value for BANCOGEN from rdb$database")));
            Assert.Equal(43, Convert.ToInt32(Banco.Valor("select next value for MOVIMENTACAOEXPORTACAOID from rdb$database")));
            Assert.Equal(1, Convert.ToInt32(Banco.Valor("select next value for ABASTECIMENTOGEN from rdb$database")));
        }
    }
}
