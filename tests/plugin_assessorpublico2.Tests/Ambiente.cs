using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

// O plug-in usa a pasta de trabalho (lotes, configurador.xml, log): um teste por vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace plugin_assessorpublico2.Tests
{
    /// <summary>
    /// Cada teste roda numa pasta de trabalho nova, com o configurador.xml do exemplo e o
    /// servico substituto da prefeitura numa porta livre de 127.0.0.1.
    /// </summary>
    public abstract class Ambiente : IDisposable
    {
        public const string CNPJ = "11222333000181";
        public static readonly string Exemplos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exemplos");

        private readonly string pastaAnterior = Directory.GetCurrentDirectory();
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "plugin_" + Guid.NewGuid().ToString("N"));
        private stubs.ServicoNfse servico;
        protected string url;

        protected Ambiente()
        {
            Directory.CreateDirectory(pasta);
            Directory.SetCurrentDirectory(pasta);
            File.Copy(Path.Combine(Exemplos, "configurador.xml"), "configurador.xml");
            IniciaServico(0);
        }

        /// <summary>Reinicia o servico substituto com o atraso dado para processar os lotes.</summary>
        protected void IniciaServico(int atraso)
        {
            if (servico != null) servico.Para();
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            servico = new stubs.ServicoNfse(porta, "prestador", "senha123", atraso);
            new Thread(servico.Atende) { IsBackground = true }.Start();
            url = "http://127.0.0.1:" + porta + "/";
        }

        /// <summary>O integrador chama o plug-in pela interface.</summary>
        protected static nfsecomum.IPluginSolucao Plugin()
        {
            return new plugins.plugin_assessorpublico2();
        }

        /// <summary>Carrega um pedido de exemplo como o integrador o recebe.</summary>
        protected static T Pedido<T>(string arquivo)
        {
            return exemplo.Exemplo.Carrega<T>(Path.Combine(Exemplos, arquivo));
        }

        /// <summary>Muda uma configuracao do CNPJ no configurador.xml.</summary>
        protected static void Configura(string secao, string nome, string valor)
        {
            XDocument doc = XDocument.Load("configurador.xml");
            doc.Root.Element("empresa").Element(secao).SetElementValue(nome, valor);
            doc.Save("configurador.xml");
        }

        /// <summary>Texto do primeiro elemento com o nome dado na resposta XML.</summary>
        protected static string Valor(string resposta, string nome)
        {
            return XDocument.Parse(resposta).Descendants().First(e => e.Name.LocalName == nome).Value;
        }

        /// <summary>Envia o lote do exemplo e consulta o lote, que grava o numero da nota.</summary>
        protected string EnviaEConsulta()
        {
            string resposta = "";
            Plugin().BeltaroEnviarLoteRps(Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, null, ref resposta);
            Plugin().BeltaroConsultarLoteRps(Pedido<nfsetipos.BeltaroConsultarLoteRpsEnvio>("consultarlote.xml"), url, null, ref resposta);
            return resposta;
        }

        public void Dispose()
        {
            servico.Para();
            Directory.SetCurrentDirectory(pastaAnterior);
            Directory.Delete(pasta, true);
        }
    }
}
