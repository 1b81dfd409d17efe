/*
 * Checks how the plug-in turns the integrator's lot into the NFSE lot for the service. Each test
 * calls the plug-in's private conversion method on the enviar.xml example and asserts fields of
 * the notes it produces. Some tests first change a configurador.xml setting or the loaded request.
 * Because Ambiente gives each test a fresh working folder, those changes never reach other tests.
 */
using System.Globalization;
using System.Reflection;
using System.Threading;
using nfse_assessorpublico2;
using nfsetipos;
using Xunit;

namespace plugin_assessorpublico2.Tests
{
    /// <summary>
    /// Regras com que o plug-in converte o lote do integrador no lote NFSE que o servico recebe.
    /// </summary>
    public class ConversorTests : Ambiente
    {
        /// <summary>
        /// Finds the method by name among non-public instance members. It passes the inner
        /// EnviarLoteRpsEnvio plus the wrapper, which holds the complements. Exceptions raised
        /// inside the conversion arrive wrapped in TargetInvocationException.
        /// </summary>
        private static NFSE Converte(BeltaroEnviarLoteRpsEnvio envio)
        {
            MethodInfo converte = typeof(plugins.plugin_assessorpublico2).GetMethod("ConverteEnviarLoteRpsEnvio", BindingFlags.NonPublic | BindingFlags.Instance);
            return (NFSE)converte.Invoke(new plugins.plugin_assessorpublico2(), new object[] { envio.EnviarLoteRpsEnvio, envio });
        }

        private static NFSE ConverteExemplo()
        {
            return Converte(Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));
        }

        /// <summary>
        /// SITUACAO depends on OptanteSimplesNacional and SimplesNacionalSituacao2 together: 2 with
        /// sim gives 2, 2 with nao gives 1, and 1 with sim gives 5. Only the first RPS is edited,
        /// so only NOTAS[0] is checked.
        /// </summary>
        [Theory]
        [InlineData(2, "sim", "2")]
        [InlineData(2, "nao", "1")]
        [InlineData(1, "sim", "5")]
        public void SituacaoPeloSimplesNacional(sbyte optante, string situacao2, string esperada)
        {
            Configura("complementos", "SimplesNacionalSituacao2", situacao2);
            BeltaroEnviarLoteRpsEnvio envio = Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = optante;

            Assert.Equal(esperada, Converte(envio).NOTAS[0].SITUACAO);
        }

        /// <summary>
        /// The first note is inside the provider's municipality and has no outside city; the second
        /// carries city, UF and country.
        /// </summary>
        [Fact]
        public void LocalDentroOuForaDoMunicipioDoPrestador()
        {
            NFSE nfse = ConverteExemplo();

            Assert.Equal("D", nfse.NOTAS[0].LOCAL);
            Assert.Null(nfse.NOTAS[0].MUNICIPIOFORA);
            Assert.Equal("F", nfse.NOTAS[1].LOCAL);
            Assert.Equal("3304557", nfse.NOTAS[1].MUNICIPIOFORA);
            Assert.Equal("RJ", nfse.NOTAS[1].UFFORA);
            Assert.Equal("Brasil", nfse.NOTAS[1].PAISFORA);
        }

        /// <summary>
        /// Without complements the conversion still works and the country still comes out, but
        /// RGIE, which the complement supplies, becomes null.
        /// </summary>
        [Fact]
        public void LoteSemComplementoDosRps()
        {
            BeltaroEnviarLoteRpsEnvio envio = Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            envio.ComplementoRps = null;
            envio.ComplementoServicos = null;
            NFSE nfse = Converte(envio);

            Assert.Equal("Brasil", nfse.NOTAS[1].PAISFORA);
            Assert.Null(nfse.NOTAS[0].RGIE);
        }

        [Fact]
        public void IssRetidoERetencoes()
        {
            NFSE nfse = ConverteExemplo();

            Assert.Equal(new[] { "N", "0.00" }, new[] { nfse.NOTAS[0].RETIDO, nfse.NOTAS[0].RETENCAO });
            Assert.Equal(new[] { "S", "12.50" }, new[] { nfse.NOTAS[1].RETIDO, nfse.NOTAS[1].RETENCAO });
            Assert.Equal(new[] { "S", "S", "N", "S", "S" }, new[] { nfse.NOTAS[0].RETPIS, nfse.NOTAS[0].RETCOFINS,
                nfse.NOTAS[0].RETINSS, nfse.NOTAS[0].RETIR, nfse.NOTAS[0].RETCSLL });
        }

        [Fact]
        public void ValoresComPontoEmQualquerCultura()
        {
            // pt-BR uses a decimal comma, so this proves values are written with a dot whatever
            // the culture. The finally block restores the culture for later tests on this thread.
            CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                NFSE nfse = ConverteExemplo();

                Assert.Equal(new[] { "5.00", "50.00", "6.50", "30.00" }, new[] { nfse.NOTAS[0].ALIQUOTAAPLICADA,
                    nfse.NOTAS[0].IMPOSTO, nfse.NOTAS[0].PIS, nfse.NOTAS[0].COFINS });
                Assert.Equal("150.00", nfse.NOTAS[0].SERVICOS[0].VALORUNIT);
                Assert.Equal("4.0000", nfse.NOTAS[0].SERVICOS[0].QUANTIDADE);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }

        [Theory]
        [InlineData("sim", "000000012345678")]
        [InlineData("nao", "12345678")]
        public void CompletaIEComZeros(string completa, string esperada)
        {
            // With sim the 8-digit IE gets seven leading zeros, for 15 characters in all; with nao
            // it is left as is.
            Configura("complementos", "CompletaIE", completa);

            Assert.Equal(esperada, ConverteExemplo().NOTAS[0].RGIE);
        }

        [Theory]
        [InlineData("sim", "4.00")]
        [InlineData("nao", "4.0000")]
        public void FormataTagQuantidade(string formata, string esperada)
        {
            // Only the second service's quantity is checked: sim gives two decimals, nao gives
            // four.
            Configura("complementos", "FormataTagQuantidade", formata);

            Assert.Equal(esperada, ConverteExemplo().NOTAS[0].SERVICOS[1].QUANTIDADE);
        }

        [Theory]
        [InlineData("sim", "AVN", "BRASIL")]
        [InlineData("nao", "RUA", "Avenida Brasil")]
        public void EnderecoDoTomador(string formata, string prefixo, string logradouro)
        {
            // With sim, Avenida becomes the prefix AVN and the logradouro is upper-cased without
            // it; with nao the prefix is RUA and the text is kept.
            Configura("complementos", "FormataEnderecoTomador", formata);
            NFSE nfse = ConverteExemplo();

            Assert.Equal(prefixo, nfse.NOTAS[0].PREFIXO);
            Assert.Equal(logradouro, nfse.NOTAS[0].LOGRADOURO);
        }

        [Fact]
        public void ItensDeServicoDeCadaRps()
        {
            // Each note gets only its own RPS's service items, in order, and the second note's
            // single item keeps its discount.
            NFSE nfse = ConverteExemplo();

            Assert.Equal(new[] { "Analise de requisitos", "Programacao" },
                System.Array.ConvertAll(nfse.NOTAS[0].SERVICOS, s => s.DESCRICAO));
            Assert.Single(nfse.NOTAS[1].SERVICOS);
            Assert.Equal("Suporte tecnico", nfse.NOTAS[1].SERVICOS[0].DESCRICAO);
            Assert.Equal("5.00", nfse.NOTAS[1].SERVICOS[0].DESCONTO);
        }
    }
}
