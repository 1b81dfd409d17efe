/*
 * Converts the integrator's NFS-e requests into the municipal web service's own XML layout, calls
 * the service's Execute operation and turns its XML reply back into integrator response objects.
 * Those responses are serialized to UTF-8 and returned through the ref resposta argument. The
 * Execute call takes an operation code: the send uses 1, cancel uses 2 and every query uses 3. The
 * service identifies work only by batch number and credentials, so the send writes small text
 * files under a "lotes" folder. Each file holds the user, the MD5 of the password and
 * cross-reference numbers. The batch query reads one of them and writes a ".cod." file per note
 * number, which cancel and note query need later, so calls must run in the order send, batch
 * query, then cancel or note query. Instance fields carry the note number and raw reply from
 * parsing to archiving within one call, and reenvio lets a failed send retry once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NFSeTipos = nfsetipos;
using Prefeitura = nfse_assessorpublico2;
using EnderecoTomador = plugin_assessorpublico2.EnderecoFormatado;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace plugins
{
    /// <summary>
    /// 
    /// HISTÓRICO DE ALTERAÇÕES
    /// 
    /// V10 - 28/11/2024 - Atendendo o manual Anexo IV
    /// 
    /// </summary>
    public class plugin_assessorpublico2 : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Versao nova do plugin.
        /// </summary>
        private const string VERSAONOVA = "10";

        /// <summary>
        /// Identificação da versão.
        /// </summary>
        private const string VERSAO = "v10 28/11/2024";

        /// <summary>
        /// NameSpace utilizado nas tags do XML.
        /// </summary>
        private const string NAMESPACE = "";

        /// <summary>
        /// Guarda o cabeçalho da mensagem do XML que será enviado ao WebService.
        /// </summary>
        private const string CABECALHO = "";

        /// <summary>
        /// Retorna a versão do plugin.
        /// </summary>
        /// <param name="versao">Retorna a versão</param>
        public void Versao(ref string versao)
        {
            // Only the short number in VERSAONOVA is reported here. The longer VERSAO text is what
            // the operations below write to the log.
            versao = VERSAONOVA;
        }
        /// <summary>
        /// Retorna as urls dos serviços de produção e homologação.
        /// </summary>
        /// <param name="producao">Url de produção.</param>
        /// <param name="homologacao">Url de homologação.</param>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            // The test address differs from production by port and path. Each operation below
            // receives the chosen address as its url argument, and only an address starting with
            // "https" gets the client certificate attached.
            producao = "http://spe.MUNICIPIO.UF.gov.br/issonline/servlet/anfse";
            homologacao = "http://spe.MUNICIPIO.UF.gov.br:8080/issonline-teste/servlet/anfse";
        }

        /// <summary>
        /// Guarda a string XML da prefeitura
        /// </summary>
        private String gsXmlPrefeitura = "";

        /// <summary>
        /// Guarda o número da nota
        /// </summary>
        private String gsNumeroNota = "";

        /// <summary>
        /// Hash a senha do usuario.
        /// </summary>
        private static string getMD5Hash(string input)
        {
            // Builds the password digest sent with every Execute call and stored in the lote
            // files. ASCII encoding turns any character outside ASCII into '?' before hashing, so
            // two passwords differing only in accented letters hash alike. A null input throws
            // from GetBytes.
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes each of the 16 hash bytes as two lowercase hex digits, padded with
                // zero, so the result is always 32 characters long. For example, byte 10 becomes
                // "0a" and byte 255 becomes "ff".
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Monta o caminho do arquivo de dados do lote dentro da pasta "lotes".
        /// </summary>
        private static string CaminhoLote(string arquivo)
        {
            // "lotes" is resolved against the process's current directory, so every read and write
            // of lote files depends on the working directory staying the same between the send and
            // the later queries.
            string pasta = System.IO.Path.GetFullPath("lotes");
            // GetFullPath collapses "." and ".." segments. If arquivo were rooted, Combine would
            // drop the folder entirely, and the check below would then reject it.
            string caminho = System.IO.Path.GetFullPath(System.IO.Path.Combine(pasta, arquivo));
            // The resolved path must lie directly or deeper inside the lotes folder, compared
            // without regard to case. For example, "123.15" resolves to lotes\123.15 and passes,
            // while "..\x" resolves beside the folder and throws IOException.
            if (!caminho.StartsWith(pasta + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new System.IO.IOException("Nome de arquivo de lote invalido: " + arquivo);
            // This method only computes the path. Callers still open, create or delete the file,
            // and a missing file surfaces as their own exception.
            return caminho;
        }

        /// <summary>
        /// Envia o lote de RPS.
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        public void BeltaroEnviarLoteRps(NFSeTipos.BeltaroEnviarLoteRpsEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta)
        {
            // The log names each entry point with VERSAO, which lets a log reader tell which
            // plugin build handled the request.
            nfsecomum.Log.WriteLine("plugin_assesorpublico2 BeltaroEnviarLoteRps " + VERSAO);

            // The conversion runs before the try block. Any exception it throws, such as a missing
            // ListaRps entry or competence, reaches the caller directly instead of becoming an E99
            // response.
            Prefeitura.NFSE nfse = ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio);
            // The batch number doubles as the protocol returned to the caller and as the key of
            // the first lote file written below.
            string lote = envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            // Preenche XML no buffer
            System.IO.Stream myStream = new System.IO.MemoryStream(512000);
            // Serializes into a memory buffer, rewinds it and reads every byte back. The
            // 512000-byte capacity is only an initial size, and the stream grows if the XML is
            // larger.
            System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(Prefeitura.NFSE));
            mySerializer.Serialize(myStream, nfse);
            myStream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] buffer = new byte[myStream.Length];
            myStream.Read(buffer, 0, (int)myStream.Length);
            // The whole buffer is decoded as UTF-8, and the resulting text is what Execute
            // receives as its XML argument.
            String xml = System.Text.Encoding.UTF8.GetString(buffer);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xml);

            try
            {
                // INICIALIZA TIMEOUT
                proxy_assessorpublico2.Nfse wsNfse = new proxy_assessorpublico2.Nfse();

                // A new proxy is created per call, so Url, certificates and Timeout set here do
                // not carry over to later operations.
                wsNfse.Url = url;
                // Both ServicePointManager settings are process-wide statics. Assigning them here
                // changes the expect-100 behaviour and the allowed protocol set for every other
                // HTTP call made by the process.
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Ssl3 |
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                // The certificate is attached only when the address starts with lowercase "https".
                // The comparison is case-sensitive, so plain http addresses, and any address
                // written with an uppercase scheme, send no client certificate.
                if (url.StartsWith("https"))
                    wsNfse.ClientCertificates.Add(certificado); //produção certificado da secretaria de fazenda do RS

                // The timeout comes from the configurator entry "Timeout" for the provider's
                // CPF/CNPJ, and its value is in seconds. Trim is applied to the lookup result
                // directly.
                string sTimeout = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "Timeout").Trim();
                int nTimeout = 0;
                // TryParse leaves 0 when the text is empty or not a number, and then the proxy
                // keeps its own default. For example, "30" becomes 30000 milliseconds.
                Int32.TryParse(sTimeout, out nTimeout);
                if (nTimeout > 0)
                {
                    int timeoutant = wsNfse.Timeout;
                    wsNfse.Timeout = nTimeout * 1000;
                    nfsecomum.Log.WriteLine("Timeout alterado de " + timeoutant + " para: " + wsNfse.Timeout);
                }

                // Without credentials, both user and hash stay "?". These placeholders are sent to
                // Execute with operation code 1 and are also written into both lote files, so
                // later queries reuse them.
                string usuario = "?";
                string senhaMD5 = "?";
                if (envio.Credenciais != null)
                {
                    usuario = envio.Credenciais.Usuario;
                    senhaMD5 = getMD5Hash(envio.Credenciais.Senha);
                }

                // GERA RESPOSTA PARA O INTEGRADOR
                string resultado = wsNfse.Execute(1, usuario, senhaMD5, xml);
                nfsecomum.Log.WriteLine("RESPOSTA\r\n" + resultado);

                // A reply that fails to load is ignored, and the document stays empty. No
                // INCONSISTENCIA node is then found, so the send is reported as accepted.
                System.Xml.XmlDocument xmlRetorno = new System.Xml.XmlDocument();
                try
                {
                    xmlRetorno.LoadXml(resultado);
                }
                catch
                {
                }
                NFSeTipos.EnviarLoteRpsResposta resp = new NFSeTipos.EnviarLoteRpsResposta();

                // The "*" namespace matches the element in any namespace. Only the first
                // INCONSISTENCIA node is converted, even if the reply holds several.
                System.Xml.XmlNodeList inconsistencias = xmlRetorno.GetElementsByTagName("INCONSISTENCIA", "*");
                if (inconsistencias != null && inconsistencias.Count > 0)
                {
                    // With inconsistencies, the response carries a single ListaMensagemRetorno
                    // item. It has no NumeroLote or Protocolo, which is what
                    // BeltaroEnviarLoteRpsSincrono checks for.
                    resp.ItemsElementName = new NFSeTipos.ItemsChoiceType3[1];
                    resp.ItemsElementName[0] = NFSeTipos.ItemsChoiceType3.ListaMensagemRetorno;
                    resp.Items = new NFSeTipos.ListaMensagemRetorno[1];
                    resp.Items[0] = new NFSeTipos.ListaMensagemRetorno();
                    ConverteInconsistencias(inconsistencias[0], (NFSeTipos.ListaMensagemRetorno)resp.Items[0]);
                }
                else
                {
                    // On acceptance, three parallel entries are filled: the name array tells the
                    // serializer which element each object becomes. Protocolo repeats the batch
                    // number, because the later batch query sends that value as LOTE.
                    // DataRecebimento is the local clock, not a time from the service.
                    resp.Items = new object[3];
                    resp.ItemsElementName = new NFSeTipos.ItemsChoiceType3[3];
                    resp.ItemsElementName[0] = NFSeTipos.ItemsChoiceType3.NumeroLote;
                    resp.Items[0] = lote;
                    resp.ItemsElementName[1] = NFSeTipos.ItemsChoiceType3.DataRecebimento;
                    resp.Items[1] = DateTime.Now;
                    resp.ItemsElementName[2] = NFSeTipos.ItemsChoiceType3.Protocolo;
                    resp.Items[2] = lote;
                }
                // Preenche XML no buffer
                myStream = new System.IO.MemoryStream(512000);
                // Same buffer technique as the request, this time applied to the integrator's
                // response type. The result becomes resposta before the lote files are written.
                mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(NFSeTipos.EnviarLoteRpsResposta));
                mySerializer.Serialize(myStream, resp);
                myStream.Seek(0, System.IO.SeekOrigin.Begin);
                buffer = new byte[myStream.Length];
                myStream.Read(buffer, 0, (int)myStream.Length);
                // resposta is already set at this point. If writing the files below fails, the
                // catch block overwrites it with an error response, or with the retry's result.
                resposta = System.Text.Encoding.UTF8.GetString(buffer);

                // Antes de retornar para a chamada a resposta devemos armazenar em um arquivo 
                // os dados que serão utilizados para a consulta posterior do lote.

                if (!System.IO.Directory.Exists("lotes"))
                    System.IO.Directory.CreateDirectory("lotes");
                // The first lote file is keyed as CPF/CNPJ + "." + batch number, for example
                // "12345678000199.15". BeltaroConsultarLoteRps rebuilds the same name from
                // CPF/CNPJ and Protocolo.
                String arquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + lote;
                // Any earlier file for the same batch is removed first, so a resend replaces its
                // content rather than mixing old lines with new ones.
                if (System.IO.File.Exists(CaminhoLote(arquivo))) {
                    System.IO.File.Delete(CaminhoLote(arquivo));
                }
                System.IO.StreamWriter sw = new System.IO.StreamWriter(CaminhoLote(arquivo));
                sw.WriteLine(usuario);
                sw.WriteLine(senhaMD5);
                // Five lines are written: user, hash, then number, series and type of the first
                // RPS only. For a batch of several RPS, the later ones are not recorded in this
                // file.
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo.ToString());
                sw.Close();

                // The second file is keyed by RPS identity as CPF/CNPJ.number.series.type.
                // long.Parse drops leading zeros, so "000123" with series "A" and type 1 gives
                // "12345678000199.123.A.1". A non-numeric RPS number throws here and lands in the
                // catch below.
                arquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." +
                    long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToString() + "." +
                    envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie + "." +
                    envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo.ToString();
                if (System.IO.File.Exists(CaminhoLote(arquivo)))
                {
                    System.IO.File.Delete(CaminhoLote(arquivo));
                }
                // Three lines are written: user, hash and batch number. BeltaroConsultarNfseRps
                // reads them in that order and sends the batch number as LOTE.
                sw = new System.IO.StreamWriter(CaminhoLote(arquivo));
                sw.WriteLine(usuario);
                sw.WriteLine(senhaMD5);
                sw.WriteLine(lote);
                sw.Close();
            }
            catch (Exception e)
            {
                // Any failure inside the try lands here, including network errors, parse errors of
                // the RPS number and file errors, and it is logged with its message.
                nfsecomum.Log.WriteLine("Nota com erro 2: catch " + e.Message);
                // A retry happens only when reenvio is true and the message equals one of the two
                // connection texts exactly. Any other wording goes to the error response.
                if (reenvio && (e.Message.Equals("connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond 203.0.113.10:8080")
                    || e.Message.Equals("Unable to connect to the remote server")))
                {
                    nfsecomum.Log.WriteLine("Sera tentando uma nova tentativa de envio");
                    // reenvio is cleared around the recursive call. A second identical failure
                    // inside it therefore takes the error branch instead of recursing again.
                    // Afterwards the flag is restored for the next send.
                    reenvio = false;
                    BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
                    reenvio = true;
                }
                else
                {
                    // The error response is built by hand in the integrator's response shape. Its
                    // message holds the full exception text, stack trace included, escaped so that
                    // characters such as '<' and '&' remain valid XML content.
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    resposta += "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(e.ToString()) + "</Mensagem>";
                    resposta += "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
            }
        }

        /// <summary>
        /// Envia o lote de RPS de forma sincrona.
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="tentativas">numero de tentativas de consulta caso o ws lote ainda nao tenha sido processado.</param>
        /// <param name="intervalo">tempo em segundos entre as tentativas de consulta.</param>
        /// <param name="resposta">resposta do envio.</param>
        public void BeltaroEnviarLoteRpsSincrono(NFSeTipos.BeltaroEnviarLoteRpsEnvio envio, string url,
            X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            // Wraps the send and then polls the batch query, so the caller gets a batch-query
            // response in one call.
            nfsecomum.Log.WriteLine("plugin_assesorpublico2 BeltaroEnviarLoteRpsSincrono " + VERSAO);
            // After this call, resposta holds one of three things: the serialized acceptance, the
            // inconsistency list, or the hand-built E99 error.
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            // A response without a protocol is a failed send. Renaming every occurrence of the
            // root tag, opening and closing, gives the caller a batch-query shaped document with
            // the same messages.
            if (!resposta.Contains("<Protocolo>"))
            {
                resposta = resposta.Replace("EnviarLoteRpsResposta", "ConsultarLoteRpsResposta");
            }
            else
            {
                // 11 is the length of "<Protocolo>", so pos points at the first character of the
                // value. For example, "...<Protocolo>15</Protocolo>" yields "15", which is the
                // batch number.
                int pos = resposta.IndexOf("<Protocolo>") + 11;
                int posf = resposta.IndexOf("</Protocolo>");
                string protocolo = resposta.Substring(pos, posf - pos);
                // The query request reuses the provider's CPF/CNPJ, its element kind and the
                // municipal registration from the send, so BeltaroConsultarLoteRps finds the lote
                // file that the send just wrote.
                NFSeTipos.BeltaroConsultarLoteRpsEnvio consultaEnvio = new NFSeTipos.BeltaroConsultarLoteRpsEnvio();
                consultaEnvio.ConsultarLoteRpsEnvio = new NFSeTipos.ConsultarLoteRpsEnvio();
                consultaEnvio.ConsultarLoteRpsEnvio.Prestador = new NFSeTipos.tcIdentificacaoPrestador();
                consultaEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = new NFSeTipos.tcCpfCnpj();
                consultaEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
                consultaEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName =
                    envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName;
                consultaEnvio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal =
                    envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
                consultaEnvio.ConsultarLoteRpsEnvio.Protocolo = protocolo;
                // situacao starts as "1". If tentativas is zero or negative, the loop never runs,
                // and the method returns the not-processed response.
                string situacao = "1";
                for (int i = 0; i < tentativas; i++)
                {
                    BeltaroConsultarLoteRps(consultaEnvio, url, certificado, ref resposta);
                    // 10 is the length of "<Situacao>". The value is read from the first Situacao
                    // element of each query response.
                    pos = resposta.IndexOf("<Situacao>") + 10;
                    posf = resposta.IndexOf("</Situacao>");
                    situacao = resposta.Substring(pos, posf - pos);
                    nfsecomum.Log.WriteLine("Situacao: " + situacao);
                    // In BeltaroConsultarLoteRps, 3 means an inconsistency or error and 4 means a
                    // note was returned. Both stop the loop, while 2 (still reading or writing)
                    // waits and tries again.
                    if (situacao.Equals("3") || situacao.Equals("4"))
                    {
                        break;
                    }
                    else
                    {
                        // The wait also follows the last attempt when it is still pending. For
                        // example, tentativas 3 with intervalo 5 makes up to three queries and up
                        // to 15 seconds of sleeping.
                        System.Threading.Thread.Sleep(intervalo * 1000);
                    }
                }
                // When still pending after all attempts, the last query's response is replaced by
                // the shared not-processed answer.
                if (situacao.Equals("1") || situacao.Equals("2"))
                {
                    resposta = nfsecomum.Rotinas.LoteNaoProcessado();
                }
            }
        }

        /// <summary>
        /// Verifica a situacao do lote de RPS
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        public void BeltaroConsultarLoteRps(NFSeTipos.BeltaroConsultarLoteRpsEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_assesorpublico2 BeltaroConsultarLoteRps " + VERSAO);
            // Cleared so that archiving at the end of the method runs only when this call actually
            // obtained a note number.
            gsNumeroNota = "";
            try
            {
                string inscricaoMunicipal;
                // A configured municipal registration wins over the one in the request whenever
                // the lookup returns non-null, even an empty string. The lookup is made twice.
                if (Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "InscricaoMunicipal") != null)
                {
                    inscricaoMunicipal = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "InscricaoMunicipal");
                }
                else
                {
                    inscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
                }

                // The query sends only registration and batch number, both concatenated into the
                // text as given. Protocolo here is the batch number that the send returned as
                // protocol.
                string xml = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><NFSE><IDENTIFICACAO><INSCRICAO>" + inscricaoMunicipal + "</INSCRICAO><LOTE>" + envio.ConsultarLoteRpsEnvio.Protocolo + "</LOTE></IDENTIFICACAO></NFSE>";
                nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xml);
                proxy_assessorpublico2.Nfse wsNfse = new proxy_assessorpublico2.Nfse();
                wsNfse.Url = url;
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Ssl3 |
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;
                if (url.StartsWith("https"))
                    wsNfse.ClientCertificates.Add(certificado); //produção certificado da secretaria de fazenda do RS

                //CONTROLE DO TIMEOUT DO WEBSERVICE, BASTA COLOCAR O VALOR DESEJADO EM SEGUNDOS
                //EM COMPLEMENTOS DO CONFIGURADOR NA TABELA TBCOMPLEMENTOS, COM O NOME DE "Timeout"
                string sTimeout = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "Timeout").Trim();
                // Same seconds-to-milliseconds handling as in the send, with 0 or unparseable text
                // leaving the proxy default.
                int nTimeout = 0;
                Int32.TryParse(sTimeout, out nTimeout);
                if (nTimeout > 0)
                {
                    int timeoutant = wsNfse.Timeout;
                    wsNfse.Timeout = nTimeout * 1000;
                    nfsecomum.Log.WriteLine("Timeout alterado de " + timeoutant + " para: " + wsNfse.Timeout);
                }

                // Reads the file the send wrote for this batch. If it is missing, the constructor
                // throws, and the catch below returns Situacao 3, which ends the synchronous
                // polling.
                string arquivo = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
                System.IO.StreamReader sr = new System.IO.StreamReader(CaminhoLote(arquivo));
                string usuario = sr.ReadLine();
                string senhaMD5 = sr.ReadLine();
                string numeroRPS = sr.ReadLine();
                string serieRPS = null;
                string tipoRPS = null;
                // The send always writes five lines here. A shorter file with only user and hash
                // leaves numeroRPS null, and the RPS identification block below is then skipped.
                if (numeroRPS != null)
                {
                    serieRPS = sr.ReadLine();
                    tipoRPS = sr.ReadLine();
                }
                sr.Close();
                // Operation code 3 is the same query used for note lookups, authenticated with the
                // stored user and hash rather than fresh credentials.
                string resultado = wsNfse.Execute(3, usuario, senhaMD5, xml);
                nfsecomum.Log.WriteLine("RESPOSTA\r\n" + resultado);
                // The raw service reply is kept in the field so the archiving call after the catch
                // can store it under the note number.
                gsXmlPrefeitura = resultado;
                System.Xml.XmlDocument xmlRetorno = new System.Xml.XmlDocument();
                try
                {
                    xmlRetorno.LoadXml(resultado);
                }
                catch
                {
                }
                NFSeTipos.ConsultarLoteRpsResposta respLote = new NFSeTipos.ConsultarLoteRpsResposta();

                // Any INCONSISTENCIA makes the batch final with Situacao 3, and its children
                // become one E99 message.
                System.Xml.XmlNodeList inconsistencias = xmlRetorno.GetElementsByTagName("INCONSISTENCIA", "*");
                if (inconsistencias != null && inconsistencias.Count > 0)
                {
                    respLote.Situacao = 3;
                    respLote.Item = new NFSeTipos.ListaMensagemRetorno();
                    ConverteInconsistencias(inconsistencias[0], (NFSeTipos.ListaMensagemRetorno)respLote.Item);
                }
                else
                {
                    // 4 is assumed unless the STATUS check below finds the batch still being
                    // handled.
                    respLote.Situacao = 4;

                    System.Xml.XmlNodeList notas = xmlRetorno.GetElementsByTagName("STATUS", "*");
                    if (notas != null && notas.Count > 0)
                    {
                        // Only the first STATUS node is checked, case-insensitively. "LENDO" or
                        // "GRAVANDO" gives Situacao 2 with an E99 message, which makes the
                        // synchronous loop wait and query again.
                        if (notas[0].InnerText.ToUpper().Equals("LENDO") || notas[0].InnerText.ToUpper().Equals("GRAVANDO"))
                        {
                            respLote.Situacao = 2;
                            respLote.Item = new NFSeTipos.ListaMensagemRetorno();
                            ((NFSeTipos.ListaMensagemRetorno)respLote.Item).MensagemRetorno = new NFSeTipos.tcMensagemRetorno[1];
                            ((NFSeTipos.ListaMensagemRetorno)respLote.Item).MensagemRetorno[0] = new NFSeTipos.tcMensagemRetorno();
                            ((NFSeTipos.ListaMensagemRetorno)respLote.Item).MensagemRetorno[0].Codigo = "E99";
                            ((NFSeTipos.ListaMensagemRetorno)respLote.Item).MensagemRetorno[0].Mensagem = "O lote ainda não foi processado";
                        }
                    }

                    // Only a processed batch builds the note list. The list always holds a single
                    // note, even when the batch carried several RPS.
                    if (respLote.Situacao == 4)
                    {
                        // RETORNA AS NOTAS
                        NFSeTipos.ConsultarLoteRpsRespostaListaNfse consultas = new NFSeTipos.ConsultarLoteRpsRespostaListaNfse();
                        consultas.CompNfse = new NFSeTipos.tcCompNfse[1];
                        consultas.CompNfse[0] = new NFSeTipos.tcCompNfse();
                        consultas.CompNfse[0].Nfse = new NFSeTipos.tcNfse();
                        consultas.CompNfse[0].Nfse.InfNfse = new NFSeTipos.tcInfNfse();
                        // COD is taken as the note number. It is also stored in gsNumeroNota so
                        // the raw reply gets archived under it.
                        System.Xml.XmlNodeList cod = xmlRetorno.GetElementsByTagName("COD", "*");
                        if (cod != null && cod.Count > 0)
                        {
                            consultas.CompNfse[0].Nfse.InfNfse.Numero = cod[0].InnerText;
                            gsNumeroNota = consultas.CompNfse[0].Nfse.InfNfse.Numero;
                            // GRAVA COD E CODVER PARA A CONSULTA DA NOTA
                            arquivo = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + ".cod." + cod[0].InnerText;
                            // The ".cod." file, for example "12345678000199.cod.57", holds user,
                            // hash and batch number. Cancel and BeltaroConsultarNfse open it by
                            // note number, so they work only after a successful batch query.
                            if (System.IO.File.Exists(CaminhoLote(arquivo)))
                            {
                                System.IO.File.Delete(CaminhoLote(arquivo));
                            }
                            System.IO.StreamWriter sw = new System.IO.StreamWriter(CaminhoLote(arquivo));
                            sw.WriteLine(usuario);
                            sw.WriteLine(senhaMD5);
                            sw.WriteLine(envio.ConsultarLoteRpsEnvio.Protocolo);
                            sw.Close();
                        }
                        // DATA is read by position: characters 0-1 are the day, 3-4 the month, and
                        // 6 onward the year. Any other shape fails to parse.
                        System.Xml.XmlNodeList data = xmlRetorno.GetElementsByTagName("DATA", "*");
                        if (data != null && data.Count > 0)
                        {
                            DateTime dt = new DateTime();
                            System.Xml.XmlNodeList hora = xmlRetorno.GetElementsByTagName("HORA", "*");
                            // A HORA of ":  :" after trimming counts as no time, and then only the
                            // date is used.
                            if (hora != null && hora.Count > 0 && !hora[0].InnerText.Trim().Equals(":  :"))
                            {
                                // A HORA longer than 8 characters is read at positions 11, 14 and
                                // 17, which fits a full "dd/MM/yyyy HH:mm:ss" text of 19
                                // characters. Otherwise it is read as "HH:mm:ss" at positions 0, 3
                                // and 6. The length test uses the untrimmed text.
                                if (hora[0].InnerText.Length > 8)
                                {
                                    try
                                    {
                                        dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                            int.Parse(data[0].InnerText.Substring(3, 2)),
                                                            int.Parse(data[0].InnerText.Substring(0, 2)),
                                                            int.Parse(hora[0].InnerText.Substring(11, 2)),
                                                            int.Parse(hora[0].InnerText.Substring(14, 2)),
                                                            int.Parse(hora[0].InnerText.Substring(17, 2)));
                                    }
                                    catch
                                    {
                                        // A parse failure is only logged. dt keeps the default
                                        // DateTime value, which is still assigned as DataEmissao
                                        // below.
                                        nfsecomum.Log.WriteLine("ERRO: Conversão Data/Hora retorno da nota");
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                            int.Parse(data[0].InnerText.Substring(3, 2)),
                                                            int.Parse(data[0].InnerText.Substring(0, 2)),
                                                            int.Parse(hora[0].InnerText.Substring(0, 2)),
                                                            int.Parse(hora[0].InnerText.Substring(3, 2)),
                                                            int.Parse(hora[0].InnerText.Substring(6, 2)));
                                    }
                                    catch
                                    {
                                        nfsecomum.Log.WriteLine("ERRO: Conversão Data/Hora retorno da nota");
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                        int.Parse(data[0].InnerText.Substring(3, 2)),
                                                        int.Parse(data[0].InnerText.Substring(0, 2)));
                                }
                                catch
                                {
                                    nfsecomum.Log.WriteLine("ERRO: Conversão Data retorno da nota");
                                }

                            }
                            // DataEmissao is set only when DATA exists. Without DATA the note
                            // carries whatever default the type gives it.
                            consultas.CompNfse[0].Nfse.InfNfse.DataEmissao = dt;
                        }
                        consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico = new NFSeTipos.tcDeclaracaoPrestacaoServico();
                        consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new NFSeTipos.tcInfDeclaracaoPrestacaoServico();
                        // RPS identification comes from the lote file, not from the service reply,
                        // so it reflects the first RPS of the batch as sent.
                        if (numeroRPS != null)
                        {
                            consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps = new NFSeTipos.tcInfRps();
                            consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new NFSeTipos.tcIdentificacaoRps();
                            consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = numeroRPS;
                            consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = serieRPS;
                            // Subtracting 48, the code of '0', turns the first character of the
                            // stored type into its digit value. For example, "1" is code 49 and
                            // becomes 1. Only the first character is used.
                            sbyte tipo = (sbyte)tipoRPS[0];
                            tipo -= 48;
                            consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = tipo;
                        }
                        // The RPS element of the reply fills CodigoVerificacao, not the RPS
                        // number.
                        System.Xml.XmlNodeList rps = xmlRetorno.GetElementsByTagName("RPS", "*");
                        if (rps != null && rps.Count > 0)
                        {
                            consultas.CompNfse[0].Nfse.InfNfse.CodigoVerificacao = rps[0].InnerText;
                        }
                        // Both fields are set to 2 regardless of what the original RPS declared,
                        // because the reply does not carry them.
                        consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = 2;
                        consultas.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = 2;
                        respLote.Item = consultas;
                    }
                }
                // Preenche XML no buffer
                System.IO.Stream myStream = new System.IO.MemoryStream(512000);
                // Serialized with the same buffer technique. The text produced here is what
                // BeltaroEnviarLoteRpsSincrono scans for "<Situacao>".
                System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(NFSeTipos.ConsultarLoteRpsResposta));
                mySerializer.Serialize(myStream, respLote);
                myStream.Seek(0, System.IO.SeekOrigin.Begin);
                byte[] buffer = new byte[myStream.Length];
                myStream.Read(buffer, 0, (int)myStream.Length);
                resposta = System.Text.Encoding.UTF8.GetString(buffer);
            }
            catch (Exception e)
            {
                // Any failure in the block, such as a missing lote file, a network error or a bad
                // RPS type, becomes Situacao 3 with code E99. The synchronous loop treats that as
                // final.
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao>";
                resposta += "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + e.Message + "</Mensagem></MensagemRetorno></ListaMensagemRetorno>";
                resposta += "</ConsultarLoteRpsResposta>";
            }
            // This check is outside the try. If a note number was set before a later exception,
            // the raw reply is still archived even though an error response is returned.
            if (gsNumeroNota != "")
            {
                nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
            }
        }

        /// <summary>
        /// Cancela a NFS-e
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        public void BeltaroCancelarNfse(NFSeTipos.BeltaroCancelarNfseEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_assesorpublico2 BeltaroCancelarNfse " + VERSAO);
            // Cleared so that the archive call at the end runs only after a successful
            // cancellation in this call.
            gsNumeroNota = "";
            // Numbers longer than 11 characters lose their first 4 characters and any leading
            // zeros. For example, "123400000057" becomes "57", matching the COD key written by the
            // batch query. Numbers of 11 characters or fewer are used as given.
            String nNota = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            if (nNota.Trim().Length > 11)
                nNota = long.Parse(nNota.Substring(4)).ToString();
            // This method has no try block, so a missing ".cod." file, a bad number or a network
            // error propagates to the caller instead of producing an error response.
            string arquivo = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item + ".cod." + nNota;

            System.IO.StreamReader sr = new System.IO.StreamReader(CaminhoLote(arquivo));
            string usuario = sr.ReadLine();
            string senhaMD5 = sr.ReadLine();
            // The third line of the ".cod." file is the batch number, written there by
            // BeltaroConsultarLoteRps from the query's Protocolo.
            string lote = sr.ReadLine();
            sr.Close();
            string inscricaoMunicipal;
            // As in the other operations, a non-null configured registration wins over the one in
            // the request.
            if (Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "InscricaoMunicipal") != null)
            {
                inscricaoMunicipal = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "InscricaoMunicipal");
            }
            else
            {
                inscricaoMunicipal = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            }
            // The batch number fills both LOTE and SEQUENCIA. This matches the send, which set
            // every note's SEQUENCIA to the batch number.
            string xml = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><NFSE><IDENTIFICACAO><INSCRICAO>" + inscricaoMunicipal + "</INSCRICAO><LOTE>" + lote + "</LOTE><SEQUENCIA>" + lote + "</SEQUENCIA></IDENTIFICACAO></NFSE>";
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xml);
            proxy_assessorpublico2.Nfse wsNfse = new proxy_assessorpublico2.Nfse();
            wsNfse.Url = url;
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Ssl3 |
                System.Net.SecurityProtocolType.Tls |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12;
            if(url.StartsWith("https"))
                wsNfse.ClientCertificates.Add(certificado); //produção certificado da secretaria de fazenda do RS
            // Operation code 2 is the cancellation, and the raw reply is kept for archiving.
            string resultado = wsNfse.Execute(2, usuario, senhaMD5, xml);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + resultado);
            gsXmlPrefeitura = resultado;
            System.Xml.XmlDocument xmlRetorno = new System.Xml.XmlDocument();
            try
            {
                xmlRetorno.LoadXml(resultado);
            }
            catch
            {
            }
            NFSeTipos.CancelarNfseResposta respCancel = new NFSeTipos.CancelarNfseResposta();

            // Inconsistencies are checked first, so a reply with both INCONSISTENCIA and the word
            // SUCESSO is reported as an error.
            System.Xml.XmlNodeList inconsistencias = xmlRetorno.GetElementsByTagName("INCONSISTENCIA", "*");
            if (inconsistencias != null && inconsistencias.Count > 0)
            {
                respCancel.Item = new NFSeTipos.ListaMensagemRetorno();
                ConverteInconsistencias(inconsistencias[0], (NFSeTipos.ListaMensagemRetorno)respCancel.Item);
            }
            else
            {
                // Success is any occurrence of "SUCESSO" in the upper-cased reply. An unparseable
                // reply leaves an empty document and falls to the error branch.
                if (xmlRetorno.OuterXml.ToUpper().Contains("SUCESSO"))
                {
                    NFSeTipos.RetCancelamento retCancel = new NFSeTipos.RetCancelamento();
                    retCancel.NfseCancelamento = new NFSeTipos.tcCancelamentoNfse[1];
                    retCancel.NfseCancelamento[0] = new NFSeTipos.tcCancelamentoNfse();
                    // Version "2.00" is fixed here. The confirmation echoes the caller's own
                    // Pedido, and its time is the local clock rather than a value from the
                    // service.
                    retCancel.NfseCancelamento[0].versao = "2.00";
                    retCancel.NfseCancelamento[0].Confirmacao = new NFSeTipos.tcConfirmacaoCancelamento();
                    retCancel.NfseCancelamento[0].Confirmacao.DataHora = DateTime.Now;
                    retCancel.NfseCancelamento[0].Confirmacao.Pedido = envio.CancelarNfseEnvio.Pedido;
                    respCancel.Item = retCancel;
                    // The archive key is the number exactly as the caller sent it, not the
                    // shortened form used for the file name.
                    gsNumeroNota = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;

                }
                else
                {
                    // The first NOTA node's text becomes the message. Without one, a generic
                    // cancellation error is used, always with code E99.
                    System.Xml.XmlNodeList notas = xmlRetorno.GetElementsByTagName("NOTA", "*");
                    respCancel.Item = new NFSeTipos.ListaMensagemRetorno();
                    ((NFSeTipos.ListaMensagemRetorno)respCancel.Item).MensagemRetorno = new NFSeTipos.tcMensagemRetorno[1];
                    ((NFSeTipos.ListaMensagemRetorno)respCancel.Item).MensagemRetorno[0] = new NFSeTipos.tcMensagemRetorno();
                    ((NFSeTipos.ListaMensagemRetorno)respCancel.Item).MensagemRetorno[0].Codigo = "E99";
                    if (notas != null && notas.Count > 0)
                        ((NFSeTipos.ListaMensagemRetorno)respCancel.Item).MensagemRetorno[0].Mensagem = notas[0].InnerText;
                    else
                        ((NFSeTipos.ListaMensagemRetorno)respCancel.Item).MensagemRetorno[0].Mensagem = "ERRO NO CANCELAMENTO";
                }
            }
            // Preenche XML no buffer
            System.IO.Stream myStream = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(NFSeTipos.CancelarNfseResposta));
            mySerializer.Serialize(myStream, respCancel);
            myStream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] buffer = new byte[myStream.Length];
            myStream.Read(buffer, 0, (int)myStream.Length);
            resposta = System.Text.Encoding.UTF8.GetString(buffer);
            // The raw reply is archived only after success, because only that branch sets the
            // number.
            if (gsNumeroNota != "")
            {
                nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraCancelamento(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
            }
        }

        /// <summary>
        /// Verifica a autenticidade da NFS-e
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        public void BeltaroConsultarNfse(NFSeTipos.BeltaroConsultarNfseEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_assesorpublico2 BeltaroConsultarNfse " + VERSAO);
            // Cleared so that archiving happens only when this call built a note response.
            gsNumeroNota = "";
            try
            {
                // Only the start of the range is used, with the same shortening as cancel. For
                // example, "123400000057" becomes "57" for the ".cod." file name.
                String nNota = envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
                if (nNota.Trim().Length > 11)
                    nNota = long.Parse(nNota.Substring(4)).ToString();
                string arquivo = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item + ".cod." + nNota;

                System.IO.StreamReader sr = new System.IO.StreamReader(CaminhoLote(arquivo));
                string usuario = sr.ReadLine();
                string senhaMD5 = sr.ReadLine();
                string lote = sr.ReadLine();
                sr.Close();
                string inscricaoMunicipal;
                // Without a configured registration, this method sends the CPF/CNPJ itself as
                // INSCRICAO, unlike the other operations, which fall back to the request's
                // registration field.
                if (Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "InscricaoMunicipal") != null)
                {
                    inscricaoMunicipal = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "InscricaoMunicipal");
                }
                else
                {
                    inscricaoMunicipal = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
                }
                // The note is looked up through its batch. The service receives the same query as
                // BeltaroConsultarLoteRps, and date and verification code come from that batch
                // reply.
                string xml = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><NFSE><IDENTIFICACAO><INSCRICAO>" + inscricaoMunicipal  + "</INSCRICAO><LOTE>" + lote + "</LOTE></IDENTIFICACAO></NFSE>";
                nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xml);
                proxy_assessorpublico2.Nfse wsNfse = new proxy_assessorpublico2.Nfse();
                wsNfse.Url = url;
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Ssl3 |
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;
                if(url.StartsWith("https"))
                    wsNfse.ClientCertificates.Add(certificado);
                string resultado = wsNfse.Execute(3, usuario, senhaMD5, xml);
                nfsecomum.Log.WriteLine("RESPOSTA\r\n" + resultado);
                gsXmlPrefeitura = resultado;
                System.Xml.XmlDocument xmlRetorno = new System.Xml.XmlDocument();
                try
                {
                    xmlRetorno.LoadXml(resultado);
                }
                catch
                {
                }
                // The response type here wraps a list of notes, but at most one note is ever
                // filled in.
                NFSeTipos.ConsultarNfseFaixaResposta respLote = new NFSeTipos.ConsultarNfseFaixaResposta();

                System.Xml.XmlNodeList inconsistencias = xmlRetorno.GetElementsByTagName("INCONSISTENCIA", "*");
                if (inconsistencias != null && inconsistencias.Count > 0)
                {
                    respLote.Item = new NFSeTipos.ListaMensagemRetorno();
                    ConverteInconsistencias(inconsistencias[0], (NFSeTipos.ListaMensagemRetorno)respLote.Item);
                }
                else
                {
                    // RETORNA AS NOTAS
                    NFSeTipos.ConsultarNfseFaixaRespostaListaNfse consultas = new NFSeTipos.ConsultarNfseFaixaRespostaListaNfse();
                    consultas.CompNfse = new NFSeTipos.tcCompNfse[1];
                    consultas.CompNfse[0] = new NFSeTipos.tcCompNfse();
                    consultas.CompNfse[0].Nfse = new NFSeTipos.tcNfse();
                    consultas.CompNfse[0].Nfse.InfNfse = new NFSeTipos.tcInfNfse();
                    // The note number echoes the caller's requested start value, not the COD in
                    // the reply. It is also the key used for archiving.
                    consultas.CompNfse[0].Nfse.InfNfse.Numero = envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
                    gsNumeroNota = consultas.CompNfse[0].Nfse.InfNfse.Numero;

                    // Date and time are parsed by the same positional rules as in
                    // BeltaroConsultarLoteRps: day 0-1, month 3-4, year from 6, and time at
                    // 11/14/17 or 0/3/6.
                    System.Xml.XmlNodeList data = xmlRetorno.GetElementsByTagName("DATA", "*");
                    if (data != null && data.Count > 0)
                    {
                        DateTime dt = new DateTime();
                        System.Xml.XmlNodeList hora = xmlRetorno.GetElementsByTagName("HORA", "*");
                        if (hora != null && hora.Count > 0 && !hora[0].InnerText.Trim().Equals(":  :"))
                        {
                            if (hora[0].InnerText.Length > 8)
                            {
                                try
                                {
                                    dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                        int.Parse(data[0].InnerText.Substring(3, 2)),
                                                        int.Parse(data[0].InnerText.Substring(0, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(11, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(14, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(17, 2)));
                                }
                                catch
                                {
                                    // A failed conversion only logs. The default DateTime still
                                    // becomes DataEmissao.
                                    nfsecomum.Log.WriteLine("ERRO: Conversão Data/Hora retorno da nota");
                                }
                            }
                            else
                            {
                                try
                                {
                                    dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                        int.Parse(data[0].InnerText.Substring(3, 2)),
                                                        int.Parse(data[0].InnerText.Substring(0, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(0, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(3, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(6, 2)));
                                }
                                catch
                                {
                                    nfsecomum.Log.WriteLine("ERRO: Conversão Data/Hora retorno da nota");
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                    int.Parse(data[0].InnerText.Substring(3, 2)),
                                                    int.Parse(data[0].InnerText.Substring(0, 2)));
                            }
                            catch
                            {
                                nfsecomum.Log.WriteLine("ERRO: Conversão Data retorno da nota");
                            }
                        }
                        consultas.CompNfse[0].Nfse.InfNfse.DataEmissao = dt;
                    }
                    // RPS from the reply becomes the verification code, as in the batch query.
                    System.Xml.XmlNodeList rps = xmlRetorno.GetElementsByTagName("RPS", "*");
                    if (rps != null && rps.Count > 0)
                    {
                        consultas.CompNfse[0].Nfse.InfNfse.CodigoVerificacao = rps[0].InnerText;
                    }
                    respLote.Item = consultas;
                }
                // Preenche XML no buffer
                System.IO.Stream myStream = new System.IO.MemoryStream(512000);
                System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(NFSeTipos.ConsultarNfseFaixaResposta));
                mySerializer.Serialize(myStream, respLote);
                myStream.Seek(0, System.IO.SeekOrigin.Begin);
                byte[] buffer = new byte[myStream.Length];
                myStream.Read(buffer, 0, (int)myStream.Length);
                resposta = System.Text.Encoding.UTF8.GetString(buffer);
                // Unlike the batch query, archiving sits inside the try, so an exception skips it.
                if (gsNumeroNota != "")
                {
                    nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing ".cod." file for a note that was never queried
                // through its batch, becomes a single E99 message.
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                resposta += "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + e.Message + "</Mensagem></MensagemRetorno></ListaMensagemRetorno>";
                resposta += "</ConsultarNfseFaixaResposta>";
            }
        }

        /// <summary>
        /// Consulta de nota através do número do RPS
        /// </summary>
        /// <param name="envio">Objeto do tipo template a ser enviado.</param>
        /// <param name="url">url que sera utilizada para enviar.</param>
        /// <param name="certificado">certificado que sera utilizado para envio.</param>
        /// <param name="resposta">resposta do envio.</param>
        public void BeltaroConsultarNfseRps(NFSeTipos.BeltaroConsultarNfseRpsEnvio envio, string url,
            X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_assesorpublico2 BeltaroConsultarNfseRps " + VERSAO);
            // Cleared so that only a COD found in this call's reply triggers archiving.
            gsNumeroNota = "";
            try
            {
                // Rebuilds the second file name written by the send. long.Parse drops leading
                // zeros, so "000123" and "123" open the same file, while series and type must
                // match exactly.
                string arquivo = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." +
                    long.Parse(envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero).ToString() + "." +
                    envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "." +
                    envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo.ToString();
                System.IO.StreamReader sr = new System.IO.StreamReader(CaminhoLote(arquivo));
                string usuario = sr.ReadLine();
                string senhaMD5 = sr.ReadLine();
                // The third line of this file is the batch number, which the query sends as LOTE.
                string lote = sr.ReadLine();
                sr.Close();
                string inscricaoMunicipal;
                if (Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "InscricaoMunicipal") != null)
                {
                    inscricaoMunicipal = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "InscricaoMunicipal");
                }
                else
                {
                    inscricaoMunicipal = envio.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
                }
                // Again only the registration and batch number are sent. A batch with several RPS
                // returns whatever note data the service puts first, not necessarily this RPS.
                string xml = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><NFSE><IDENTIFICACAO><INSCRICAO>" + inscricaoMunicipal  + "</INSCRICAO><LOTE>" + lote + "</LOTE></IDENTIFICACAO></NFSE>";
                nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xml);
                proxy_assessorpublico2.Nfse wsNfse = new proxy_assessorpublico2.Nfse();
                wsNfse.Url = url;
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Ssl3 |
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;
                if(url.StartsWith("https"))
                    wsNfse.ClientCertificates.Add(certificado);
                // Operation code 3, the same query used by the other lookups.
                string resultado = wsNfse.Execute(3, usuario, senhaMD5, xml);
                nfsecomum.Log.WriteLine("RESPOSTA\r\n" + resultado);
                gsXmlPrefeitura = resultado;
                System.Xml.XmlDocument xmlRetorno = new System.Xml.XmlDocument();
                try
                {
                    xmlRetorno.LoadXml(resultado);
                }
                catch
                {
                }
                NFSeTipos.ConsultarNfseRpsResposta respLote = new NFSeTipos.ConsultarNfseRpsResposta();

                System.Xml.XmlNodeList inconsistencias = xmlRetorno.GetElementsByTagName("INCONSISTENCIA", "*");
                if (inconsistencias != null && inconsistencias.Count > 0)
                {
                    respLote.Item = new NFSeTipos.ListaMensagemRetorno();
                    ConverteInconsistencias(inconsistencias[0], (NFSeTipos.ListaMensagemRetorno)respLote.Item);
                }
                else
                {
                    // RETORNA AS NOTAS
                    respLote.Item = new NFSeTipos.tcCompNfse();

                    ((NFSeTipos.tcCompNfse)respLote.Item).Nfse = new NFSeTipos.tcNfse();
                    ((NFSeTipos.tcCompNfse)respLote.Item).Nfse.InfNfse = new NFSeTipos.tcInfNfse();
                    // Here the note number comes from COD in the reply, and it is also the archive
                    // key.
                    System.Xml.XmlNodeList cod = xmlRetorno.GetElementsByTagName("COD", "*");
                    if (cod != null && cod.Count > 0)
                    {
                        ((NFSeTipos.tcCompNfse)respLote.Item).Nfse.InfNfse.Numero = cod[0].InnerText;
                        gsNumeroNota = cod[0].InnerText;
                    }
                    // Same positional date and time parsing as the other lookups. On failure the
                    // default DateTime is used.
                    System.Xml.XmlNodeList data = xmlRetorno.GetElementsByTagName("DATA", "*");
                    if (data != null && data.Count > 0)
                    {
                        DateTime dt = new DateTime();
                        System.Xml.XmlNodeList hora = xmlRetorno.GetElementsByTagName("HORA", "*");
                        if (hora != null && hora.Count > 0 && !hora[0].InnerText.Trim().Equals(":  :"))
                        {
                            if (hora[0].InnerText.Length > 8)
                            {
                                try
                                {
                                    dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                        int.Parse(data[0].InnerText.Substring(3, 2)),
                                                        int.Parse(data[0].InnerText.Substring(0, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(11, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(14, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(17, 2)));
                                }
                                catch
                                {
                                    nfsecomum.Log.WriteLine("ERRO: Conversão Data/Hora retorno da nota");
                                }
                            }
                            else
                            {
                                try
                                {
                                    dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                        int.Parse(data[0].InnerText.Substring(3, 2)),
                                                        int.Parse(data[0].InnerText.Substring(0, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(0, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(3, 2)),
                                                        int.Parse(hora[0].InnerText.Substring(6, 2)));
                                }
                                catch
                                {
                                    nfsecomum.Log.WriteLine("ERRO: Conversão Data/Hora retorno da nota");
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                dt = new DateTime(int.Parse(data[0].InnerText.Substring(6)),
                                                    int.Parse(data[0].InnerText.Substring(3, 2)),
                                                    int.Parse(data[0].InnerText.Substring(0, 2)));
                            }
                            catch
                            {
                                nfsecomum.Log.WriteLine("ERRO: Conversão Data retorno da nota");
                            }
                        }
                        ((NFSeTipos.tcCompNfse)respLote.Item).Nfse.InfNfse.DataEmissao = dt;
                    }
                    // The reply's RPS element fills CodigoVerificacao.
                    System.Xml.XmlNodeList rps = xmlRetorno.GetElementsByTagName("RPS", "*");
                    if (rps != null && rps.Count > 0)
                    {
                        ((NFSeTipos.tcCompNfse)respLote.Item).Nfse.InfNfse.CodigoVerificacao = rps[0].InnerText;
                    }
                }
                // Preenche XML no buffer
                System.IO.Stream myStream = new System.IO.MemoryStream(512000);
                System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(NFSeTipos.ConsultarNfseRpsResposta));
                mySerializer.Serialize(myStream, respLote);
                myStream.Seek(0, System.IO.SeekOrigin.Begin);
                byte[] buffer = new byte[myStream.Length];
                myStream.Read(buffer, 0, (int)myStream.Length);
                resposta = System.Text.Encoding.UTF8.GetString(buffer);
                if (gsNumeroNota != "")
                {
                    nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                }
            }
            catch (Exception e)
            {
                // Any exception becomes an E99 message in this operation's root element.
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                resposta += "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + e.Message + "</Mensagem></MensagemRetorno></ListaMensagemRetorno>";
                resposta += "</ConsultarNfseRpsResposta>";
            }
        }

        // --------------------------------------------------------------------------------
        // Conversões para o formato do integrador beltaro
        // --------------------------------------------------------------------------------

        /// <summary>
        /// Indica se o envio deve ser tentado novamente em caso de falha de conexão.
        /// </summary>
        private bool reenvio = true;

        /// <summary>
        /// Converte o envio do lote no formato do integrador para o formato do fornecedor.
        /// </summary>
        /// <param name="orig">Lote de RPS no formato do integrador.</param>
        /// <param name="envio">Dados complementares do envio.</param>
        /// <returns>Lote no formato do fornecedor.</returns>
        private Prefeitura.NFSE ConverteEnviarLoteRpsEnvio(NFSeTipos.EnviarLoteRpsEnvio orig, NFSeTipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            // Read once per batch. "sim" in any letter case later switches on the prefix split for
            // every tomador address in the batch.
            string formataEnderecoTomador = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "FormataEnderecoTomador");

            Prefeitura.NFSE nfse = new Prefeitura.NFSE();
            // The array is sized by QuantidadeRps, and every loop below indexes ListaRps up to
            // that count, so QuantidadeRps must not exceed the list's length.
            nfse.NOTAS = new Prefeitura.NFSENOTA[orig.LoteRps.QuantidadeRps];
            for (int y = 0; y < orig.LoteRps.QuantidadeRps; y++)
            {
                nfse.NOTAS[y] = new Prefeitura.NFSENOTA();
                // Every note carries the batch number as LOTE, and the loop below also sets it as
                // SEQUENCIA.
                nfse.NOTAS[y].LOTE = orig.LoteRps.NumeroLote;
            }
            nfse.IDENTIFICACAO = new Prefeitura.NFSEIDENTIFICACAO();
            // Competence month and year come from the first RPS only and are written without
            // padding. For example, month 3 is written as "3".
            nfse.IDENTIFICACAO.VERSAO = "1.00";
            nfse.IDENTIFICACAO.MESCOMP = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Competencia.Month.ToString();
            nfse.IDENTIFICACAO.ANOCOMP = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Competencia.Year.ToString();
            string inscricaoMunicipal;
            if (Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "InscricaoMunicipal") != null)
            {
                inscricaoMunicipal = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "InscricaoMunicipal");
            }
            else
            {
                inscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
            }
            nfse.IDENTIFICACAO.INSCRICAO = inscricaoMunicipal;
            for (int y = 0; y < orig.LoteRps.QuantidadeRps; y++)
            {
                NFSeTipos.tcInfRps rps = orig.LoteRps.ListaRps[y].InfDeclaracaoPrestacaoServico.Rps;
                NFSeTipos.tcInfDeclaracaoPrestacaoServico ds = orig.LoteRps.ListaRps[y].InfDeclaracaoPrestacaoServico;
                NFSeTipos.tcDadosServico servico = ds.Servico;
                NFSeTipos.tcValoresDeclaracaoServico valores = servico.Valores;

                // SEQUENCIA equals the batch number for every note. Cancellation later sends the
                // stored batch number in this same tag.
                nfse.NOTAS[y].SEQUENCIA = orig.LoteRps.NumeroLote;
                // In these custom formats, '/' and ':' are replaced by the current culture's date
                // and time separators, and "HH" gives a 24-hour clock.
                nfse.NOTAS[y].DATAEMISSAO = rps.DataEmissao.ToString("dd/MM/yyyy");
                nfse.NOTAS[y].HORAEMISSAO = rps.DataEmissao.ToString("HH:mm:ss");
                // LOCAL defaults to "D" and becomes "F" only when the lote complement carries the
                // provider's address and its municipality code differs from the service's.
                nfse.NOTAS[y].LOCAL = "D";
                if (envio.ComplementoLote != null && envio.ComplementoLote.DadosPrestador != null &&
                    envio.ComplementoLote.DadosPrestador.Endereco != null)
                {
                    if (servico.CodigoMunicipio != envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio)
                        nfse.NOTAS[y].LOCAL = "F";
                }
                // With OptanteSimplesNacional 2, SITUACAO is "2" only when the configurator value
                // equals lowercase "sim" exactly. Otherwise, optante 1 gives "5" and everything
                // else gives "1".
                string tagSituNorm = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "SimplesNacionalSituacao2");
                if (ds.OptanteSimplesNacional == 2 && tagSituNorm.Equals("sim"))
                {
                    nfse.NOTAS[y].SITUACAO = "2";
                }
                else
                {
                    if (ds.OptanteSimplesNacional == 1)
                        nfse.NOTAS[y].SITUACAO = "5";
                    else
                        nfse.NOTAS[y].SITUACAO = "1";
                }
                // ISS counts as retained only when IssRetido is 1. Any other value writes "N" and
                // a zero RETENCAO below.
                nfse.NOTAS[y].RETIDO = servico.IssRetido == 1 ? "S" : "N";
                nfse.NOTAS[y].ATIVIDADE = servico.CodigoTributacaoMunicipio;

                // The format keeps at least one integer digit and exactly two rounded decimals,
                // with no group separators. Replace turns a culture's comma into a dot, so 2.5
                // becomes "2.50" in any culture.
                nfse.NOTAS[y].ALIQUOTAAPLICADA = servico.Valores.Aliquota.ToString("###########0.00").Replace(",", ".");
                nfse.NOTAS[y].DEDUCAO = "0.00";
                nfse.NOTAS[y].IMPOSTO = valores.ValorIss.ToString("###########0.00").Replace(",", ".");
                nfse.NOTAS[y].RETENCAO = servico.IssRetido == 1 ? valores.ValorIss.ToString("###########0.00").Replace(",", ".") : "0.00";
                // Observations are matched to the RPS by position y in ComplementoRps, not by RPS
                // number. A missing one becomes an empty string.
                if (envio.ComplementoRps != null && envio.ComplementoRps.Length > y)
                {
                    nfse.NOTAS[y].OBSERVACAO = envio.ComplementoRps[y].Observacao;
                }
                if (nfse.NOTAS[y].OBSERVACAO == null) nfse.NOTAS[y].OBSERVACAO = "";

                // Sem o endereco do prestador no complemento do lote o servico e do municipio dele (LOCAL "D").
                int codMunicipioPrestador = nfse.NOTAS[y].LOCAL == "F" ? envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio : ds.Servico.CodigoMunicipio;
                // When LOCAL is "D", the provider code is set to the service code, so the two are
                // equal and the out-of-town block below is skipped. When LOCAL is "F", they
                // differ, so that block runs exactly for "F" notes.
                int codMunicipioServico = ds.Servico.CodigoMunicipio;

                //>>>>> TOMADOR
                if(ds.Tomador != null)
                {
                    // CPFCNPJ is filled only when both the identification and its CpfCnpj exist,
                    // and otherwise it stays unset.
                    if (ds.Tomador.IdentificacaoTomador != null)
                        if (ds.Tomador.IdentificacaoTomador.CpfCnpj != null)
                            nfse.NOTAS[y].CPFCNPJ = ds.Tomador.IdentificacaoTomador.CpfCnpj.Item;

                    if(codMunicipioServico != codMunicipioPrestador)
                    {
                        // For out-of-town services, UF comes from the tomador's address, which
                        // must exist here. The municipality code is the service's own.
                        nfse.NOTAS[y].UFFORA = ds.Tomador.Endereco.Uf;
                        nfse.NOTAS[y].MUNICIPIOFORA = ds.Servico.CodigoMunicipio.ToString();
                        
                        // The country defaults to "Brasil". A complement named exactly "NomePais"
                        // overrides it, and when several are present the last one wins.
                        string paisFora = "Brasil";
                        if(envio.ComplementoRps != null && envio.ComplementoRps.Length > y && envio.ComplementoRps[y].Complemento != null)
                        {
                            for (int z = 0; z < envio.ComplementoRps[y].Complemento.Length; z++)
                            {
                                if (envio.ComplementoRps[y].Complemento[z].Nome == "NomePais")
                                {
                                    paisFora = envio.ComplementoRps[y].Complemento[z].Valor;
                                }
                            }
                        }
                        nfse.NOTAS[y].PAISFORA = paisFora;
                    }

                    if (envio.ComplementoRps != null && envio.ComplementoRps.Length > y && envio.ComplementoRps[y].InscricaoEstadualTomador != null)
                    {
                        // The state registration is copied as given. When the provider's
                        // "CompletaIE" setting is "SIM" in any case, zeros are added on the left
                        // up to 15 characters. For example, "12345" becomes "000000000012345".
                        nfse.NOTAS[y].RGIE = envio.ComplementoRps[y].InscricaoEstadualTomador;
                        string completaZeroIE = Funcoes.FunGenericas.BuscaComplementosConfigurador(ds.Prestador.CpfCnpj.Item, "CompletaIE");
                        if (completaZeroIE.ToUpper().Equals("SIM"))
                        {
                            while (nfse.NOTAS[y].RGIE.Length < 15)
                            {
                                nfse.NOTAS[y].RGIE = "0" + nfse.NOTAS[y].RGIE;
                            }
                        }
                    }

                    // The service receives the tomador's legal name as both name and trade name.
                    nfse.NOTAS[y].NOMERAZAO = ds.Tomador.RazaoSocial;
                    nfse.NOTAS[y].NOMEFANTASIA = ds.Tomador.RazaoSocial;
                    if(ds.Tomador.Endereco != null)
                    {
                        // Address fields are copied as given, with a null complement turned into
                        // an empty string. PREFIXO starts as "RUA" with the whole street text as
                        // LOGRADOURO unless the split below applies.
                        nfse.NOTAS[y].MUNICIPIO = ds.Tomador.Endereco.CodigoMunicipio.ToString();
                        nfse.NOTAS[y].BAIRRO = ds.Tomador.Endereco.Bairro;
                        nfse.NOTAS[y].CEP = ds.Tomador.Endereco.Cep;
                        nfse.NOTAS[y].PREFIXO = "RUA";
                        nfse.NOTAS[y].LOGRADOURO = ds.Tomador.Endereco.Endereco;
                        nfse.NOTAS[y].COMPLEMENTO = ds.Tomador.Endereco.Complemento != null ? ds.Tomador.Endereco.Complemento : "";
                        nfse.NOTAS[y].NUMERO = ds.Tomador.Endereco.Numero;
                        // When enabled and the street text exists, FormataEnderecoEPrefixoTomador
                        // replaces both fields, and the result is logged.
                        if (formataEnderecoTomador.Equals("sim", StringComparison.OrdinalIgnoreCase) && ds.Tomador.Endereco.Endereco != null)
                        {
                            EnderecoTomador enderecoTomador = FormataEnderecoEPrefixoTomador(ds.Tomador.Endereco.Endereco);
                            nfse.NOTAS[y].PREFIXO = enderecoTomador.Prefixo;
                            nfse.NOTAS[y].LOGRADOURO = enderecoTomador.Logradouro;
                            nfsecomum.Log.WriteLine(enderecoTomador.ToString());
                        }
                    }
                }
                //<<<<<< TOMADOR
                
                nfse.NOTAS[y].PIS = valores.ValorPis.ToString("###########0.00").Replace(",", ".");
                // Each RET flag is "S" whenever its tax value is positive, independent of any
                // retention indicator in the request.
                nfse.NOTAS[y].RETPIS = RetornaValorTagRET(valores.ValorPis);
                nfse.NOTAS[y].COFINS = valores.ValorCofins.ToString("###########0.00").Replace(",", ".");
                nfse.NOTAS[y].RETCOFINS = RetornaValorTagRET(valores.ValorCofins);
                nfse.NOTAS[y].INSS = valores.ValorInss.ToString("###########0.00").Replace(",", ".");
                nfse.NOTAS[y].RETINSS = RetornaValorTagRET(valores.ValorInss);
                nfse.NOTAS[y].IR = valores.ValorIr.ToString("###########0.00").Replace(",", ".");
                nfse.NOTAS[y].RETIR = RetornaValorTagRET(valores.ValorIr);
                nfse.NOTAS[y].CSLL = valores.ValorCsll.ToString("###########0.00").Replace(",", ".");
                nfse.NOTAS[y].RETCSLL = RetornaValorTagRET(valores.ValorCsll);
                // Every note is marked as inside the country, even when PAISFORA holds another
                // country name.
                nfse.NOTAS[y].DENTROPAIS = "S";

                // SE INDITIF EXIBE OS ITENS DE SERVIÇO
                if (envio.ComplementoServicos != null)
                {
                    // Service items are linked to this RPS by matching IdentificacaoRps.Numero
                    // with ComplementoRps[y]. Whenever ComplementoServicos is present,
                    // ComplementoRps must therefore have an entry at position y.
                    int qts = 0;
                    for (int x = 0; x < envio.ComplementoServicos.Length; x++)
                    {
                        if (envio.ComplementoServicos[x].IdentificacaoRps.Numero ==
                            envio.ComplementoRps[y].IdentificacaoRps.Numero)
                            qts++;
                    }
                    // The first pass counts matches so the array gets the exact size. The second
                    // pass fills it in the same order, with indiceServico running from 0 to qts -
                    // 1.
                    if (qts > 0)
                    {
                        nfse.NOTAS[y].SERVICOS = new Prefeitura.NFSENOTASERVICO[qts];
                        int indiceServico = 0;
                        for (int x = 0; x < envio.ComplementoServicos.Length; x++)
                        {
                            if (envio.ComplementoServicos[x].IdentificacaoRps.Numero ==
                                envio.ComplementoRps[y].IdentificacaoRps.Numero)
                            {
                                nfse.NOTAS[y].SERVICOS[indiceServico] = new Prefeitura.NFSENOTASERVICO();
                                nfse.NOTAS[y].SERVICOS[indiceServico].DESCRICAO = envio.ComplementoServicos[x].Servico.Discriminacao;
                                // The unit value keeps two decimals. Quantity keeps two decimals
                                // when "FormataTagQuantidade" is "sim" in any case and four
                                // otherwise, so 3 becomes "3.00" or "3.0000".
                                nfse.NOTAS[y].SERVICOS[indiceServico].VALORUNIT = envio.ComplementoServicos[x].ValorUnitario.ToString("#########0.00").Replace(",", ".");
                                string formataTagQuantidade = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "FormataTagQuantidade");
                                if (!string.IsNullOrEmpty(formataTagQuantidade) && formataTagQuantidade.Equals("sim", StringComparison.OrdinalIgnoreCase))
                                    nfse.NOTAS[y].SERVICOS[indiceServico].QUANTIDADE = envio.ComplementoServicos[x].Quantidade.ToString("######0.00").Replace(",", ".");
                                else
                                    nfse.NOTAS[y].SERVICOS[indiceServico].QUANTIDADE = envio.ComplementoServicos[x].Quantidade.ToString("######0.0000").Replace(",", ".");
                                // The discount sent is the sum of the unconditional and
                                // conditional discounts of the item. For example, 1.5 plus 0.25 is
                                // written as "1.75".
                                nfse.NOTAS[y].SERVICOS[indiceServico].DESCONTO = (envio.ComplementoServicos[x].Servico.Valores.DescontoIncondicionado +
                                    envio.ComplementoServicos[x].Servico.Valores.DescontoCondicionado).ToString("#########0.00").Replace(",", ".");
                                indiceServico++;
                            }
                        }
                    }
                }

            }
            // The returned object is serialized by BeltaroEnviarLoteRps and becomes the XML given
            // to Execute with operation code 1.
            return nfse;
        }

        /// <summary>
        /// Retorna sempre "S" ou "N" para o campo RET* do layout PaniNet
        /// </summary>
        /// <param name="pdValor">Valor do imposto.</param>
        /// <returns>"S" se o valor for maior que zero, senão "N".</returns>
        private string RetornaValorTagRET(decimal pdValor)
        {
            // Only a strictly positive value gives "S", so zero and negative amounts both give
            // "N".
            if (pdValor > 0)
            {
                return "S";
            }
            else
            {
                return "N";
            }
        }

        /// <summary>
        /// Converte as inconsistências de retorno do fornecedor para as do integrador.
        /// </summary>
        /// <param name="inconsistencia">Nó com as inconsitências a serem convertidas.</param>
        /// <param name="lista">Retorno da lista de mensagens.</param>
        private void ConverteInconsistencias(System.Xml.XmlNode inconsistencia, NFSeTipos.ListaMensagemRetorno lista)
        {
            // All child nodes of the one INCONSISTENCIA node are merged into a single E99 message,
            // one "name:text" line each. For example, children A with "1" and B with "2" give
            // "A:1\r\nB:2\r\n". A plain text child shows as "#text".
            System.Xml.XmlNodeList lMensagens = inconsistencia.ChildNodes;
            // Without children, MensagemRetorno is left unset, and the caller's list is serialized
            // with no message.
            if (lMensagens != null && lMensagens.Count > 0)
            {
                lista.MensagemRetorno = new NFSeTipos.tcMensagemRetorno[1];
                lista.MensagemRetorno[0] = new NFSeTipos.tcMensagemRetorno();
                lista.MensagemRetorno[0].Codigo = "E99";
                lista.MensagemRetorno[0].Mensagem = "";
                for (int y = 0; y < lMensagens.Count; y++)
                {
                    lista.MensagemRetorno[0].Mensagem = lista.MensagemRetorno[0].Mensagem +
                        lMensagens[y].LocalName + ":" + lMensagens[y].InnerText + "\r\n";
                }
            }
        }

        /// <summary>
        /// Separa o prefixo do logradouro do endereço do tomador.
        /// </summary>
        /// <param name="endereco">Endereço completo do tomador.</param>
        /// <returns>Prefixo e logradouro formatados.</returns>
        public static EnderecoTomador FormataEnderecoEPrefixoTomador(string endereco)
        {
            // Maps the long form of a street type to the short code expected by the service. The
            // lookup is case-sensitive, so the first word is upper-cased before the search.
            var prefixosEnderecoTomador = new Dictionary<string, string>
            {
                { "ACESSO",        "ACES" },
                { "ALAMEDA",       "ALA"  },
                { "AVENIDA",       "AVN"  },
                { "BECO",          "BECO" },
                { "CHACARA",       "CHAC" },
                { "DISTRITO",      "DIST" },
                { "ESTRADA",       "EST"  },
                { "PRACA",         "PRC"  },
                { "RODOVIA",       "ROD"  },
                { "RUA",           "RUA"  },
                { "TRAVESSA",      "TVA"  },
                { "VIELA",         "VIEL" },
            };

            // The address is split on single spaces, so a leading space or a double space produces
            // empty parts. An empty first part matches no key.
            String[] partesEndereco = endereco.Split(' ');
            string prefixoEnderecoTomador = partesEndereco[0].ToUpper();
            string prefixo = "";
            // The remaining parts are rejoined and upper-cased. A one-word address gives an empty
            // logradouro, for example "Avenida" alone yields prefix "AVN" with nothing after it.
            string logradouro = String.Join(" ", partesEndereco, 1, partesEndereco.Length - 1).ToUpper();
            // For example, "Avenida Central 100" gives "AVN" and "CENTRAL 100". An accented
            // "Praça" upper-cases to "PRAÇA", which does not match "PRACA".
            bool prefixoEncontrado = prefixosEnderecoTomador.TryGetValue(prefixoEnderecoTomador, out prefixo);
            if (!prefixoEncontrado)
            {
                nfsecomum.Log.WriteLine("[FormataEnderecoEPrefixoTomador] - Aviso: Prefixo nao encontrado. Retornando prefixo default (RUA).");
                // For an unknown first word, the default prefix is used and the whole address is
                // kept upper-cased, first word included. For example, "Rod. Norte 5" gives "RUA"
                // and "ROD. NORTE 5".
                return new EnderecoTomador("RUA", endereco.ToUpper());
            }
            return new EnderecoTomador(prefixo, logradouro);
        }
    }

}
