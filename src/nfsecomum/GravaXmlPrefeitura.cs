using System;
using System.IO;

namespace nfsecomum
{
    /// <summary>
    /// All methods return false instead of throwing on expected failures, and log the reason, so
    /// callers only learn of a failure through the return value and the log.
    /// </summary>
    public static class GravaXmlPrefeitura
    {
        /// <summary>
        /// Salva o XML de comunicação com a solicitação de consulta de nota,
        /// Este arquivo apenas sobrescreve o arquivo já existente, pois a 
        /// consulta de notas só é realizada logo depois da solicitação de 
        /// emissão, então não é importante guardar todos os xmls, apenas 
        /// o ultimo.
        /// </summary>
        /// <param name="psCnpj">CNPJ do usuario.</param>
        /// <param name="psNumeroNota">Numero do recibo da solicitacao de 
        /// consulta do lote.</param>
        /// <param name="psXml">Xml da solicitacao da consulta da nota.</param>
        public static bool GravaXmlPrefeituraConsulta(string psCnpj,
                                                 string psNumeroNota,
                                                 string psXml)
        {
            // The file name is CNPJ plus receipt number, so a later query with the same pair
            // overwrites the earlier file instead of adding a new one.
            return GravaXmlPrefeituraDir(psCnpj, psNumeroNota, psXml, "DirXmlPrefeituraConsulta");
        }

        /// <summary>
        /// Salva o XML de comunicação com a solicitação de cancelamento de 
        /// nota.
        /// </summary>
        /// <param name="psCnpj">CNPJ do usuario.</param>
        /// <param name="psNumeroNota">Numero da nota a cancelar.</param>
        /// <param name="psXml">Xml da solicitacao do cancelamento da 
        /// nota.</param>
        public static bool GravaXmlPrefeituraCancelamento(string psCnpj,
                                                          string psNumeroNota,
                                                          string psXml)
        {
            // The "_canc" suffix keeps a cancellation file name distinct from a query file for the
            // same note number, even if both tags point to the same folder.
            return GravaXmlPrefeituraDir(psCnpj, psNumeroNota + "_canc", psXml, "DirXmlPrefeituraCancelamento");
        }

        /// <summary>
        /// Salva o XML de cancelamento ou consulta da prefeitura no diretorio configurado.
        /// </summary>
        /// <param name="psCnpj">CNPJ do usuario.</param>
        /// <param name="psNumeroNota">Numero da nota.</param>
        /// <param name="psXml">Xml da solicitacao enviada a prefeitura.</param>
        /// <param name="psTag">Tag no configurador que indica o diretorio do Xml</param>
        private static bool GravaXmlPrefeituraDir(string psCnpj,
                                                          string psNumeroNota,
                                                          string psXml,
                                                          string psTag)
        {
            Log.WriteLine("Verificando gravacao XML da prefeitura...");
            // Only blank or whitespace values are rejected here; a null argument would throw on
            // Trim rather than return false.
            if ((psCnpj.Trim() == "") || (psNumeroNota.Trim() == "") || (psXml.Trim() == ""))
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura: parametro de entrada invalido.");
                return false;
            }

            string lsDirXmlPrefeitura = "";
            try
            {
                // The folder comes from the configurator per CNPJ and tag, so each company can
                // have its own query and cancellation folders.
                lsDirXmlPrefeitura = Funcoes.FunGenericas.CarregaTagIntegrador_nfse(psCnpj, psTag).Trim();
            }
            catch (Exception Exc)
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura: erro na selecao do parametro do xml do Configurador: " + psTag + " - " + Exc.Message);
                return false;
            }

            // An empty configured folder means saving is switched off, so this returns false
            // without logging an error.
            if (lsDirXmlPrefeitura == "")    return false;

            //Cria o arquivo:
            Log.WriteLine("Gravando XML da prefeitura...");
            if (!Directory.Exists(lsDirXmlPrefeitura))
            {
                try
                {
                    // CreateDirectory also creates any missing parent folders along the path.
                    Directory.CreateDirectory(lsDirXmlPrefeitura);
                }
                catch (Exception Exc)
                {
                    Log.WriteLine("Erro na gravacao do XML da Prefeitura: Erro na criacao do diretorio \"" +
                                             lsDirXmlPrefeitura + "\": " + Exc.Message);
                    return false;
                }
            }

            // The CNPJ and note number go into the file name unchanged, so characters not allowed
            // in file names make the write below fail and return false. Example: "12345678000199"
            // and "42_canc" give "12345678000199_42_canc.xml".
            string lsNomeArquivo = lsDirXmlPrefeitura + "\\" +
                                 psCnpj + "_" + psNumeroNota + ".xml";
            try
            {

                // StreamWriter overwrites an existing file and writes UTF-8 without a byte order
                // mark, whatever encoding the XML declaration inside psXml names. The using closes
                // the file even if Write throws.
                using (StreamWriter Arquivo = new StreamWriter(lsNomeArquivo))
                    Arquivo.Write(psXml);
            }
            catch (Exception exc)
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura! Arquivo: \"" +
                                         lsNomeArquivo + "\"  -  " + exc.Message);
                return false;
            }

            Log.WriteLine("XML da prefeitura salvo com sucesso: " + lsNomeArquivo);
            return true;
        }
    }
}
