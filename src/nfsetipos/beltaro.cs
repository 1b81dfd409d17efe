namespace nfsetipos
{
    using System.Xml.Serialization;

    // Mensagens do integrador para o plug-in: a mensagem ABRASF e os complementos que o
    // integrador junta a ela, lidos do configurador e do seu banco de dados.

    /// <summary>
    /// Envio do lote de RPS com as credenciais e os complementos do lote, de cada RPS e de cada
    /// item de servico.
    /// </summary>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class BeltaroEnviarLoteRpsEnvio {
        /// <remarks/>
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        /// <remarks/>
        public tcCredenciais Credenciais;
        /// <remarks/>
        public tcComplementoLote ComplementoLote;
        /// <summary>Complementos de cada RPS, na ordem da ListaRps.</summary>
        [XmlElement("ComplementoRps")]
        public tcComplementoRps[] ComplementoRps;
        /// <summary>Itens de servico, ligados ao RPS pelo numero.</summary>
        [XmlElement("ComplementoServicos")]
        public tcComplementoServico[] ComplementoServicos;
    }

    /// <summary>
    /// Usuario e senha do prestador no web service da prefeitura.
    /// </summary>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcCredenciais {
        /// <remarks/>
        public string Usuario;
        /// <remarks/>
        public string Senha;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcComplementoLote {
        /// <remarks/>
        public tcDadosPrestador DadosPrestador;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcComplementoRps {
        /// <remarks/>
        public tcIdentificacaoRps IdentificacaoRps;
        /// <remarks/>
        public string InscricaoEstadualTomador;
        /// <remarks/>
        public string Observacao;
        /// <summary>Complementos livres por nome, como NomePais.</summary>
        [XmlElement("Complemento")]
        public tcComplemento[] Complemento;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcComplemento {
        /// <remarks/>
        public string Nome;
        /// <remarks/>
        public string Valor;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcComplementoServico {
        /// <remarks/>
        public tcIdentificacaoRps IdentificacaoRps;
        /// <remarks/>
        public tcDadosServico Servico;
        /// <remarks/>
        public decimal ValorUnitario;
        /// <remarks/>
        public decimal Quantidade;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class BeltaroConsultarLoteRpsEnvio {
        /// <remarks/>
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class BeltaroCancelarNfseEnvio {
        /// <remarks/>
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class BeltaroConsultarNfseEnvio {
        /// <remarks/>
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class BeltaroConsultarNfseRpsEnvio {
        /// <remarks/>
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }
}
