namespace nfsecomum
{
    /// <summary>
    /// Respostas comuns que o integrador da aos plug-ins.
    /// </summary>
    public static class Rotinas
    {
        /// <summary>
        /// Resposta da consulta do lote quando ele ainda nao foi processado depois de todas as
        /// tentativas: Situacao 2 (nao processado) e a mensagem que o diz.
        /// </summary>
        /// <returns>ConsultarLoteRpsResposta em XML.</returns>
        public static string LoteNaoProcessado()
        {
            return "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>2</Situacao>" +
                "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>O lote ainda não foi processado</Mensagem>" +
                "<Correcao>Consulte o lote novamente mais tarde.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
        }
    }
}
