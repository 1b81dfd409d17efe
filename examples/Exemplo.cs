/*
 * Runs one plug-in command from the command line and prints what the plug-in writes into resposta.
 * The first argument picks the command. Commands that send a request load it from an XML file with
 * Carrega, typed as the matching Beltaro envelope, and pass it to the plug-in with the URL from
 * the next argument. The exit code is 0 when a command ran and 1 when the command was not
 * recognised.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using nfsetipos;

namespace exemplo
{
    /// <summary>
    /// Faz a parte do integrador: cria o plug-in, carrega o pedido de um arquivo XML, chama o
    /// metodo do comando e mostra a resposta. Sem certificado: a URL e http.
    /// </summary>
    public static class Exemplo
    {
        /// <summary>
        /// comando [arquivo.xml url [tentativas intervalo]]
        /// </summary>
        public static int Main(string[] args)
        {
            nfsecomum.IPluginSolucao plugin = new plugins.plugin_assessorpublico2();
            string resposta = "";
            // No arguments select the usage branch, but a file command given without both the file
            // and the URL throws IndexOutOfRangeException.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "versao":
                    plugin.Versao(ref resposta);
                    break;
                case "urls":
                    string homologacao = "";
                    plugin.RetornaURLs(ref resposta, ref homologacao);
                    // The plug-in fills the two ref strings separately; they are printed on two
                    // labelled lines.
                    resposta = "producao: " + resposta + Environment.NewLine + "homologacao: " + homologacao;
                    break;
                case "enviar":
                    plugin.BeltaroEnviarLoteRps(Carrega<BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "enviarsincrono":
                    // args[3] is the number of query attempts and args[4] the seconds between
                    // them. A value that is not a number makes int.Parse throw FormatException
                    // before the plug-in is called.
                    plugin.BeltaroEnviarLoteRpsSincrono(Carrega<BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], null,
                        int.Parse(args[3]), int.Parse(args[4]), ref resposta);
                    break;
                case "consultarlote":
                    plugin.BeltaroConsultarLoteRps(Carrega<BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "cancelar":
                    plugin.BeltaroCancelarNfse(Carrega<BeltaroCancelarNfseEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "consultarnfse":
                    plugin.BeltaroConsultarNfse(Carrega<BeltaroConsultarNfseEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "consultarnfserps":
                    plugin.BeltaroConsultarNfseRps(Carrega<BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                default:
                    Console.Error.WriteLine("uso: versao | urls | enviar|consultarlote|cancelar|consultarnfse|consultarnfserps arquivo.xml url" +
                        " | enviarsincrono arquivo.xml url tentativas intervalo");
                    return 1;
            }
            // Whatever the plug-in left in resposta is printed, including an empty string.
            Console.WriteLine(resposta);
            return 0;
        }

        /// <summary>
        /// Carrega o pedido do integrador de um arquivo XML.
        /// </summary>
        public static T Carrega<T>(string arquivo)
        {
            // The file's root element must match the XmlRoot of T, in the ABRASF namespace.
            // Otherwise Deserialize throws InvalidOperationException, and the using block still
            // closes the file.
            using (FileStream leitor = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
