using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IPCLib
{
    // server di stato sulla porta del processo + 1. Usa UDP perche' le socket client TCP
    // occupano le porte da +1 a +19 (NextPorta). Una richiesta "0" riceve la pagina 0 (FillPage0),
    // "1=<alias>" la pagina di log della connessione (FillPage1); risponde a ogni tick del timer.
    public class CMonitorSocket
    {
        public CIPC ipc;
        public string strPage0 = "";
        private Socket m_Socket = null;
        private byte[] buffer = new byte[256];
        private const int MaxRisposta = 65000;  // una risposta sta in un datagramma

        public void Start(int port)
        {
            try
            {
                m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                m_Socket.Bind(new IPEndPoint(ipc.My_Processo.m_ipAddr, port));
            }
            catch (Exception ex)
            {
                ipc.Trace("CMonitorSocket Start error: " + ex.Message);
                Stop();
            }
        }

        public void Stop()
        {
            if (m_Socket != null)
            {
                m_Socket.Close();
                m_Socket = null;
            }
        }

        public void OnTimer()
        {
            try
            {
                while (m_Socket != null && m_Socket.Available > 0)
                {
                    EndPoint remoto = new IPEndPoint(IPAddress.Any, 0);
                    int n = m_Socket.ReceiveFrom(buffer, ref remoto);
                    string richiesta = Encoding.ASCII.GetString(buffer, 0, n).Trim();
                    string pagina = strPage0;
                    if (richiesta.StartsWith("1="))
                    {
                        ipc.FillPage1(richiesta.Substring(2), out pagina);
                    }
                    byte[] risposta = Encoding.ASCII.GetBytes(pagina);
                    m_Socket.SendTo(risposta, Math.Min(risposta.Length, MaxRisposta), SocketFlags.None, remoto);
                }
            }
            catch (Exception ex)
            {
                ipc.Trace("CMonitorSocket error: " + ex.Message);
            }
        }
    }
}
