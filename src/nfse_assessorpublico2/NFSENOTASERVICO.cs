/*
 * One SERVICO entry inside a note's SERVICOS list, kept as four strings. VALORUNIT, QUANTIDADE and
 * DESCONTO are not parsed, so no line total is computed or checked here.
 */
namespace nfse_assessorpublico2
{
    using System.Xml.Serialization;

    public class NFSENOTASERVICO {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DESCRICAO;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VALORUNIT;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string QUANTIDADE;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DESCONTO;
    }
}
