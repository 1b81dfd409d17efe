/*
 * Calls each plug-in job through IPluginSolucao against the stub from Ambiente, which accepts user
 * prestador with password senha123. Each test checks the response XML with Valor and the files
 * left under lotes and xml. The stub is new for every test, so the first protocol and note number
 * are both 1. Note consultations and cancellation need a send and a lot consultation first, which
 * EnviaEConsulta does.
 */
using System.IO;
using System.Linq;
using nfsetipos;
using Xunit;

namespace plugin_assessorpublico2.Tests
{
    /// <summary>
    /// Cada trabalho do plug-in, chamado como o integrador o chama, contra o servico substituto.
    /// </summary>
    public class TrabalhosTests : Ambiente
    {
        [Fact]
        public void VersaoEUrls()
        {
            string versao = "", producao = "", homologacao = "";
            Plugin().Versao(ref versao);
            Plugin().RetornaURLs(ref producao, ref homologacao);
            // The version is the fixed string 10, and both URLs must end in the production and
            // test servlet paths.
            Assert.Equal("10", versao);
            Assert.EndsWith("/issonline/servlet/anfse", producao);
            Assert.EndsWith("/issonline-teste/servlet/anfse", homologacao);
        }

        /// <summary>
        /// Sending writes two files. One is named by CNPJ and protocol and holds the user, a stored
        /// value and RPS 101 A 1. The other is named by CNPJ and RPS and holds the user, the same
        /// value and the protocol, so each file leads to the other.
        /// </summary>
        [Fact]
        public void EnviarLoteRpsDaOProtocoloEGuardaOLote()
        {
            string resposta = "";
            Plugin().BeltaroEnviarLoteRps(Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, null, ref resposta);

            Assert.Equal("1", Valor(resposta, "Protocolo"));
            string md5 = "e7d80ffeefa212b7c5c55700e4f7193e";
            Assert.Equal(new[] { "prestador", md5, "101", "A", "1" }, File.ReadAllLines("lotes/" + CNPJ + ".1"));
            Assert.Equal(new[] { "prestador", md5, "1" }, File.ReadAllLines("lotes/" + CNPJ + ".101.A.1"));
        }

        /// <summary>
        /// A wrong password returns the stub's message and no protocol.
        /// </summary>
        [Fact]
        public void EnviarLoteRpsComSenhaErradaDaAMensagemDoServico()
        {
            BeltaroEnviarLoteRpsEnvio envio = Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            envio.Credenciais.Senha = "outra";
            string resposta = "";
            Plugin().BeltaroEnviarLoteRps(envio, url, null, ref resposta);

            Assert.Equal("USUARIO:Usuario ou senha invalidos", Valor(resposta, "Mensagem").Trim());
            Assert.DoesNotContain("<Protocolo>", resposta);
        }

        [Fact]
        public void EnviarLoteRpsSincronoSemServicoDaErro()
        {
            string resposta = null;
            // A URL where the stub is not listening must give an error response with code E99
            // rather than an exception.
            Plugin().BeltaroEnviarLoteRpsSincrono(Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml"), "http://127.0.0.1:1/", null, 5, 1, ref resposta);

            Assert.Equal("E99", Valor(resposta, "Codigo"));
        }

        [Fact]
        public void EnviarLoteRpsSincronoEsperaOProcessamento()
        {
            // Delay 1 keeps the lot unprocessed at first, so the synchronous send must wait and
            // then return situation 4 with note 1.
            IniciaServico(1);
            string resposta = "";
            Plugin().BeltaroEnviarLoteRpsSincrono(Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, null, 5, 1, ref resposta);

            Assert.Equal("4", Valor(resposta, "Situacao"));
            Assert.Equal("1", Valor(resposta, "Numero"));
        }

        [Fact]
        public void EnviarLoteRpsSincronoSemProcessarDaLoteNaoProcessado()
        {
            // Delay 60 outlasts the call, which then returns exactly the Rotinas.LoteNaoProcessado
            // text.
            IniciaServico(60);
            string resposta = "";
            Plugin().BeltaroEnviarLoteRpsSincrono(Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, null, 2, 0, ref resposta);

            Assert.Equal(nfsecomum.Rotinas.LoteNaoProcessado(), resposta);
        }

        [Fact]
        public void ConsultarLoteRpsDaANotaEGravaORetorno()
        {
            // The lot consultation gives note 1, its date, an eight-hex-digit code and RPS 101. It
            // also writes the XML file named by note number, with the same code inside.
            string resposta = EnviaEConsulta();

            Assert.Equal("4", Valor(resposta, "Situacao"));
            Assert.Equal("1", Valor(resposta, "Numero"));
            Assert.Equal("2026-12-10T09:30:00", Valor(resposta, "DataEmissao"));
            Assert.Matches("^[0-9A-F]{8}$", Valor(resposta, "CodigoVerificacao"));
            Assert.Contains("<Numero>101</Numero>", resposta);
            string gravado = File.ReadAllText("xml/consulta/" + CNPJ + "_1.xml");
            Assert.Contains("<COD>1</COD>", gravado);
            Assert.Contains("<RPS>" + Valor(resposta, "CodigoVerificacao") + "</RPS>", gravado);

            // Dados do lote sem as linhas do RPS: so usuario e senha
            string lote = "lotes/" + CNPJ + ".1";
            // Only the user and the stored value remain, yet the consultation must still find note
            // 1 without the RPS lines.
            File.WriteAllLines(lote, File.ReadAllLines(lote).Take(2));
            Plugin().BeltaroConsultarLoteRps(Pedido<BeltaroConsultarLoteRpsEnvio>("consultarlote.xml"), url, null, ref resposta);
            Assert.Equal("1", Valor(resposta, "Numero"));
        }

        [Fact]
        public void CancelarNfseUmaVezSo()
        {
            EnviaEConsulta();
            string resposta = "", segunda = "";
            nfsecomum.IPluginSolucao plugin = Plugin();
            plugin.BeltaroCancelarNfse(Pedido<BeltaroCancelarNfseEnvio>("cancelar.xml"), url, null, ref resposta);
            // The second cancellation of the same note gets the stub's refusal as its response.
            plugin.BeltaroCancelarNfse(Pedido<BeltaroCancelarNfseEnvio>("cancelar.xml"), url, null, ref segunda);

            Assert.Equal("1", Valor(resposta, "Numero"));
            Assert.Contains("<RetCancelamento>", resposta);
            Assert.Equal("Nota ja cancelada", Valor(segunda, "Mensagem"));
            // A recusa do segundo nao toma o lugar do retorno do cancelamento
            Assert.Contains("sucesso", File.ReadAllText("xml/cancelamento/" + CNPJ + "_1_canc.xml"));
        }

        [Fact]
        public void ConsultarNfsePeloNumero()
        {
            // Consultation by note number must return the same code and date that the lot
            // consultation gave.
            string codigo = Valor(EnviaEConsulta(), "CodigoVerificacao");
            string resposta = "";
            Plugin().BeltaroConsultarNfse(Pedido<BeltaroConsultarNfseEnvio>("consultarnfse.xml"), url, null, ref resposta);

            Assert.Equal("1", Valor(resposta, "Numero"));
            Assert.Equal(codigo, Valor(resposta, "CodigoVerificacao"));
            Assert.Equal("2026-12-10T09:30:00", Valor(resposta, "DataEmissao"));
        }

        [Fact]
        public void ConsultarNfsePeloRpsComZerosAEsquerda()
        {
            string resposta = "";
            // No lot consultation runs here. The example RPS number is checked as 0101, so its
            // leading zero still has to match RPS 101.
            Plugin().BeltaroEnviarLoteRps(Pedido<BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, null, ref resposta);
            BeltaroConsultarNfseRpsEnvio envio = Pedido<BeltaroConsultarNfseRpsEnvio>("consultarnfserps.xml");
            Assert.Equal("0101", envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero);
            Plugin().BeltaroConsultarNfseRps(envio, url, null, ref resposta);

            Assert.Equal("1", Valor(resposta, "Numero"));
            Assert.Matches("^[0-9A-F]{8}$", Valor(resposta, "CodigoVerificacao"));
        }
    }
}
