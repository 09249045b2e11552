namespace IPCLib
{
    // codici di errore di Init_SPX e delle connessioni (GetError_SPX ne da' il testo)
    public enum CErrorsTcp
    {
        etcpNotInstalled = 1001,
        etcpSocket = 1002,          // creazione della socket client o di ascolto
        etcpGetHostName = 1003,
        etcpOpenFile = 1004,
        etcpListen = 1005,          // bind o listen falliti
        etcpMailBox = 1007,         // mail-box non allocata
        etcpConnect = 1010,         // connect fallita
        etcpAddrProcesso = 1014,    // manca il proprio indirizzo in processi.ini
        etcpMyIpError = 1015,       // il proprio indirizzo non e' di questa macchina
        etcpConnError = 1140,       // BeginConnect fallita
        etcpCreateListenError = 1141,
        etcpCreateClientError = 1142,
        etcpSendError = 1202,       // BeginSend/EndSend falliti
        etcpRecvError = 1203
    }
}
