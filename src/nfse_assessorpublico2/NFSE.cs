/*
 * Root mapping for XmlSerializer: an NFSE element with no namespace, holding an IDENTIFICACAO
 * header followed by a NOTAS list.
 */
namespace nfse_assessorpublico2
{
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class NFSE {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NFSEIDENTIFICACAO IDENTIFICACAO;
        
        /// <summary>
        /// On reading, an absent NOTAS element leaves this field null, while an empty one gives an
        /// empty array.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("NOTA", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NFSENOTA[] NOTAS;
    }
}
