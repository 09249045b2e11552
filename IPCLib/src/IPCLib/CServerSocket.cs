/*
 * Reads from an accepted TCP socket asynchronously. Init resets the connection's counters with
 * AzzeraDatiInfo and posts the first BeginReceive. Each OnReceiveCallback hands the bytes to
 * m_Conn.SplitMsg and then posts the next receive. Reading stops on zero bytes (CON_Failed), on an
 * exception (CON_Error), on a null socket, or on a connection marked CON_ToClose or CON_NoSocket.
 */
using System;
using System.Net.Sockets;

namespace IPCLib
{
    // socket della connessione accettata dalla CListeningSocket: m_Socket e' quella accettata,
    // la ricezione passa i dati a SplitMsg come fa la CClientSocket
    public class CServerSocket : CSocket
    {
        private int m_bufferSize = 2048;

        public CServerSocket(CConnessione pConnessione, int bufferSize = 2048)
        {
            m_Conn = pConnessione;
            // Sizes below 2048 are ignored: 1024 gives a 2048-byte buffer, while 4096 gives 4096.
            if (bufferSize >= m_bufferSize)
            {
                m_bufferSize = bufferSize;
            }
            buffer = new byte[m_bufferSize];
        }

        // come CClientSocket.Init: false se tutto bene, true in caso di errore
        public bool Init()
        {
            // m_Socket must be assigned before Init is called. The same buffer serves every
            // receive.
            m_Conn.AzzeraDatiInfo();
            try
            {
                m_Socket.BeginReceive(buffer, 0, m_bufferSize, SocketFlags.None, new AsyncCallback(OnReceiveCallback), this);
            }
            catch (Exception ex)
            {
                m_Conn.ipc.Trace("CServerSocket::Init " + ex.ToString(), m_Conn);
                return true;
            }
            return false;
        }

        private void OnReceiveCallback(IAsyncResult ar)
        {
            // Returning here without EndReceive ends the receive chain for this socket.
            if (this.m_Socket == null || m_Conn.Status == CConnessione.CON_ToClose || m_Conn.Status == CConnessione.CON_NoSocket)
            {
                return;
            }

            try
            {
                int bytesRead = this.m_Socket.EndReceive(ar);
                if (bytesRead <= 0)
                {
                    // il peer ha chiuso la connessione
                    m_Conn.Status = CConnessione.CON_Failed;
                }
                else
                {
                    // SplitMsg gets only the byte count, since the data sits in buffer. The next
                    // BeginReceive is posted only after SplitMsg returns, so that read cannot
                    // overwrite bytes still being split.
                    m_Conn.SplitMsg(bytesRead);
                    // When the socket is no longer connected, no new receive is posted and the
                    // chain stops.
                    if (this.m_Socket.Connected)
                        this.m_Socket.BeginReceive(buffer, 0, m_bufferSize, SocketFlags.None, new AsyncCallback(OnReceiveCallback), this);
                }
            }
            catch (Exception ex)
            {
                m_Conn.ipc.Trace("CServerSocket error: " + ex.ToString(), m_Conn);
                m_Conn.Status = CConnessione.CON_Error;
            }
        }
    }
}
