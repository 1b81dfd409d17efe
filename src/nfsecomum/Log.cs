using System;
using System.IO;

namespace nfsecomum
{
    /// <summary>
    /// Log do integrador: cada linha vai, com data e hora, para o arquivo de log na pasta de
    /// trabalho.
    /// </summary>
    public static class Log
    {
        // Nome do arquivo de log, na pasta de trabalho.
        private const string ARQUIVO = "integrador.log";

        private static readonly object trava = new object();

        /// <summary>
        /// Acrescenta uma linha ao log, precedida da data e hora.
        /// </summary>
        /// <param name="linha">Texto a registrar.</param>
        public static void WriteLine(string linha)
        {
            lock (trava)
            {
                File.AppendAllText(ARQUIVO, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + linha + Environment.NewLine);
            }
        }
    }
}
