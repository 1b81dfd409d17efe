// SUBSTITUTO do web service de NFS-e da prefeitura, que nao pode ser acessado aqui: um programa
// pequeno que atende, em 127.0.0.1, a mesma operacao SOAP que o proxy chama (Nfse.Execute:
// 1 envio, 2 cancelamento, 3 consulta) e faz o trabalho de verdade, guardando as notas em memoria.
// Uso: ServicoNfse.exe porta usuario senha [atraso em segundos para processar o lote]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace stubs
{
    /// <summary>
    /// Servico de NFS-e substituto: um usuario, notas guardadas por INSCRICAO e LOTE.
    /// </summary>
    public class ServicoNfse
    {
        private class Nota
        {
            public int Numero;
            public string Codigo;
            public DateTime Emissao;
            public DateTime Recebida;
            public bool Cancelada;
        }

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly string usuario;
        private readonly string senhaMD5;
        private readonly int atraso;
        private readonly Dictionary<string, List<Nota>> lotes = new Dictionary<string, List<Nota>>();
        private int ultimoNumero;

        /// <summary>
        /// Inicia o servico e atende ate o processo terminar.
        /// </summary>
        public static void Main(string[] args)
        {
            ServicoNfse servico = new ServicoNfse(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 0);
            Console.WriteLine("Servico de NFS-e substituto em http://127.0.0.1:" + args[0] + "/");
            servico.Atende();
        }

        /// <summary>
        /// Abre o servico na porta dada de 127.0.0.1.
        /// </summary>
        /// <param name="porta">Porta em 127.0.0.1.</param>
        /// <param name="usuario">Unico usuario aceito.</param>
        /// <param name="senha">Senha do usuario; o cliente manda o MD5 dela em hexadecimal.</param>
        /// <param name="atraso">Segundos ate o lote recebido ser processado.</param>
        public ServicoNfse(int porta, string usuario, string senha, int atraso)
        {
            this.usuario = usuario;
            this.senhaMD5 = string.Concat(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(senha)).Select(b => b.ToString("x2")));
            this.atraso = atraso;
            ouvinte.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            ouvinte.Start();
        }

        /// <summary>
        /// Atende as chamadas SOAP, uma por vez, enquanto o servico estiver aberto.
        /// </summary>
        public void Atende()
        {
            while (ouvinte.IsListening)
            {
                HttpListenerContext contexto;
                try { contexto = ouvinte.GetContext(); }
                catch (Exception) when (!ouvinte.IsListening) { return; }
                XmlDocument envelope = new XmlDocument();
                envelope.Load(contexto.Request.InputStream);
                Func<string, string> parametro = nome => envelope.GetElementsByTagName(nome, "*")[0].InnerText;
                string mensagem;
                lock (lotes)
                    mensagem = Executa(sbyte.Parse(parametro("Operacao")), parametro("Usuario"), parametro("Senha"), parametro("Webxml"));
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", nfse = "nfse";
                XElement resposta = new XElement(soap + "Envelope", new XElement(soap + "Body",
                    new XElement(nfse + "Nfse.ExecuteResponse", new XElement(nfse + "Mensagem", mensagem))));
                byte[] corpo = Encoding.UTF8.GetBytes(resposta.ToString(SaveOptions.DisableFormatting));
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
            }
        }

        /// <summary>
        /// Fecha o servico.
        /// </summary>
        public void Para()
        {
            ouvinte.Close();
        }

        private string Executa(sbyte operacao, string usuario, string senha, string webxml)
        {
            if (usuario != this.usuario || senha != senhaMD5)
                return Inconsistencia(new XElement("USUARIO", "Usuario ou senha invalidos"));
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(webxml.TrimStart('\uFEFF'));
            }
            catch (XmlException e)
            {
                return Inconsistencia(new XElement("WEBXML", "XML invalido: " + e.Message));
            }
            string inscricao = Campo(doc.DocumentElement, "INSCRICAO");
            if (operacao == 1)
                return Recebe(doc, inscricao);
            List<Nota> notas;
            lotes.TryGetValue(inscricao + "/" + Campo(doc.DocumentElement, "LOTE"), out notas);
            if (operacao == 3)
                return notas == null ? Inconsistencia(new XElement("LOTE", "Lote nao encontrado")) : Consulta(notas[0]);
            if (operacao == 2)
            {
                if (notas == null)
                    return "<NFSE><NOTA>Lote nao encontrado</NOTA></NFSE>";
                if (notas.All(n => n.Cancelada))
                    return "<NFSE><NOTA>Nota ja cancelada</NOTA></NFSE>";
                notas.ForEach(n => n.Cancelada = true);
                return "<NFSE><RETORNO>Cancelamento efetuado com sucesso</RETORNO></NFSE>";
            }
            return Inconsistencia(new XElement("OPERACAO", "Operacao invalida: " + operacao));
        }

        private string Recebe(XmlDocument doc, string inscricao)
        {
            List<XElement> problemas = new List<XElement>();
            if (inscricao == "")
                problemas.Add(new XElement("INSCRICAO", "Inscricao municipal nao informada"));
            XmlNodeList notas = doc.GetElementsByTagName("NOTA");
            if (notas.Count == 0)
                problemas.Add(new XElement("NOTAS", "Nenhuma nota no lote"));
            DateTime[] emissoes = new DateTime[notas.Count];
            string[] chaves = new string[notas.Count];
            for (int i = 0; i < notas.Count; i++)
            {
                foreach (string campo in new[] { "LOTE", "ATIVIDADE", "NOMERAZAO" })
                    if (Campo(notas[i], campo) == "")
                        problemas.Add(new XElement(campo, "Nota " + (i + 1) + ": campo obrigatorio"));
                if (!DateTime.TryParseExact(Campo(notas[i], "DATAEMISSAO") + " " + Campo(notas[i], "HORAEMISSAO"),
                        "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out emissoes[i]))
                    problemas.Add(new XElement("DATAEMISSAO", "Nota " + (i + 1) + ": data ou hora de emissao invalida"));
                chaves[i] = inscricao + "/" + Campo(notas[i], "LOTE");
                if (lotes.ContainsKey(chaves[i]))
                    problemas.Add(new XElement("LOTE", "Nota " + (i + 1) + ": lote ja recebido"));
            }
            if (problemas.Count > 0)
                return Inconsistencia(problemas.ToArray());

            MD5 md5 = MD5.Create();
            for (int i = 0; i < notas.Count; i++)
            {
                Nota nota = new Nota { Numero = ++ultimoNumero, Recebida = DateTime.Now, Emissao = emissoes[i] };
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(inscricao + "|" + nota.Numero + "|" + notas[i].OuterXml));
                nota.Codigo = BitConverter.ToString(hash, 0, 4).Replace("-", "");
                if (!lotes.ContainsKey(chaves[i]))
                    lotes[chaves[i]] = new List<Nota>();
                lotes[chaves[i]].Add(nota);
            }
            return "<NFSE><RETORNO>Lote recebido com " + notas.Count + " nota(s)</RETORNO></NFSE>";
        }

        private string Consulta(Nota nota)
        {
            if (DateTime.Now < nota.Recebida.AddSeconds(atraso))
                return "<NFSE><STATUS>LENDO</STATUS></NFSE>";
            return new XElement("NFSE", new XElement("NOTA",
                new XElement("STATUS", nota.Cancelada ? "CANCELADA" : "NORMAL"),
                new XElement("COD", nota.Numero),
                new XElement("DATA", nota.Emissao.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)),
                new XElement("HORA", nota.Emissao.ToString("HH:mm:ss", CultureInfo.InvariantCulture)),
                new XElement("RPS", nota.Codigo))).ToString(SaveOptions.DisableFormatting);
        }

        private static string Campo(XmlNode no, string nome)
        {
            XmlNodeList lista = ((XmlElement)no).GetElementsByTagName(nome);
            return lista.Count > 0 ? lista[0].InnerText.Trim() : "";
        }

        private static string Inconsistencia(params XElement[] problemas)
        {
            return new XElement("NFSE", new XElement("INCONSISTENCIA", problemas)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
