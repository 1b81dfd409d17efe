using System.Security.Cryptography.X509Certificates;

namespace nfsecomum
{
    /// <summary>
    /// Interface pela qual o integrador chama o plug-in de cada solucao de NFS-e: recebe as
    /// mensagens no formato do integrador e devolve a resposta em XML ABRASF.
    /// </summary>
    public interface IPluginSolucao
    {
        /// <summary>
        /// Retorna a versão do plugin.
        /// </summary>
        /// <param name="versao">Retorna a versão</param>
        void Versao(ref string versao);

        /// <summary>
        /// Retorna as urls dos serviços de produção e homologação.
        /// </summary>
        /// <param name="producao">Url de produção.</param>
        /// <param name="homologacao">Url de homologação.</param>
        void RetornaURLs(ref string producao, ref string homologacao);

        /// <summary>
        /// Envia o lote de RPS.
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta);

        /// <summary>
        /// Envia o lote de RPS de forma sincrona.
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="tentativas">numero de tentativas de consulta caso o ws lote ainda nao tenha sido processado.</param>
        /// <param name="intervalo">tempo em segundos entre as tentativas de consulta.</param>
        /// <param name="resposta">resposta do envio.</param>
        void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url,
            X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);

        /// <summary>
        /// Verifica a situacao do lote de RPS
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta);

        /// <summary>
        /// Cancela a NFS-e
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta);

        /// <summary>
        /// Consulta a NFS-e pelo numero
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta);

        /// <summary>
        /// Consulta de nota através do número do RPS
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta);
    }
}
