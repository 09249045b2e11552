using System.Net;

namespace IPCLib
{
    // un processo letto dalla configurazione (ipc<proc>.ini e processi.ini)
    public class CProcesso
    {
        public string m_strNome;
        public string m_strWorkStation = "UNKNOWN";  // host da processi.ini, letto finche' e' "UNKNOWN"
        public string m_strIpAddr = "";
        public IPAddress m_ipAddr = null;           // null finche' l'indirizzo non e' risolto
        public int m_iPorta = 0;
        public int m_iProto;                        // 0=TCP 1=UDP
        public int m_iCliServ = 0;                  // 0=free 1=server 2=client 3=temp 5=udp
        public int iTimeout = 0;
        public int iAlive = 0;
        public int iStx = -1;                       // -1 = nessun STX
        public int iEtx = -1;                       // -1 = nessun ETX
        public bool bChanged = false;
        public bool m_bNaked = false;
        public bool m_bTrace = false;
        public bool m_bText = false;
        public bool m_bCheckPortaPeer = true;
        public CConnessione conn = null;

        public CProcesso(string strNome, int iProto)
        {
            m_strNome = strNome;
            m_iProto = iProto;
        }
    }
}
