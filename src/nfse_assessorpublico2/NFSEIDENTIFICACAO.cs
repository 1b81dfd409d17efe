/*
 * Header of the NFSE document, with four child elements kept as plain strings, so MESCOMP, ANOCOMP
 * and the others are neither parsed nor range-checked here, and "3" and "03" stay distinct values.
 */
namespace nfse_assessorpublico2
{
    using System.Xml.Serialization;

    public class NFSEIDENTIFICACAO {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MESCOMP;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ANOCOMP;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string INSCRICAO;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VERSAO;
    }
}
