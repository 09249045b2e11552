/*
 * Connects this process to named peer processes over TCP or UDP. The peers come from a plain-text
 * connection file, and their addresses from a processi.ini table. Init_SPX resolves the local host
 * and registers its own process as the first entry of ListaProcessi. It then replays any SetConn
 * calls made before it, loads the configuration into CProcesso/CConnessione pairs and starts a
 * periodic timer. Outgoing data travels through mailboxes: SendData posts a header-plus-payload
 * record to the TCP mailbox, and each timer tick drains it in TCP_Pulisce, frames the payload and
 * hands it to the destination connection's own mailbox. Each tick also rereads the configuration
 * every 10 seconds, runs each connection's checks and refreshes the text page served by the
 * monitor socket. Close_SPX stops the timer, waits for a running tick, closes every socket and
 * empties the lists.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Reflection;

using System.Net;
using System.Collections.Generic;
using PostinoLib;
using System.Threading;

namespace IPCLib
{
	/// <summary>
	/// IPCLib - Contiene le routine che costituiscono l'interfaccia con le altri applicazioni
	/// </summary>
    public partial class CIPC
    {
        /// <summary>
        /// Created by SetTimer at the end of a successful Init_SPX and disposed by StopTimer; its
        /// ticks run OnTimer on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer timer = null;
        /// <summary>
        /// Count of OnTimer ticks in progress. Only the tick that raises it from 0 to 1 does any
        /// work, and Close_SPX polls it until it drops back to 0.
        /// </summary>
        private volatile int timerRunning = 0;
        /// <summary>
        /// Tick period in milliseconds. It is read only when SetTimer builds the timer, so a change
        /// must come before Init_SPX.
        /// </summary>
        public int timerPeriod = 100;
        /// <summary>
        /// Set at the start of Init_SPX and cleared by Close_SPX. While it is clear, SetConn queues
        /// requests instead of writing the connection file, and Close_SPX does nothing.
        /// </summary>
        private bool bInitialised = false;

        /// <summary>
        /// Last error as a CErrorsTcp value, 0 when none. GetError_SPX turns it into text, and
        /// FreeListe traces it when it is positive.
        /// </summary>
        public int SPXTCP_ErrorCode = 0;

        /// <summary>
        /// Path of the connection file. When left empty, Init_SPX fills it with
        /// ipc&lt;process&gt;.ini in the executable's folder, so a caller may set it before
        /// Init_SPX.
        /// </summary>
        public string strInitFile = "";
        private string strTraceFile = "ipc.log";

        private string m_strMyHostName;						//Nome Host

        private IPHostEntry m_MyHostInfo;					//Informazioni dettagliate
        private IPAddress m_My_Indirizzo;					//My Indirizzo
        public CProcesso My_Processo;
        /// <summary>
        /// Mailbox that SendData posts to and TCP_Pulisce drains on each tick.
        /// </summary>
        private int TCP_MailBox = 0;						//IP_MailBoxgnumber for TCP commands
        public int cntTimerCalls { get; private set; }
        CMonitorSocket monitor = new CMonitorSocket();

        private List<CProcesso> ListaProcessi;
        public List<CConnessione> ListaConnessioni;
        public CPostino Postino;

        /// <summary>
        /// Trace level. 0 is off, 1 writes to strTraceFile, and 2 also turns on full trace for
        /// every connection, including ones created later by ReadConfig.
        /// </summary>
        private int iEnableTraceFile = 1;
        public bool bNoDelay = false;
        private CListaConnessioniForm m_ListaConnForm;
        /// <summary>
        /// Time of the last configuration reload; OnTimer reloads once 10 seconds or more have
        /// passed since it.
        /// </summary>
        private DateTime tCheckConfig = DateTime.Now;
        /// <summary>
        /// Parallel lists holding SetConn requests made before Init_SPX. Entry i of each list
        /// belongs to the same request, and Init_SPX replays and clears all three.
        /// </summary>
        private List<string> lstSetConn = new List<string>();
        private List<string> lstSetProto = new List<string>();
        private List<string> lstSetOptions = new List<string>();
        /// <summary>
        /// Receive buffer size given to each new connection, also used by ReceiveData to replace a
        /// drained buffer; it is never below 2048.
        /// </summary>
        private int m_bufferSize = 2048;

        /// <summary>
        /// Mailbox named ROUTER, polled first by ReceiveData.
        /// </summary>
        int mboxRouter;
        int iMyAddressPos;

        /// <summary>
        /// Slots for the port offsets handed out by NextPorta: slot i true means own port + i is
        /// taken. Slot 0 is never handed out.
        /// </summary>
        private bool[] vPortsInUse = new bool[20];
        private Random random = new Random();

        /// <summary>
        /// A bufferSize under 2048 is ignored and 2048 kept, so passing 1024 still yields 2048-byte
        /// buffers. Nothing is connected yet: Init_SPX must follow, either called directly or
        /// through the constructor that takes a process name.
        /// </summary>
        public CIPC(int bufferSize=2048)
        {
            SPXTCP_ErrorCode = 0;
            cntTimerCalls = 0;
            if (bufferSize >= m_bufferSize)
            {
                m_bufferSize = bufferSize;
            }
            ListaProcessi = new List<CProcesso>();
            ListaConnessioni = new List<CConnessione>();
            Postino = new PostinoLib.CPostino();
            for (int i = 0; i < vPortsInUse.Length; i++)
            {
                vPortsInUse[i] = false;
            }
            monitor.ipc = this;
        }
        /// <summary>
        /// Builds the instance and initialises it at once under the given process name. Errors are
        /// left in SPXTCP_ErrorCode, since a constructor cannot return the code.
        /// </summary>
        public CIPC(string strProc, int bufferSize=2048) : this(bufferSize)
        {
            Init_SPX(strProc);
        }
        /// <summary>
        /// Registers one or more peers, separated by ',' or ';', in the connection file; empty
        /// names and "broadcast" are skipped. After Init_SPX each name goes straight to _SetConn
        /// and only the last result is returned; before it, the names are queued and 0 is returned.
        /// The timer rereads the file, so a new entry takes effect at the next reload.
        /// </summary>
        public int SetConn(string strProcessName, string strProto, string strOptions = "")
		{
			int vRet=0;
            string[] vProcessName = strProcessName.Split(',', ';');
            foreach (string procName in vProcessName)
            {
                if (procName == "" || procName == "broadcast")
                {
                    continue;
                }
                if (bInitialised)
                {
                    vRet = _SetConn(procName, strProto, strOptions);
                }
                else
                {
                    lstSetConn.Add(procName);
                    lstSetProto.Add(strProto);
                    lstSetOptions.Add(strOptions);
                }
            }
			return vRet;
		}
        /// <summary>
        /// Appends "proto name options" to the connection file unless a TCP or UDP line for the
        /// same name, compared without case, is already there. The lookup splits on single spaces
        /// or tabs, so a line with several spaces between protocol and name yields an empty second
        /// token and is passed over. Returns -1 only when the append fails.
        /// </summary>
        private int _SetConn(string strProcessName, string strProto, string strOptions)
        {
            bool bFound = false;
            bool bNew = false;
            string proc = strProcessName.ToLower();
            try
            {
                TextReader tr = new StreamReader(strInitFile);
                string strDati = "";
                while ((strDati = tr.ReadLine()) != null)
                {
                    char[] delimiters = new char[] { ' ', '\t' };
                    string[] parts = strDati.Split(delimiters);
                    if (parts.Length < 2 || parts[1] == "")
                    {
                        continue;
                    }
                    string conn = parts[0].ToUpper();
                    if (conn != "TCP" && conn != "UDP")
                    {
                        continue;
                    }
                    string aApp = parts[1].ToLower();
                    if (aApp == proc)
                    {
                        bFound = true;
                    }
                }
                tr.Close();
            }
            catch (Exception ex)
            {
                // An unreadable file is treated as new, so the entry is written without a leading
                // newline.
                bNew = true;
            }
            if (!bFound)
            {
                try
                {
                    TextWriter tr = new StreamWriter(strInitFile, true);
                    // An existing file gets a newline first so the entry starts its own line. For
                    // example, SetConn("A;B", "TCP", "client") on an existing file appends "\nTCP
                    // A client" and then "\nTCP B client".
                    if (!bNew)
                    {
                        tr.Write("\n");
                    }
                    tr.Write(strProto + " " + strProcessName + " " + strOptions);
                    tr.Close();
                }
                catch (Exception ex)
                {
                    string s = "SetConn error: " + ex.ToString();
                    return -1;
                }
            }
            return 0;
        }
		/// <summary>
		/// Reads the connection file into ListaProcessi. Each line is "protocol name options",
		/// split on runs of spaces; lines naming this process, or a protocol other than TCP, UDP or
		/// TCP5T, are ignored. Every process after index 0 is first marked changed. Only an
		/// existing entry whose protocol, naked flag and role still match is unmarked, so
		/// RemoveChangedProc can drop entries that vanished or changed kind. Returns false if the
		/// file could not be read.
		/// </summary>
		private Boolean ReadConnectionList()
		{
            Boolean vRet = true;
            TextReader tr = null;
			try 
			{
				tr = new StreamReader (strInitFile);
				// Starts at 1 so the own process at index 0 is never marked.
				for (int vC=1;vC<ListaProcessi.Count; vC++)
				{
					ListaProcessi[vC].bChanged=true;
                }
				String strDati="";
				while ((strDati = tr.ReadLine()) != null)
				{
                    string[] parts = Regex.Split(strDati, @"\ +");

                    if (parts.Length < 2)
                    {
                        continue;
                    }
                    string proto = parts[0].TrimStart().ToUpper();
                    string appl = parts[1].TrimStart();
                    if (appl == My_Processo.m_strNome)
                    {
                        continue;
                    }
                    if (proto != "TCP" && proto != "UDP" && proto != "TCP5T")
                    {
                        continue;
                    }
                    // TCP5T means TCP without the peer-port check. UDP entries default to role 5
                    // and TCP entries to GER_FREE, before the options can override them.
                    int iProto = 3;
                    int iCliServ = CConnessione.GER_FREE;
                    bool bCheckPortaPeer = true;
                    if (proto == "TCP")
                    {
                        iProto = CConnessione.PROTO_TCP;
                    }
                    else if (proto == "UDP")
                    {
                        iProto = CConnessione.PROTO_UDP;
                        iCliServ = 5;
                    }
                    else if (proto == "TCP5T")
                    {
                        iProto = CConnessione.PROTO_TCP;
                        bCheckPortaPeer = false;
                    }

                    CProcesso vT = new CProcesso(appl, iProto);
                    // -1 means no timeout option was given, until the defaults below are applied.
                    vT.iTimeout = -1;
                    vT.m_iCliServ = iCliServ;
                    vT.m_bCheckPortaPeer = bCheckPortaPeer;
                    // Options are matched in lower case, and each one is tested against every
                    // rule, so a later option overrides an earlier one of the same kind. A value
                    // after '=' that is not a whole number makes Int32.Parse throw, which ends the
                    // read through the outer catch and skips the rest of the file.
                    for (int iPart = 2; iPart < parts.Length; iPart++)
                    {
                        String sPart = parts[iPart].TrimStart().ToLower();
                        if (sPart == "free" )
                        {
                            vT.m_iCliServ = CConnessione.GER_FREE;
                        }
                        if (sPart == "client") 
                        {
                            vT.m_iCliServ = CConnessione.GER_CLIENT; 
                        }
                        if (sPart == "server") 
                        {
                            vT.m_iCliServ = CConnessione.GER_SERVER; 
                        }
                        if (sPart == "temp")
                        {
                            vT.m_iCliServ = CConnessione.GER_TEMP;
                        }
                        if (sPart == "naked") 
                        {
                            vT.m_bNaked = true; 
                        }
                        if (sPart == "trace") 
                        {
                            vT.m_bTrace = true;
                        }
                        if (sPart == "text") 
                        {
                            vT.m_bText = true; 
                        }
                        if (sPart.Contains("timeout="))
                        {
                            string[] sTimeout = sPart.Split('=');
                            if (sTimeout.Length > 1)
                            {
                                vT.iTimeout = Int32.Parse( sTimeout[1] );
                            }
                        }
                        if (sPart.Contains("keepalive"))
                        {
                            string[] sKeepAlive = sPart.Split('=');
                            if (sKeepAlive.Length > 1)
                            {
                                vT.iAlive = Int32.Parse( sKeepAlive[1]);
                            }
                        }
                        // A bare "stx" selects byte 2 and "stx=N" selects byte N; etx works the
                        // same way with a default of 3. TCP_Pulisce writes the byte unless the
                        // value is -1.
                        if (sPart.StartsWith("stx"))
                        {
                            string[] sStx = sPart.Split('=');
                            if (sStx.Length > 1)
                            {
                                vT.iStx = Int32.Parse(sStx[1]);
                            }
                            else
                            {
                                vT.iStx = 2;
                            }
                        }
                        if (sPart.StartsWith("etx"))
                        {
                            string[] sEtx = sPart.Split('=');
                            if (sEtx.Length > 1)
                            {
                                vT.iEtx = Int32.Parse(sEtx[1]);
                            }
                            else
                            {
                                vT.iEtx = 3;
                            }
                        }
                    }
                    // On a naked connection, the keep-alive becomes the receive timeout when no
                    // timeout was given, and keep-alive itself is turned off. For example, "TCP
                    // peer1 naked keepalive=30" ends with timeout 30 and keep-alive 0. Any other
                    // entry without a timeout gets 0.
                    if (vT.m_bNaked && vT.iAlive != 0)
                    {
                        if (vT.iTimeout == -1) vT.iTimeout = vT.iAlive;
                        vT.iAlive = 0;
                    }
                    else
                    {
                        if (vT.iTimeout == -1) vT.iTimeout = 0;
                    }
                    bool bActive = false;
                    CProcesso vT1 = null;
                    for (int iC = 0; (iC < ListaProcessi.Count) && (!bActive); iC++)
                    {
                        vT1 = ListaProcessi[iC];
                        if (vT1.m_strNome == vT.m_strNome)
                        {
                            bActive = true;
                        }
                    }
                    if (bActive)
                    {
                        // A role of free in the file accepts whatever role the running entry has.
                        // Only when all three match are the tunable settings copied and the entry
                        // kept; otherwise it stays marked, and RemoveChangedProc closes and drops
                        // it if it has a connection.
                        if (vT1.m_iProto == vT.m_iProto && vT1.m_bNaked == vT.m_bNaked
                            && (vT1.m_iCliServ == vT.m_iCliServ || vT.m_iCliServ==CConnessione.GER_FREE)) 
                        {
                            vT1.bChanged = false;
                            vT1.m_bTrace = vT.m_bTrace;
                            vT1.m_bText = vT.m_bText;
                            vT1.iTimeout = vT.iTimeout;
                            vT1.iAlive = vT.iAlive;
                            vT1.iStx = vT.iStx;
                            vT1.iEtx = vT.iEtx;
                        }
                    }
                    else
                    {
                        ListaProcessi.Add(vT);
                    }
                }
                tr.Close();
			}
			catch (Exception ex) 
			{
                // On failure the reader is closed, and opening the file for append creates it when
                // it is missing, so later reloads can read an empty file.
                string s = "###Errore: " + ex.ToString();
                vRet = false;
                if (tr != null) tr.Close();
                //probabilmente il file non esiste
                //allora lo crea
				try  
				{
					TextWriter tw = new StreamWriter (strInitFile, true);
					tw.Close();
				} 
				catch (Exception e1) 
				{
				}
			}
            return vRet;
		}
        /// <summary>
        /// Reads the "host port" value of a process from section PROCESSI of processi.ini in dir,
        /// or in the folder named by the dbase environment variable when dir is empty. A missing or
        /// empty value gives "localhost". A missing or non-numeric port gives 0, which includes
        /// "srv1  5000" with two spaces, while "srv1 5000" yields srv1 and 5000.
        /// </summary>
        public static void GetAddress(string process, out string addr, out int port, string dir="")
        {
            if (dir == "")
            {
                dir = Environment.GetEnvironmentVariable("dbase");
            }
            string fileName = dir + "\\processi.ini";
            CFileIni appiIni = new CFileIni(fileName);
            string strDati = appiIni.IniReadValue("PROCESSI", process);
            char[] delimiters = new char[] { ' ', '\t' };
            string[] parts = strDati.Split(delimiters);
            if (parts.Length >= 1 && parts[0]!="")
            {
                addr = parts[0];
            }
            else
            {
                addr = "localhost";
            }
            port = 0;
            try
            {
                if (parts.Length >= 2)
                {
                    port = int.Parse(parts[1]);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes the value in the form GetAddress and ReadProcAddr read back: host, one space,
        /// port.
        /// </summary>
        public static void SetAddress(string process, string addr, int port, string dir = "")
        {
            if (dir == "")
            {
                dir = Environment.GetEnvironmentVariable("dbase");
            }
            string fileName = dir + "\\processi.ini";
            CFileIni appiIni = new CFileIni(fileName);
            appiIni.IniWriteValue("PROCESSI", process, addr + " " + port.ToString());
        }
		/// <summary>
		/// Fills host, port and IP of each known process from processi.ini, looking first in the
		/// working folder and then in the dbase folder. The own process is looked up only while its
		/// workstation is "UNKNOWN", and an own entry lacking a port sets etcpAddrProcesso and
		/// stops the loop. A host or port that differs from the stored one marks the process
		/// changed, so RemoveChangedProc rebuilds its connection.
		/// </summary>
		private void ReadProcAddr()
		{
			CFileIni appiIni = new CFileIni (Environment.GetEnvironmentVariable ("dbase") + "\\processi.ini");
            CFileIni appiLocal = new CFileIni(".\\processi.ini");
			for (int vC=0; vC<ListaProcessi.Count; vC++)
			{
				CProcesso vProc = ListaProcessi[vC];
                if (vProc.m_strNome != My_Processo.m_strNome || vProc.m_strWorkStation == "UNKNOWN")
                {
                    string strDati = appiLocal.IniReadValue("PROCESSI", vProc.m_strNome);
                    if (strDati == "")
                    {
                        strDati = appiIni.IniReadValue("PROCESSI", vProc.m_strNome);
                    }
                    // Splits on runs of spaces, unlike GetAddress, which splits on single spaces
                    // and tabs.
                    string[] parts = System.Text.RegularExpressions.Regex.Split(strDati, @"\ +");
                    if (parts.Length < 2 && vProc == My_Processo)
                    {
                        SPXTCP_ErrorCode = (int)CErrorsTcp.etcpAddrProcesso;
                        break;
                    }
                    if (parts.Length < 1)
                    {
                        vProc.m_ipAddr = new IPAddress(0);
                        if (iEnableTraceFile > 0)
                        {
                            Trace("Process not found in processi.ini", null);
                        }
                        continue;
                    }
                    try
                    {
                        string host = parts[0].TrimStart();
                        int port = 0;
                        try
                        {
                            if (parts.Length >= 2)
                            {
                                port = System.Convert.ToInt32(parts[1].TrimStart());
                            }
                        }
                        catch (Exception e)
                        {
                        }
                        // Host names are compared without case.
                        if (String.Compare(vProc.m_strWorkStation, host, true) != 0 || vProc.m_iPorta != port)
                        {
                            vProc.bChanged = true;
                        }
                        vProc.m_strWorkStation = host;
                        vProc.m_iPorta = port;
                        // The DNS lookup takes the first address returned. A failed lookup leaves
                        // the process with address 0 rather than stopping the loop.
                        IPHostEntry vHost = Dns.GetHostByName(vProc.m_strWorkStation);
                        vProc.m_ipAddr = new IPAddress(vHost.AddressList[0].Address);
                        vProc.m_strIpAddr = vProc.m_ipAddr.ToString();
                    }
                    catch (Exception e)
                    {
                        vProc.m_ipAddr = new IPAddress(0);
                    }
                }
			}
		}
        /// <summary>
        /// Drops processes marked changed that already own a connection, skipping index 0, the own
        /// process: the socket is closed and both list entries are removed. The process comes back
        /// as a new entry on a later reload, when ReadConnectionList finds it in the file again and
        /// ReadConfig builds a fresh connection. Marked processes without a connection are left for
        /// ReadConfig.
        /// </summary>
        private void RemoveChangedProc()
        {
            for (int i = 1; i < ListaProcessi.Count; i++)
            {
                CProcesso p = ListaProcessi[i];
                if (p.bChanged)
                {
                    if (p.conn != null)
                    {
                        p.conn.ChiudiSocket();
                        ListaConnessioni.Remove(p.conn);
                        ListaProcessi.RemoveAt(i);
                        // Steps back so the entry that shifted into slot i is checked too.
                        --i;
                    }
                }
            }
        }
		/// <summary>
		/// The order matters: read the file, resolve addresses, drop changed entries, then create
		/// connections for entries that lack one. Settings are copied onto every connection on each
		/// pass, so edits to timeout, keep-alive, text or framing take effect without reconnecting.
		/// Full trace is switched on here but never off. Returns etcpMailBox if any peer mailbox
		/// could not be obtained, else 0.
		/// </summary>
		private int ReadConfig()
		{
            int vRet = 0;
            ReadConnectionList();
            ReadProcAddr();
            RemoveChangedProc();
            for (int vC = 0; vC < ListaProcessi.Count; vC++)
            {
                CProcesso vProc = ListaProcessi[vC];
                if (vProc.conn == null)
                {
                    vProc.conn = new CConnessione(this,
                        vProc.m_strNome, vProc.m_strWorkStation, vProc.m_ipAddr, vProc.m_iPorta,
                        vProc.m_iCliServ, vProc.m_iProto, vProc.m_bNaked, m_bufferSize);
                    ListaConnessioni.Add(vProc.conn);
                    // Every connection except the own one gets a mailbox named IPC_<alias>, which
                    // TCP_Pulisce posts framed data to. A failure is reported, but the connection
                    // is kept.
                    if (My_Processo.m_strNome != vProc.m_strNome)
                    {
                        string mailName = "IPC_" + vProc.conn.m_strAlias;
                        vProc.conn.m_iMail = Postino.Get_MAIL(mailName);
                        if (vProc.conn.m_iMail < 0)
                        {
                            vRet = (int)CErrorsTcp.etcpMailBox;
                        }
                    }
                    Trace("add process " + vProc.conn.m_ipAddress.ToString() + ":" + vProc.conn.m_iPorta, vProc.conn);
                }
                if (this.iEnableTraceFile == 2 || vProc.m_bTrace)
                {
                    vProc.conn.enableFullTrace = true;
                }
                vProc.conn.m_bCheckPortaPeer = vProc.m_bCheckPortaPeer;
                vProc.conn.m_bText = vProc.m_bText;
                vProc.conn.iTimeout = vProc.iTimeout;
                vProc.conn.iAlive = vProc.iAlive;
                vProc.conn.iStx = vProc.iStx;
                vProc.conn.iEtx = vProc.iEtx;
            }
            return vRet;
        }
        /// <summary>
        /// Applies only when no file name was set. A legacy spxtcp.dat in the executable folder is
        /// renamed to the new name if that name does not exist yet.
        /// </summary>
        private void CheckIniFileName(string exedir, string strProc)
        {
            if (strInitFile == "")
            {
                strInitFile = exedir + "\\ipc" + strProc + ".ini";
                string fileOldIni = exedir + "\\spxtcp.dat";
                if (File.Exists(fileOldIni) && !File.Exists(strInitFile))
                {
                    File.Move(fileOldIni, strInitFile);
                }
            }
        }
        /// <summary>
        /// The field is cleared, so calling this again after the timer is gone does nothing.
        /// </summary>
        public void StopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }
		/// <summary>
		/// AutoReset makes the timer fire every timerPeriod ms until StopTimer; OnTimer filters out
		/// overlapping ticks.
		/// </summary>
		private void SetTimer()
		{
			timer = new System.Timers.Timer(timerPeriod);
			timer.Elapsed+=new ElapsedEventHandler(OnTimer);
			timer.AutoReset=true;
			timer.Enabled = true;
		}
		/// <summary>
		/// Must run once before any traffic. It derives the trace and connection file names,
		/// resolves the local host and adds the own process at index 0 of ListaProcessi, which
		/// other methods rely on. Then it gets the ROUTER mailbox, replays queued SetConn requests,
		/// loads the configuration and checks that the own address from processi.ini belongs to
		/// this machine. Last, it gets the TCP mailbox and starts the monitor and the timer.
		/// Returns 0 or a CErrorsTcp code; an early failure clears the lists and starts no timer.
		/// </summary>
		public int Init_SPX(string strProc)
		{
            // Set first so that SetConn calls from now on go straight to the file.
            bInitialised = true;
			SPXTCP_ErrorCode=0;
            var exePath = System.Reflection.Assembly.GetEntryAssembly().Location;
			string exedir = Path.GetDirectoryName(exePath);
			strTraceFile = exedir + "\\ipc" + strProc + ".log"; 
            CheckIniFileName(exedir, strProc);
			try 
			{
				m_strMyHostName = Dns.GetHostName();
			} 
			catch (Exception e) 
			{
				SPXTCP_ErrorCode=(int)CErrorsTcp.etcpGetHostName ;	
				FreeListe();
				return SPXTCP_ErrorCode;
			}
			try 
			{
				m_MyHostInfo = Dns.GetHostByName(m_strMyHostName);
				m_My_Indirizzo = new IPAddress(m_MyHostInfo.AddressList[0].Address);
			} 
			catch (Exception e) 
			{
				SPXTCP_ErrorCode=(int)CErrorsTcp.etcpGetHostName ;	
				FreeListe();
				return SPXTCP_ErrorCode;
			}
            My_Processo = new CProcesso(strProc, CConnessione.PROTO_TCP);
			ListaProcessi.Add(My_Processo);
			mboxRouter = Postino.Get_MAIL("ROUTER");
            for (int i = 0; i < lstSetConn.Count; i++)
            {
                _SetConn(lstSetConn[i], lstSetProto[i], lstSetOptions[i]);
            }
            lstSetConn.Clear();
            lstSetProto.Clear();
            lstSetOptions.Clear();
            // The mailbox result is dropped here; an address error from ReadProcAddr still shows
            // in SPXTCP_ErrorCode.
            ReadConfig();
            Boolean bMyIp = false;
			//cicla i possibili indirizzi della propria macchina
			IPAddress[] vIP = m_MyHostInfo.AddressList;
            // The own process is accepted only if its address from processi.ini equals one of this
            // host's addresses. The match becomes the local address, and its position is kept.
            for (int i = 0; i < vIP.Length; i++)
            {
                IPAddress ip = new IPAddress(vIP[i].Address);
                if (ip.Equals(My_Processo.m_ipAddr))
                {
                    m_My_Indirizzo = ip;
                    bMyIp = true;
                    iMyAddressPos = i;
                    break;
                }
            }
			if (!bMyIp)
			{  
				// An earlier error code wins over etcpMyIpError, since a missing own address also
				// leaves no match.
				if (SPXTCP_ErrorCode == 0)
				{
					//ip a zero o errato o  non c'è neanche !
					SPXTCP_ErrorCode=(int)CErrorsTcp.etcpMyIpError;
				}	
			}
			if (SPXTCP_ErrorCode != 0)
			{
				FreeListe();
				return SPXTCP_ErrorCode;
			}
			TCP_MailBox = Postino.Get_MAIL("TCP");
			if (TCP_MailBox < 0)
			{
				SPXTCP_ErrorCode=(int)CErrorsTcp.etcpMailBox;	
				FreeListe();
				return SPXTCP_ErrorCode;
			}
			if (SPXTCP_ErrorCode > 0)
			{
                FreeListe();
			}
            else
            {
                // The monitor listens one port above the own process port, for example 5001 for
                // 5000.
                monitor.Start(My_Processo.m_iPorta + 1);
            }

            SetTimer();
			return SPXTCP_ErrorCode;
		}	
		/// <summary>
		/// Returns "" when there is no error, else "IPC error &lt;code&gt;: &lt;text&gt;"; the two
		/// address errors also append the own process name in quotes.
		/// </summary>
		public string GetError_SPX()
		{
		    if (SPXTCP_ErrorCode == 0)
		    {
		    	return "";
		    }
			Boolean bAggiungi=false;
			string strAppo;
			strAppo = "IPC error "+SPXTCP_ErrorCode+": ";
			switch (SPXTCP_ErrorCode)
			{
                case (int)CErrorsTcp.etcpNotInstalled:
					strAppo=strAppo+"TCP/IP is not installed";
					break;
				case (int)CErrorsTcp.etcpGetHostName:
					strAppo=strAppo+"error in gethostname";
					break;
				case (int)CErrorsTcp.etcpSocket:
					strAppo=strAppo+"error in socket";
					break;
				case (int)CErrorsTcp.etcpListen :
					strAppo=strAppo+"error in listen";
					break;
				case (int)CErrorsTcp.etcpOpenFile :
					strAppo=strAppo+"error opening init file " + strInitFile;
					break;
				case (int)CErrorsTcp.etcpMailBox :
					strAppo=strAppo+"error creating mail-boxes";
					break;
				case (int)CErrorsTcp.etcpConnect:
					strAppo=strAppo+"error in connect";
					break;
				case (int)CErrorsTcp.etcpAddrProcesso :
					strAppo=strAppo+"ip-address not defined for process" ;
					bAggiungi=true;
					break;
				case (int)CErrorsTcp.etcpMyIpError :
					strAppo=strAppo+"wrong ip-address for process" ;
					bAggiungi=true;
					break;
				case 1107:
					strAppo=strAppo+"Try to work on a closed socket";
					break;
				case (int)CErrorsTcp.etcpConnError:
					strAppo=strAppo+"Error in connection";
					break;
				case (int)CErrorsTcp.etcpCreateListenError:
					strAppo=strAppo+"Error in Create for listening socket";
					break;
				case (int)CErrorsTcp.etcpCreateClientError:
					strAppo=strAppo+"Error in Create for a client socket";
					break;
				case (int)CErrorsTcp.etcpSendError:
					strAppo=strAppo+"Error in Send";
					break;
				case (int)CErrorsTcp.etcpRecvError:
					strAppo=strAppo+"Error in Receive";
					break;
				default:
					strAppo=strAppo+"Unknown error";
					break;
			}
			if (bAggiungi)
			{
				strAppo=	strAppo + " \"" + My_Processo.m_strNome + "\"";
			}
			return strAppo;
		}
		/// <summary>
		/// Opens a form listing the connections; each call makes a new form.
		/// </summary>
		public void Look_SPX() 
		{
            m_ListaConnForm = new CListaConnessioniForm(this);
			m_ListaConnForm.Show();
		}
        /// <summary>
        /// Level 1 turns on file tracing only. An empty path keeps the current file, and
        /// connections already in full trace stay in it.
        /// </summary>
        public void EnableTraceSuFile(string strPathFileName)
        {
            if (strPathFileName.Length > 0)
            {
                this.strTraceFile = strPathFileName;
            }
            this.iEnableTraceFile = 1;
        }
        /// <summary>
        /// Level 2 turns on file tracing plus full trace on every current connection; ReadConfig
        /// also enables it for connections created later.
        /// </summary>
        public void EnableFullTrace(string strPathFileName)
        {
            if (strPathFileName.Length > 0)
            {
                this.strTraceFile = strPathFileName;
            }
            this.iEnableTraceFile = 2;
            for (int i = 0; i < ListaConnessioni.Count; i++)
            {
                CConnessione c = ListaConnessioni[i];
                c.enableFullTrace = true;
            }
        }
        /// <summary>
        /// Turns off file tracing and per-connection full trace, although FillPage1, or a later
        /// ReadConfig with a trace option, can turn full trace on again.
        /// </summary>
        public void DisableTraceSuFile()
        {
            this.iEnableTraceFile = 0;
            for (int i = 0; i < ListaConnessioni.Count; i++)
            {
                CConnessione c = ListaConnessioni[i];
                c.enableFullTrace = false;
            }
        }
        /// <summary>
        /// Returns the first connection whose alias matches exactly, case included, or null if none
        /// does.
        /// </summary>
        public CConnessione GetConn(string alias)
        {
            foreach (CConnessione c in ListaConnessioni)
            {
                if (c.m_strAlias == alias)
                {
                    return c;
                }
            }
            return null;
        }
		/// <summary>
		/// Writes a one-line entry: the time with milliseconds, the connection's status character
		/// ('-' when no connection is given), the alias or own process name in brackets, and only
		/// the first line of strMsg. With full trace on the connection, the entry also goes to its
		/// in-memory log, which keeps the latest 1000 entries. The file gets the entry only when
		/// the trace level is above 0.
		/// </summary>
		public void Trace(string strMsg, CConnessione conn=null)
		{
			if (iEnableTraceFile > 0 || conn != null && conn.enableFullTrace)
			{
                DateTime now = DateTime.Now;
                string tnow = now.ToString("HH:mm:ss.fff ");
                string[] lines = strMsg.Split('\n');
                char cStatus;
                string sConn;
                if (conn == null)
                {
                    cStatus = '-';
                    sConn = My_Processo != null ? My_Processo.m_strNome : "";
                }
                else
                {
                    cStatus = conn.Status;
                    sConn = conn.m_strAlias;
                }
                string sLog = tnow + cStatus + " (" + sConn + ") " + lines[0];
                if (conn != null && conn.enableFullTrace)
                {
                    conn.listLog.Add(sLog);
                    if (conn.listLog.Count > 1000)
                    {
                        conn.listLog.RemoveAt(0);
                    }
                }
                if (iEnableTraceFile > 0)
                {
                    // Serialises the timer thread and caller threads writing the same file.
                    lock (strTraceFile)
                    {
                        // Once the file exceeds 1,000,000 bytes, it is moved to .bak, replacing
                        // any older backup, and a new file is begun.
                        const int maxSize = 1000000;
                        FileInfo vF = new FileInfo(strTraceFile);
                        if (vF.Exists && vF.Length > maxSize)
                        {
                            string strBak = strTraceFile + ".bak";
                            File.Delete(strBak);
                            File.Move(strTraceFile, strBak);
                        }
                        TextWriter tr = new StreamWriter(strTraceFile, true);
                        // vF still describes the file as it was before the move, so a date line
                        // heads each new or just-rotated file.
                        if (!vF.Exists || vF.Length > maxSize)
                        {
                            tr.WriteLine(now.ToString("yyyy-MM-dd"));
                        }
                        tr.WriteLine(sLog);
                        tr.Close();
                    }
                }
			}
		}
		/// <summary>
		/// The finaliser closes everything if the owner did not.
		/// </summary>
		~CIPC()
		{
            Close_SPX();

		}
		/// <summary>
		/// Only the first call after Init_SPX does any work. The timer is stopped first, and a
		/// running tick is given up to 50 × 30 ms = 1.5 s to finish, so it is not walking the lists
		/// while they are cleared. Each connection is set to CON_ToClose before its socket closes.
		/// Always returns true.
		/// </summary>
		public Boolean Close_SPX()
        {
            if (bInitialised)
            {
                bInitialised = false;
                StopTimer();
                Trace("Close all");
                for (int i = 0; i < 50 && timerRunning != 0; i++)
                {
                    Thread.Sleep(30);
                }
                for (int vC = 0; vC < ListaConnessioni.Count; vC++)
                {
                    CConnessione vConn = ListaConnessioni[vC];
                    vConn.Status = CConnessione.CON_ToClose;
                    vConn.ChiudiSocket();
                }
                FreeListe();
                monitor.Stop();
            }
			return true;
		}
		public void Gestore_SPX() 
		{
		}
        /// <summary>
        /// Runs on each timer tick. The Interlocked counter makes a tick that starts while another
        /// is still running return at once. Every 10 seconds it reloads the configuration, but only
        /// once the own process has an address. Then it checks every connection, forwards queued
        /// outgoing mail and rebuilds the monitor page. Exceptions are traced, and the counter is
        /// always released because the decrement sits after the catch.
        /// </summary>
        private void OnTimer(Object source, ElapsedEventArgs arg)
        {
            if (Interlocked.Increment(ref timerRunning) != 1)
            {
                Interlocked.Decrement(ref timerRunning);
                return;
            }
            try
            {
                cntTimerCalls += 1;
                DateTime tNow = DateTime.Now;
                if ((tNow - tCheckConfig).TotalSeconds >= 10
                    && My_Processo != null && My_Processo.m_ipAddr != null)
                {
                    ReadConfig();
                    tCheckConfig = tNow;
                }
                for (int vC = 0; vC < ListaConnessioni.Count; vC++)
                {
                    CConnessione vConn = ListaConnessioni[vC];
                    vConn.Check();
                    vConn.MMShifta();
                }
                TCP_Pulisce();
                FillPage0(out monitor.strPage0);
                monitor.OnTimer();
            }
            catch (Exception err)
            {
                Trace("OnTimer exception: " + err.Message);
            }
            Interlocked.Decrement(ref timerRunning);
        }

		/// <summary>
		/// Traces the error text when an error is set, then empties both lists; My_Processo keeps
		/// its value.
		/// </summary>
		public void FreeListe()
		{
            if (this.SPXTCP_ErrorCode > 0)
            {
                Trace(this.GetError_SPX());
            }
			ListaConnessioni.Clear();
            ListaProcessi.Clear();
		}
		/// <summary>
		/// Converts one character to one byte; Convert.ToByte throws OverflowException for a
		/// character above 255.
		/// </summary>
		public byte[] GetCharVectorFromString(string strAppo)
		{
			byte[] vRet = new byte[strAppo.Length];
            for (int i = 0; i < strAppo.Length; i++)
            {
                vRet[i]=System.Convert.ToByte(strAppo[i]);
            }
			return vRet;
        }
        /// <summary>
        /// Hands out a free offset between 1 and 19 above the own port and marks it taken.
        /// Random.Next(1, 19) starts the search at a slot from 1 to 18; the scan goes up to 19 and,
        /// if it runs off the end, wraps to 1 and stops at the start slot. For example, with own
        /// port 5000, a start of 7 and slots 7 and 8 taken, slot 9 is chosen and 5009 returned.
        /// </summary>
        public int NextPorta()
        {
            int iP = random.Next(1, 19);
            int iK = iP;
            while (iK <= 19 && vPortsInUse[iK])
            {
                ++iK;
            }
            if (iK == 20)
            {
                iK = 1;
                while (iK < iP && vPortsInUse[iK])
                {
                    ++iK;
                }
            }
            vPortsInUse[iK] = true;
            return My_Processo.m_iPorta + iK;
        }
        /// <summary>
        /// Frees the slot of a port from NextPorta; ports outside own port + 1 to own port + 19 are
        /// ignored.
        /// </summary>
        public void ReleasePort(int port)
        {
            port -= My_Processo.m_iPorta;
            if (port >= 1 && port < 20)
            {
                vPortsInUse[port] = false;
            }
        }
		/// <summary>
		/// Drains the TCP mailbox that SendData fills. Each record holds the destination name in
		/// bytes 0–99, an optional mail name in 100–111 and the payload from 112. Records shorter
		/// than that header are dropped silently. Records for unknown destinations, or for
		/// connections not in OK or Sending state, are dropped with a trace. Naked connections get
		/// the bare payload, and the others a frame; the result goes to the connection's IPC_
		/// mailbox.
		/// </summary>
		private void TCP_Pulisce()
		{
			int iRet;
			TCP_Mail tcp_mail=new TCP_Mail();
			for (;;)
			{
				iRet = Postino.Ritiro_MAIL(TCP_MailBox, out tcp_mail.Buffer);
				if (iRet <= 0)
				{
					break;
				}
				// 112 bytes is the header that SendData writes; a shorter record cannot hold a
				// destination and payload.
				if (iRet < 112)
				{
					continue;
				}
                bool bFound=false;
                CConnessione vC = null;
                tcp_mail.FillData();
				ASCIIEncoding asen = new ASCIIEncoding ();
				string strAppo = asen.GetString(tcp_mail.Name); 
				// The name field is zero-padded, so trailing NULs are cut before the alias
				// comparison.
				strAppo = strAppo.TrimEnd('\0');//cut the \x00 characters at the end
				for (int iC=0; !bFound && iC < ListaConnessioni.Count; iC++)
				{
					vC = ListaConnessioni[iC];
					if (vC.m_strAlias == strAppo && vC.m_iProto == CConnessione.PROTO_TCP)
					{
						bFound=true;
					}
				}
				if (!bFound)
				{
					Trace("Unknown destination process "+strAppo);
					continue;
				}
				else if ( vC.Status != CConnessione.CON_OK && vC.Status != CConnessione.CON_Sending)
				{
					Trace("End Point not connected", vC);
					continue;
				}
                byte[] buf = new byte[iRet + 3];
                // The payload length is the record length minus the 100-byte name field and the
                // 12-byte mail field.
                int len = iRet - 100 - 12;
                if (vC.m_bNaked)
                {
                    for (int i = 0; i < len; i++)
                    {
                        buf[i] = tcp_mail.Msg[i];
                    }
                }
                else
                {
                    int pos = 0;
                    if (vC.iStx != -1)
                    {
                        buf[pos++] = (byte)vC.iStx;
                    }
                    // With no mail name, the frame is [STX] length-low length-high payload [ETX],
                    // where the little-endian 16-bit length counts every byte of the frame. For
                    // example, 10 payload bytes with STX and ETX go to positions 3–12, len = 10 +
                    // 1 + 2 = 13, ETX at 13 makes 14, so bytes 1 and 2 hold 14 and 0.
                    if (tcp_mail.Mail[0] == 0)
                    {
                        for (int i = 0; i < len; i++)
                        {
                            buf[pos + 2 + i] = tcp_mail.Msg[i];
                        }
                        len += pos + 2;
                        if (vC.iEtx != -1)
                        {
                            buf[len++] = (byte)vC.iEtx;
                        }
                        buf[pos] = (byte)(len & 0xff);
                        buf[pos + 1] = (byte)(len >> 8);
                    }
                    else
                    {
                        // With a mail name present, the mail field and the payload are copied
                        // together from offset 100, behind a one-byte length that counts itself,
                        // STX and ETX. For a 150-byte mail this gives 51, 53 with STX and ETX, two
                        // less when the peer-port check is off.
                        len = iRet - 100 + 1 + pos;
                        // Without the peer-port check, bytes 110 and 111 of the mail field are cut
                        // and everything behind them moves left by two, so only the first 10 bytes
                        // of the mail field are sent before the payload.
                        if (!vC.m_bCheckPortaPeer)
                        {
                            len -= 2;
                            byte[] vTemp = new byte[tcp_mail.Buffer.Length];
                            int n;
                            for (n = 0; n < vTemp.Length; n++)
                            {
                                vTemp[n] = 0;
                            }
                            for (n = 0; n < 110; n++)
                            {
                                vTemp[n] = tcp_mail.Buffer[n];
                            }
                            for (n = 112; n < tcp_mail.Buffer.Length; n++)
                            {
                                vTemp[n - 2] = tcp_mail.Buffer[n];
                            }
                            vTemp.CopyTo(tcp_mail.Buffer, 0);
                        }
                        System.Array.Copy(tcp_mail.Buffer, 100, buf, 1 + pos, len - 1 - pos);
                        if (vC.iEtx != -1)
                        {
                            buf[len++] = (byte)vC.iEtx;
                        }
                        buf[pos] = (byte)len;
                    }
                }
                // len is the full frame size at this point, framing bytes included.
                Postino.Invio_MAIL(vC.m_iMail, len, buf);
			}

		}
		/// <summary>
		/// Returns the next message from the ROUTER mailbox if there is one. Otherwise it takes the
		/// pending bytes of the first naked connection that has any, limited to the alias strSender
		/// unless that is empty. A fresh buffer of m_bufferSize replaces the one handed over, under
		/// a lock on the old buffer. Returns the byte count, or the mailbox result when nothing was
		/// found.
		/// </summary>
		public int ReceiveData( out byte[] pRet, string strSender)
		{
			int iRet=-1;
			iRet = Postino.Ritiro_MAIL(mboxRouter, out pRet);
			if (iRet > 0 )
			{
				return iRet;
			}
            for (int i = 0; i < ListaConnessioni.Count; i++)
            {
                CConnessione vC = this.ListaConnessioni[i];
                if (vC.m_bNaked && (strSender == "" || vC.m_strAlias == strSender))
                {
                    if (vC.m_nRecv > 0)
                    {
                        lock (vC.m_vRecv)
                        {
                            iRet = vC.m_nRecv;
                            pRet = vC.m_vRecv;
                            vC.m_nRecv = 0;
                            vC.m_vRecv = new byte[m_bufferSize];
                        }
                        break;
                    }
                }
            }
			return iRet;
		}
		/// <summary>
		/// Same as the four-argument form, with no mail name.
		/// </summary>
		public int SendData( byte[] vMsg, int len, string strDest)
		{
			return SendData(vMsg, len, strDest, "");
		}
        /// <summary>
        /// Only queues data; the timer's TCP_Pulisce frames and forwards each record later.
        /// "broadcast" sends to every connection in OK or Sending state and returns how many posts
        /// were accepted. Otherwise strDest may list several names separated by ',' or ';'; each
        /// gets its own record in the TCP mailbox, and the result of the last one is returned.
        /// </summary>
        public int SendData(byte[] vMsg, int len, string strDest, string strMail)
        {
            int iRet = 0;
            if (strDest == "broadcast")
            {
                for (int iC = 0; iC < ListaConnessioni.Count; iC++)
                {
                    CConnessione vC = ListaConnessioni[iC];
                    char status = vC.Status;
                    if (status == CConnessione.CON_OK)
                    {
                        if (this.SendData(vMsg, len, vC.m_strAlias, strMail) >= 0) iRet++;
                    }
                    else if (status == CConnessione.CON_Sending)
                    {
                        if (this.SendData(vMsg, len, vC.m_strAlias, strMail) >= 0) iRet++;
                    }
                }
            }
            else
            {
                string[] dests = strDest.Split(',', ';');
                foreach(string dest in dests)
                {
                    if (dest == "")
                    {
                        continue;
                    }
                    // Record layout read back by TCP_Pulisce: name at 0, mail name at 100, payload
                    // at 112. For example, 20 payload bytes give a 132-byte record.
                    byte[] vBuf = new byte[len + 12 + 100];
                    int i = 0;
                    for (; i < dest.Length; i++)
                    {
                        vBuf[i] = System.Convert.ToByte(dest[i]);
                    }
                    for (i = 0; i < strMail.Length; i++)
                    {
                        vBuf[i + 100] = Convert.ToByte(strMail[i]);
                    }
                    i = 112;
                    for (int j = 0; j < len; j++)
                    {
                        vBuf[i++] = vMsg[j];
                    }

                    iRet = Postino.Invio_MAIL(this.TCP_MailBox, i, vBuf);
                    if (iRet < 0)
                    {
                        string strAppo;
                        CConnessione vC = GetConn(dest);
                        if (vC != null)
                        {
                            if (vC.enableFullTrace)
                            {
                                strAppo = Postino.ErrorString_MAIL(iRet);
                                Trace("SendData failed: " + strAppo, vC);
                            }
                            // A failed post counts in W without WOK, which page 0 shows as a
                            // failed write.
                            vC.W++;
                        }
                    }
                }
            }
            return iRet;
		}
        /// <summary>
        /// Returns 1 when the named connection is OK or Sending, 0 when it exists in another state,
        /// and -1 when no connection has that alias.
        /// </summary>
        public int Info_SPX(string strAlias)
        {
            int iRet = -1;
            for (int vC = 0; vC < ListaConnessioni.Count; vC++)
            {
                CConnessione vConn = ListaConnessioni[vC];
                if (vConn.m_strAlias == strAlias)
                {
                    char status = vConn.Status;
                    if (status == CConnessione.CON_OK || status == CConnessione.CON_Sending)
                    {
                        iRet = 1;
                        break;
                    }
                    else
                    {
                        iRet = 0;
                        break;
                    }
                }
            }
            return iRet;
		}
        /// <summary>
        /// Returns the raw status character of the first connection with that alias, or 'N' when
        /// none matches.
        /// </summary>
        public Char InfoDebug_SPX(string strAlias)
        {
            char vRet = 'N';
            for (int vC = 0; vC < ListaConnessioni.Count && vRet=='N'; vC++)
            {
                CConnessione vConn = ListaConnessioni[vC];
                if (vConn.m_strAlias == strAlias)
                {
                    vRet = vConn.Status;
                }
            }
            return vRet;
        }
        /// <summary>
        /// Leaves out the own connection at index 0, so it reads -1 once FreeListe has emptied the
        /// list.
        /// </summary>
        public int ConnectionCount
        {
            get
            {
                return ListaConnessioni.Count - 1;
            }
        }
        /// <summary>
        /// iConn is zero-based over the peers, so 0 reads ListaConnessioni[1]; an index out of
        /// range returns an unfilled CConnectionInfo. state is 1 for OK or Sending, else 0.
        /// </summary>
        public CConnectionInfo Info_SPX(int iConn)
        {
            CConnectionInfo state = new CConnectionInfo();
            ++iConn;// skip ourselves
            if (1 <= iConn && iConn < ListaConnessioni.Count)
            {
                state.name = ListaConnessioni[iConn].m_strAlias;
                char status = ListaConnessioni[iConn].Status;
                if (status == CConnessione.CON_OK || status == CConnessione.CON_Sending)
                {
                    state.state = 1;
                }
                else
                {
                    state.state = 0;
                }
            }
            return state;
        }
        /// <summary>
        /// Marks every connection with this alias as CON_Error and returns 0, or -1 when none
        /// matched; no socket is closed here.
        /// </summary>
        public int Close_SPX(string strAlias)
		{
            int iRet = -1;
			for (int vC=0; vC < ListaConnessioni.Count; vC++)
			{
				CConnessione vConn = ListaConnessioni[vC];
				if( vConn.m_strAlias == strAlias)
				{
					vConn.Status = CConnessione.CON_Error ;
                    iRet = 0;
				}
			}
			return iRet;
		}

        /// <summary>
        /// Builds the key=value text served by the monitor. Keys 1–3 describe the own process; each
        /// connection adds keys 11–16: alias, address:port, type, state, then writes and reads as
        /// succeeded/failed.
        /// </summary>
        private void FillPage0(out string page)
        {
            page = "";
            if (My_Processo != null)
            {
                page += "1=" + My_Processo.m_strNome + '\n';
                page += "2=" + My_Processo.m_strWorkStation + '\n';
                page += "3=" + My_Processo.m_ipAddr.ToString() + ":" + My_Processo.m_iPorta.ToString() + '\n';
            }
            foreach (CConnessione c in ListaConnessioni)
            {
                if (c != null)
                {
                    page += "11=" + c.m_strAlias + '\n';
                    page += "12=" + c.m_ipAddress.ToString() + ":" + c.m_iPorta.ToString() + '\n';
                    page += "13=" + c.TipoComeStringa() + '\n';
                    page += "14=" + c.StatoComeStringa() + '\n';
                    page += "15=" + c.WOK + "/" + (c.W - c.WOK) + '\n';
                    page += "16=" + c.ROK + "/" + (c.R - c.ROK) + '\n';
                }
            }
        }
        /// <summary>
        /// Returns the named connection's buffered trace lines as "21=" entries and empties the
        /// buffer, so each call returns only lines logged since the previous one. It also switches
        /// full trace on, so the first call starts the collecting.
        /// </summary>
        public void FillPage1(string strPageLog, out string strPage1)
        {
            strPage1 = "";
            foreach (CConnessione c in ListaConnessioni)
            {
                if (c != null && c.m_strAlias == strPageLog)
                {
                    c.enableFullTrace = true;
                    foreach (string s in c.listLog)
                    {
                        strPage1 += "21=" + s + '\n';
                    }
                    c.listLog.Clear();
                    break;
                }
            }
        }
	}
}
