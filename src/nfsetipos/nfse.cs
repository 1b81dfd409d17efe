namespace nfsetipos
{
    using System;
    using System.Xml.Serialization;

    // Mensagens e tipos do esquema ABRASF de NFS-e (http://www.abrasf.org.br/nfse.xsd) no
    // formato que o xsd.exe gera, apenas com os membros que o plug-in usa. A ordem dos campos
    // define a ordem dos elementos no XML.

    /// <summary>
    /// CPF ou CNPJ: Item guarda o numero e ItemElementName diz qual dos dois elementos ele e.
    /// </summary>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcCpfCnpj {
        /// <remarks/>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;

        /// <remarks/>
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Elemento escolhido em tcCpfCnpj.
    /// </summary>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd", IncludeInSchema=false)]
    public enum ItemChoiceType {
        /// <remarks/>
        Cnpj,
        /// <remarks/>
        Cpf,
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcEndereco {
        /// <remarks/>
        public string Endereco;
        /// <remarks/>
        public string Numero;
        /// <remarks/>
        public string Complemento;
        /// <remarks/>
        public string Bairro;
        /// <remarks/>
        public int CodigoMunicipio;
        /// <remarks/>
        public string Uf;
        /// <remarks/>
        public string Cep;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoRps {
        /// <remarks/>
        [XmlElement(DataType="nonNegativeInteger")]
        public string Numero;
        /// <remarks/>
        public string Serie;
        /// <remarks/>
        public sbyte Tipo;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoPrestador {
        /// <remarks/>
        public tcCpfCnpj CpfCnpj;
        /// <remarks/>
        public string InscricaoMunicipal;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoTomador {
        /// <remarks/>
        public tcCpfCnpj CpfCnpj;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosTomador {
        /// <remarks/>
        public tcIdentificacaoTomador IdentificacaoTomador;
        /// <remarks/>
        public string RazaoSocial;
        /// <remarks/>
        public tcEndereco Endereco;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosPrestador {
        /// <remarks/>
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        /// <remarks/>
        public tcEndereco Endereco;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcValoresDeclaracaoServico {
        /// <remarks/>
        public decimal ValorPis;
        /// <remarks/>
        public decimal ValorCofins;
        /// <remarks/>
        public decimal ValorInss;
        /// <remarks/>
        public decimal ValorIr;
        /// <remarks/>
        public decimal ValorCsll;
        /// <remarks/>
        public decimal ValorIss;
        /// <remarks/>
        public decimal Aliquota;
        /// <remarks/>
        public decimal DescontoIncondicionado;
        /// <remarks/>
        public decimal DescontoCondicionado;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosServico {
        /// <remarks/>
        public tcValoresDeclaracaoServico Valores;
        /// <summary>1 quando o ISS e retido.</summary>
        public sbyte IssRetido;
        /// <remarks/>
        public string CodigoTributacaoMunicipio;
        /// <remarks/>
        public string Discriminacao;
        /// <remarks/>
        public int CodigoMunicipio;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfRps {
        /// <remarks/>
        public tcIdentificacaoRps IdentificacaoRps;
        /// <remarks/>
        public DateTime DataEmissao;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfDeclaracaoPrestacaoServico {
        /// <remarks/>
        public tcInfRps Rps;
        /// <remarks/>
        [XmlElement(DataType="date")]
        public DateTime Competencia;
        /// <remarks/>
        public tcDadosServico Servico;
        /// <remarks/>
        public tcIdentificacaoPrestador Prestador;
        /// <remarks/>
        public tcDadosTomador Tomador;
        /// <summary>1 sim, 2 nao.</summary>
        public sbyte OptanteSimplesNacional;
        /// <summary>1 sim, 2 nao.</summary>
        public sbyte IncentivoFiscal;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcDeclaracaoPrestacaoServico {
        /// <remarks/>
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcLoteRps {
        /// <remarks/>
        [XmlElement(DataType="nonNegativeInteger")]
        public string NumeroLote;
        /// <remarks/>
        public tcCpfCnpj CpfCnpj;
        /// <remarks/>
        public string InscricaoMunicipal;
        /// <remarks/>
        public int QuantidadeRps;
        /// <remarks/>
        [XmlArrayItem("Rps", IsNullable=false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfNfse {
        /// <remarks/>
        [XmlElement(DataType="nonNegativeInteger")]
        public string Numero;
        /// <remarks/>
        public string CodigoVerificacao;
        /// <remarks/>
        public DateTime DataEmissao;
        /// <remarks/>
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcNfse {
        /// <remarks/>
        public tcInfNfse InfNfse;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcCompNfse {
        /// <remarks/>
        public tcNfse Nfse;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetorno {
        /// <remarks/>
        public string Codigo;
        /// <remarks/>
        public string Mensagem;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class ListaMensagemRetorno {
        /// <remarks/>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoNfse {
        /// <remarks/>
        [XmlElement(DataType="nonNegativeInteger")]
        public string Numero;
        /// <remarks/>
        public tcCpfCnpj CpfCnpj;
        /// <remarks/>
        public string InscricaoMunicipal;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfPedidoCancelamento {
        /// <remarks/>
        public tcIdentificacaoNfse IdentificacaoNfse;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcPedidoCancelamento {
        /// <remarks/>
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcConfirmacaoCancelamento {
        /// <remarks/>
        public tcPedidoCancelamento Pedido;
        /// <remarks/>
        public DateTime DataHora;
    }

    /// <remarks/>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class tcCancelamentoNfse {
        /// <remarks/>
        public tcConfirmacaoCancelamento Confirmacao;
        /// <remarks/>
        [XmlAttribute(DataType="token")]
        public string versao;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class RetCancelamento {
        /// <remarks/>
        [XmlElement("NfseCancelamento")]
        public tcCancelamentoNfse[] NfseCancelamento;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class EnviarLoteRpsEnvio {
        /// <remarks/>
        public tcLoteRps LoteRps;
    }

    /// <summary>
    /// Resposta do envio: NumeroLote, DataRecebimento e Protocolo, ou ListaMensagemRetorno.
    /// </summary>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class EnviarLoteRpsResposta {
        /// <remarks/>
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("NumeroLote", typeof(string), DataType="nonNegativeInteger")]
        [XmlElement("Protocolo", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;

        /// <remarks/>
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    /// <summary>
    /// Elementos de EnviarLoteRpsResposta.
    /// </summary>
    [XmlType(Namespace="http://www.abrasf.org.br/nfse.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType3 {
        /// <remarks/>
        DataRecebimento,
        /// <remarks/>
        ListaMensagemRetorno,
        /// <remarks/>
        NumeroLote,
        /// <remarks/>
        Protocolo,
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class ConsultarLoteRpsEnvio {
        /// <remarks/>
        public tcIdentificacaoPrestador Prestador;
        /// <remarks/>
        public string Protocolo;
    }

    /// <summary>
    /// Resposta da consulta do lote: Situacao (1 nao recebido, 2 nao processado, 3 processado
    /// com erro, 4 processado com sucesso) e ListaNfse ou ListaMensagemRetorno.
    /// </summary>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class ConsultarLoteRpsResposta {
        /// <remarks/>
        public sbyte Situacao;

        /// <remarks/>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        public object Item;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsRespostaListaNfse {
        /// <remarks/>
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class CancelarNfseEnvio {
        /// <remarks/>
        public tcPedidoCancelamento Pedido;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class CancelarNfseResposta {
        /// <remarks/>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("RetCancelamento", typeof(RetCancelamento))]
        public object Item;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class ConsultarNfseFaixaEnvio {
        /// <remarks/>
        public tcIdentificacaoPrestador Prestador;
        /// <remarks/>
        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvioFaixa {
        /// <remarks/>
        [XmlElement(DataType="nonNegativeInteger")]
        public string NumeroNfseInicial;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class ConsultarNfseFaixaResposta {
        /// <remarks/>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse))]
        public object Item;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaRespostaListaNfse {
        /// <remarks/>
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class ConsultarNfseRpsEnvio {
        /// <remarks/>
        public tcIdentificacaoRps IdentificacaoRps;
        /// <remarks/>
        public tcIdentificacaoPrestador Prestador;
    }

    /// <remarks/>
    [XmlType(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public class ConsultarNfseRpsResposta {
        /// <remarks/>
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }
}
