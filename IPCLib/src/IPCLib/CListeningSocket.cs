/*
 * Accepts incoming TCP connections on the endpoint built from m_Conn's address and port, and hands
 * each accepted socket to the matching server connection in the shared ipc connection list. Init
 * binds, listens and starts an asynchronous accept. Each callback first re-arms the accept, then
 * matches the peer by remote IP and port. A match gets a new CServerSocket and a status update; an
 * unmatched peer is closed. Failures trace a message and set m_Conn to the error status.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;


namespace IPCLib
{
	public class CListeningSocket : CSocket
	{
		public CListeningSocket(CConnessione Conn) : base()
		{
			// Create a TCP/IP socket.
			m_Socket = new Socket(
				AddressFamily.InterNetwork, 
				SocketType.Stream,
				ProtocolType.Tcp);
			// m_Conn must be assigned before the NoDelay check, because that option comes from the
			// owning connection's ipc settings.
			m_Conn = Conn;
			if(m_Conn.ipc.bNoDelay)
			{
				m_Socket.NoDelay = true;
			}
		}

		public bool Init()
		{
			bool      bRet = true;

			m_Conn.AzzeraDatiInfo();

			// Create an endpoint object
			// with the specified Address
			// and Port
			//
			// ******    Local Endpoint    ******
			m_Conn.m_ConnEndPoint = new IPEndPoint(m_Conn.m_ipAddress, m_Conn.m_iPorta);

			try
			{
				/////////////   Server connection   \\\\\\\\\\\\
				m_Socket.Bind(m_Conn.m_ConnEndPoint);
				// Up to 100 pending connections can queue in the operating system before they are
				// accepted.
				m_Socket.Listen(100);
				// The listening socket is passed as the state so that OnAcceptCallback can read it
				// back from AsyncState.
				m_Socket.BeginAccept(new AsyncCallback(this.OnAcceptCallback), m_Socket);

				bRet = true;
			}
			catch (System.Exception Error)
			{
				// Init returns false after any failure in Bind, Listen or BeginAccept, so the
				// caller learns of it from the return value.
				m_Conn.ipc.SPXTCP_ErrorCode = (int)CErrorsTcp.etcpListen;
				m_Conn.ipc.Trace("CListeningSocket Init error: " + Error.Message, m_Conn);
				m_Conn.Status = CConnessione.CON_Error;

				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Only the Created status is advanced, so later calls leave any other status unchanged.
		/// </summary>
		public void Check()
		{
			if(m_Conn.Status == CConnessione.CON_Created)
			{
				m_Conn.Status = CConnessione.CON_Listening;
			}
		}

		private void OnAcceptCallback(IAsyncResult ar)
		{
			Socket sListen = null;
			Socket accepted = null;

			try
			{
				sListen = (Socket)ar.AsyncState;
				// If EndAccept throws, for example because the listener was closed, no new accept
				// is armed and the listener stays in the error status.
				accepted = sListen.EndAccept(ar);
				// l'accettazione della connessione successiva va predisposta subito
				// per non perdere eventuali connessioni successive alla prima
				if(m_Socket != null)
				{
					m_Socket.BeginAccept(new AsyncCallback(this.OnAcceptCallback), m_Socket);
				}
			}
			catch(Exception Error)
			{
				m_Conn.ipc.Trace("Listening socket error: " + Error.ToString(), m_Conn);
				m_Conn.Status = CConnessione.CON_Error;
				return;
			}

			IPEndPoint connectedEndPoint = (IPEndPoint)accepted.RemoteEndPoint;
			int iPort = connectedEndPoint.Port;
			string strIpAddress = connectedEndPoint.Address.ToString();

			CConnessione ConnRemota = CercoConnessioneDaIpPorta(strIpAddress, iPort);

			if(ConnRemota != null)
			{
				// Any earlier pSocket of the matched connection is replaced, and the accepted
				// socket is attached before Init runs.
				ConnRemota.pSocket = new CServerSocket(ConnRemota, 2048);
				ConnRemota.pSocket.m_Socket = accepted;
				// Init returns false on success, as CClientSocket.Init does: status 'C', with
				// ContaUP counting the ups; 'z' on failure.
				bool bRet = ((CServerSocket)ConnRemota.pSocket).Init();
				if(bRet)
				{
					ConnRemota.Status = CConnessione.CON_Error;
				}
				else
				{
					ConnRemota.ContaUP++;
					ConnRemota.Status = CConnessione.CON_OK;
				}
			}
			else
			{
				m_Conn.ipc.Trace("Refuse unexpected connection from " + strIpAddress + ":" + iPort, m_Conn);
				accepted.Close();
			}
		} // OnAcceptCallback(IAsyncResult ar)

		/// <summary>
		/// Only TCP server connections are considered. A connection with the same IP text and a
		/// port window holding the peer port wins at once. For example, m_iPorta 5000 accepts peer
		/// ports 5000 to 5019. Otherwise, connections bound to Any or to the same IP count as
		/// candidates when the port check is off, their port is 0, or the port is inside the
		/// window. The last candidate found is kept.
		/// </summary>
		private CConnessione CercoConnessioneDaIpPorta(string strIPAddr, int iPort)
		{
			CConnessione ConnRemota = null;
			int iCount = 0;

			for(int iConnessioneRemota = 0; iConnessioneRemota < m_Conn.ipc.ListaConnessioni.Count; iConnessioneRemota++)
			{
				CConnessione ConnAttiva = m_Conn.ipc.ListaConnessioni[iConnessioneRemota];

				if(	ConnAttiva.Type == CConnessione.CON_Server &&
					ConnAttiva.m_iProto == CConnessione.PROTO_TCP)
				{
					if(ConnAttiva.m_strIpAddress == strIPAddr &&
						ConnAttiva.m_iPorta <= iPort && 
						iPort < (ConnAttiva.m_iPorta + 20))
					{
						ConnRemota = ConnAttiva;
						// Resetting the count to 1 stops earlier loose candidates from making an
						// exact match ambiguous.
						iCount = 1;
						break;
					}
					else if(ConnAttiva.m_ipAddress.Equals(IPAddress.Any) || ConnAttiva.m_strIpAddress == strIPAddr)
					{
						if(	!ConnAttiva.m_bCheckPortaPeer ||
							ConnAttiva.m_iPorta == 0 ||
							(	ConnAttiva.m_iPorta <= iPort && 
								iPort < (ConnAttiva.m_iPorta + 20))
							)
						{
							ConnRemota = ConnAttiva;
							iCount++;
						}
					}
				}
			}	// for iConnessioneRemota

			// la "ANY" e' ambigua se ce ne sono piu' di una libera
			if(iCount > 1)
			{
				// The caller then finds no connection and closes the peer socket.
				ConnRemota = null;
			}

			return ConnRemota;
		}
	}
}
