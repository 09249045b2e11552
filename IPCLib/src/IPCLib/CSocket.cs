using System;
using System.Net.Sockets;

// componenti di base della libreria IPC 

namespace IPCLib
{
    // classe di informazione per la socket del peer, gestisce solo l'invio verso la rete
    public class CSocket
    {
        public CConnessione m_Conn;    	// pointer to owner sockets

        public Socket m_Socket;     // the actual communication socket

        public byte[] buffer; // the receive buffer

        public void OnSendCallback(IAsyncResult ar)
        {
            if (m_Conn.Status == CConnessione.CON_ToClose || m_Conn.Status == CConnessione.CON_NoSocket) return;
            try
            {
                int enviados = m_Socket.EndSend(ar);
                if (enviados < 0)
                {
                    m_Conn.Status = CConnessione.CON_ToClose;
                }
                else
                {
                    m_Conn.MMOut[0]++;
                    m_Conn.WOK++;
                    m_Conn.Status = CConnessione.CON_OK;
                }
            }
            catch (Exception ex)
            {
                m_Conn.ipc.SPXTCP_ErrorCode = (int)CErrorsTcp.etcpSendError;
                m_Conn.ipc.Trace("EndSend error: " + ex.ToString(), m_Conn);
                m_Conn.Status = CConnessione.CON_Error;
            }
        }
    }
}
