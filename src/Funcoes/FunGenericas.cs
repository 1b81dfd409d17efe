using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Funcoes
{
    /// <summary>
    /// Leitura das configuracoes do configurador do integrador, por CNPJ, do arquivo
    /// configurador.xml da pasta de trabalho:
    /// &lt;configurador&gt;&lt;empresa cnpj="..."&gt;&lt;complementos&gt;&lt;Timeout&gt;30&lt;/Timeout&gt;&lt;/complementos&gt;
    /// &lt;tags&gt;&lt;DirXmlPrefeituraConsulta&gt;...&lt;/DirXmlPrefeituraConsulta&gt;&lt;/tags&gt;&lt;/empresa&gt;&lt;/configurador&gt;
    /// </summary>
    public static class FunGenericas
    {
        // Arquivo de configuracoes, na pasta de trabalho.
        private const string ARQUIVO = "configurador.xml";

        /// <summary>
        /// Busca um complemento (tabela TBCOMPLEMENTOS) do CNPJ.
        /// </summary>
        /// <param name="cnpj">CNPJ da empresa.</param>
        /// <param name="nome">Nome do complemento.</param>
        /// <returns>Valor do complemento, ou "" quando nao configurado.</returns>
        public static string BuscaComplementosConfigurador(string cnpj, string nome)
        {
            return Busca(cnpj, "complementos", nome);
        }

        /// <summary>
        /// Carrega uma tag do integrador do CNPJ.
        /// </summary>
        /// <param name="cnpj">CNPJ da empresa.</param>
        /// <param name="tag">Nome da tag.</param>
        /// <returns>Valor da tag, ou "" quando nao configurada.</returns>
        public static string CarregaTagIntegrador_nfse(string cnpj, string tag)
        {
            return Busca(cnpj, "tags", tag);
        }

        private static string Busca(string cnpj, string secao, string nome)
        {
            if (!File.Exists(ARQUIVO)) return "";
            return XDocument.Load(ARQUIVO).Root.Elements("empresa")
                .Where(e => (string)e.Attribute("cnpj") == cnpj)
                .Elements(secao).Elements(nome).Select(e => e.Value).FirstOrDefault() ?? "";
        }
    }
}
