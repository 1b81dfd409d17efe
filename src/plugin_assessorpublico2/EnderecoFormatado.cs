namespace plugin_assessorpublico2
{
    /// <summary>
    /// A classe EnderecoFormatado é utilizada para formatar o endereço e a forma que os dados são exibidos/disponibilizados na aplicação.
    /// </summary>
    public class EnderecoFormatado
    {
        /// <summary>
        /// Atributo da classe de Prefixo 
        /// </summary>
        private string prefixoField;

        /// <summary>
        /// Atributo da classe de Logradouro
        /// </summary>
        private string logradouroField;

        /// <summary>
        /// Construtor da classe EnderecoFormatado
        /// </summary>
        /// <param name="prefixo">Prefixo do logradouro.</param>
        /// <param name="logradouro">Nome do logradouro.</param>
        public EnderecoFormatado(string prefixo, string logradouro)
        {
            // No check is made here, so either part may be null; string concatenation in ToString
            // shows a null as empty text.
            this.Prefixo = prefixo;
            this.Logradouro = logradouro;
        }

        /// <summary>
        /// Método GET e SET do Prefixo
        /// </summary>
        public string Prefixo
        {
            get => this.prefixoField;
            set => this.prefixoField = value;
        }

        /// <summary>
        /// Método GET SET do Logradouro
        /// </summary>
        public string Logradouro
        {
            get => this.logradouroField;
            set => this.logradouroField = value;
        }

        /// <summary>
        /// Método para retornar o Prefixo e o Logradouro formatados
        /// </summary>
        public override string ToString()
        {
            // Example: prefix "Rua" and street "Central" give "Prefixo: Rua Endereco: Central".
            return "Prefixo: " + this.Prefixo + " Endereco: " + this.Logradouro;
        }
    }
}
