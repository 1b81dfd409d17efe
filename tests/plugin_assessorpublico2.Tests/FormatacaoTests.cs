/*
 * Tests the static tomador address formatter and the helpers that write city hall XML into the
 * folders set in configurador.xml, relative to the test's working folder.
 */
using System.IO;
using Xunit;
using PluginAssessor = plugins.plugin_assessorpublico2;
using Grava = nfsecomum.GravaXmlPrefeitura;

namespace plugin_assessorpublico2.Tests
{
    /// <summary>
    /// Formatacao do endereco do tomador e gravacao do XML da prefeitura nas pastas configuradas.
    /// </summary>
    public class FormatacaoTests : Ambiente
    {
        /// <summary>
        /// An unknown start such as Largo falls back to RUA and keeps the whole text upper-cased;
        /// ToString joins both parts.
        /// </summary>
        [Theory]
        [InlineData("Avenida Brasil 100", "AVN", "BRASIL 100")]
        [InlineData("Largo do Machado", "RUA", "LARGO DO MACHADO")]
        public void FormataEnderecoEPrefixoTomador(string endereco, string prefixo, string logradouro)
        {
            plugin_assessorpublico2.EnderecoFormatado formatado = PluginAssessor.FormataEnderecoEPrefixoTomador(endereco);

            Assert.Equal(prefixo, formatado.Prefixo);
            Assert.Equal(logradouro, formatado.Logradouro);
            Assert.Equal("Prefixo: " + prefixo + " Endereco: " + logradouro, string.Format("{0}", formatado));
        }

        /// <summary>
        /// Consulta files are named CNPJ_parameter.xml and cancelamento files
        /// CNPJ_parameter_canc.xml.
        /// </summary>
        [Fact]
        public void GravaXmlNasPastasConfiguradas()
        {
            Assert.True(Grava.GravaXmlPrefeituraConsulta(CNPJ, "7", "<NFSE>consulta</NFSE>"));
            Assert.True(Grava.GravaXmlPrefeituraCancelamento(CNPJ, "7", "<NFSE>cancelamento</NFSE>"));

            Assert.Equal("<NFSE>consulta</NFSE>", File.ReadAllText("xml/consulta/" + CNPJ + "_7.xml"));
            Assert.Equal("<NFSE>cancelamento</NFSE>", File.ReadAllText("xml/cancelamento/" + CNPJ + "_7_canc.xml"));
        }

        /// <summary>
        /// A blank parameter, an empty folder setting or an unknown CNPJ each make the call return
        /// false, and the folder is never created.
        /// </summary>
        [Fact]
        public void NaoGravaSemParametroOuSemPasta()
        {
            Assert.False(Grava.GravaXmlPrefeituraConsulta(CNPJ, " ", "<NFSE/>"));
            Configura("tags", "DirXmlPrefeituraConsulta", "");
            Assert.False(Grava.GravaXmlPrefeituraConsulta(CNPJ, "7", "<NFSE/>"));
            Assert.False(Grava.GravaXmlPrefeituraConsulta("99888777000166", "7", "<NFSE/>"));
            Assert.False(Directory.Exists("xml/consulta"));
        }
    }
}
