/*
 * Manages one peer link of an IPC process: a CConnessione holds the peer address, counters, a
 * receive reassembly buffer and a polled state machine, and a CClientSocket opens the outgoing TCP
 * socket when the link plays the client role. Outgoing messages are drained from this link's
 * mailbox in the parent's postman and sent asynchronously. Incoming bytes land in the socket
 * buffer, are framed by SplitMsg from a length prefix and an optional name header, and are posted
 * to the mailbox named in that header. Status is one character shared by the polling thread and
 * the socket callbacks, which move it through states such as Created, Connecting, OK, Sending,
 * Error, ToClose and NoSocket. Check must be called periodically, because every timeout and every
 * reconnection step advances only there.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;

namespace IPCLib
{
    /// <summary>
    /// The role is chosen once at construction and kept in Type, while Status changes over the
    /// link's life; StatoComeStringa turns each status character into text for the trace.
    /// </summary>
    public class CConnessione
    {
        //Connection statuses
        public const char CON_OK = 'C';     // = Connection OK
        public const char CON_Connecting = 'M';
        public const char CON_Error = 'z';  // = Error
        /// <summary>
        /// Set by the client receive callback when a read returns zero bytes; the client check
        /// waits for the running timer to expire before turning it into Error.
        /// </summary>
        public const char CON_Failed = 'F';
        public const char CON_Down = 'D';
        public const char CON_Closing = 'Z';
        public const char CON_Listening = 'L';
        public const char CON_NoSocket = 'A';
        public const char CON_Created = 'B';
        /// <summary>
        /// Set after Error; on the next Check the role's handler closes the socket, which leaves
        /// the link in NoSocket.
        /// </summary>
        public const char CON_ToClose = 'G';
        /// <summary>
        /// Set while an asynchronous send is outstanding; the send callback puts it back to OK, and
        /// the role checks turn it into Error once the one-second timer expires.
        /// </summary>
        public const char CON_Sending = 'w';
        /// <summary>
        /// Set by the constructor when no peer address is given.
        /// </summary>
        public const char CON_NoHost = 's';

        //Connection types
        public const int CON_Client = 0;
        public const int CON_Server = 1;
        /// <summary>
        /// Chosen by HoIPMaggiore when the local and peer address-and-port values are equal.
        /// </summary>
        public const int CON_Listen = 2;
        /// <summary>
        /// Check does nothing for this role beyond the timestamp and trace handling.
        /// </summary>
        public const int CON_None = 3;

        //Peer Type
        public const int GER_FREE = 0;
        public const int GER_SERVER = 1;
        public const int GER_CLIENT = 2;
        public const int GER_TEMP = 3;
        public const int GER_UDP = 4;
        public const int GER_UDPCLI = 5;

        //Socket Type
        public const int PROTO_TCP = 0;
        public const int PROTO_UDP = 1;


        private enum enumDurata
        {
            MMDurata = 10
        };

        // Puntatore all'oggetto IPC padre
        public CIPC ipc;

        /// <summary>
        /// Also used as the target name when Check sends a keep-alive through the parent.
        /// </summary>
        public string m_strAlias;
        private string m_strWorkStation;
        /// <summary>
        /// Built by Connect from m_ipAddress and m_iPorta just before each connection attempt.
        /// </summary>
        public IPEndPoint m_ConnEndPoint;
        public IPAddress m_ipAddress;
        public string m_strIpAddress;        // For Debug Purpose
        public int m_iPorta;
        public int m_iProto;                // Protocol: 0=TCP 1=UDP
        /// <summary>
        /// When true, no length prefix or name header is parsed: bytes are collected per read and
        /// never posted to a mailbox.
        /// </summary>
        public bool m_bNaked;               // No Header
        /// <summary>
        /// Seconds without reception after which Check turns an OK link into Error; zero or less
        /// turns this off.
        /// </summary>
        public int iTimeout;
        /// <summary>
        /// Check treats a positive value as the number of seconds since the last send after which
        /// an empty message is sent.
        /// </summary>
        public int iAlive;                  // Alive needed: 0=Off 1=On

        /// <summary>
        /// Index of the postman mailbox drained by the client and server checks; while it is -1,
        /// Ritiro_MAIL returns -3 and nothing is sent.
        /// </summary>
        public int m_iMail = -1;
        /// <summary>
        /// When not -1, the byte value that must precede each frame; bytes before it are traced and
        /// dropped.
        /// </summary>
        public int iStx = -1;  // Any char waiting
        /// <summary>
        /// When not -1, the byte value expected as the last byte of each frame; it is removed from
        /// the posted payload.
        /// </summary>
        public int iEtx = -1;

        /// <summary>
        /// Makes TraceMsg print the payload as characters instead of hexadecimal.
        /// </summary>
        public bool m_bText;

        // Informazioni
        private DateTime tLastRecv;
        private DateTime tLastSend;
        public int Type;            // Condition
        public char Status;         // Stato 
        /// <summary>
        /// R counts completed and overrun frames, ROK frames posted to a mailbox, W messages handed
        /// to PutMessaggio and WOK sends confirmed by the callback; KO is only ever reset here.
        /// </summary>
        public int R;
        public int ROK;
        public int W;
        public int WOK;
        public int KO;

        /// <summary>
        /// The last status seen by Check, used to detect and trace status changes.
        /// </summary>
        private char cLastState = ' ';

        /// <summary>
        /// Expected length of the frame being assembled: zero means a new frame starts with the
        /// next byte, and -1 means the start byte ended the previous read, so the next byte is the
        /// length.
        /// </summary>
        public int CharAttesi;
        /// <summary>
        /// Reassembly buffer, also used as the lock object that serializes SplitMsg calls.
        /// </summary>
        public byte[] m_vRecv;
        public int m_nRecv;         // Eventuale buffer di ricezione
        /// <summary>
        /// Never below 2048: the constructor accepts only larger sizes.
        /// </summary>
        private int m_bufferSize = 2048;
        /// <summary>
        /// Incremented on each successful client connect.
        /// </summary>
        public int ContaUP;          // Number of ups
        public List<string> listLog = new List<string>();

        /// <summary>
        /// When false, the name field in the frame header is 10 bytes instead of 12.
        /// </summary>
        public bool m_bCheckPortaPeer = true;

        // Private attributes
        // dichiarazioni private
        private bool bPushMailError;

        /// <summary>
        /// TimeStart and TimeOut are set together by RiarmaTimer and tested by TOScaduto.
        /// </summary>
        private DateTime TimeStart;    // Time for manage state

        private TimeSpan TimeOut;       // Time for manage state

        // Socket da usare per connettersi
        // per GER_SERVER e per GER_CLIENT
        public CSocket pSocket;

        // gestione della velocità di trasmissione/ricezione
        public int[] MMIn;
        public int[] MMOut;
        private int MMIntervalli;
        /// <summary>
        /// Average messages per second over the last five closed intervals.
        /// </summary>
        private float MMMediaIn;
        private float MMMediaOut;
        private DateTime MMLastShift;

        // full connection trace
        // traccia completa della connessione
        public bool enableFullTrace = false;


        #region costruttura e distruttore
        //
        // Constructor
        //
        public CConnessione(CIPC father, string strNome, string strWorkStation = "", IPAddress ipAddress = null, int iPorta = 0, int iGerarchia = GER_FREE, int iProto = PROTO_TCP, bool bNaked = false, int bufferSize = 2048)
        {
            // The parent must be set before the role is derived, because HoIPMaggiore reads the
            // parent's own process address.
            ipc = father;
            // preparo la connessione

            m_strAlias = strNome;
            m_strWorkStation = strWorkStation;
            m_ipAddress = ipAddress;
            m_iPorta = iPorta;
            m_iProto = iProto;
            m_bNaked = bNaked;
            // A requested size below 2048 is ignored, so the receive buffer always holds at least
            // 2048 bytes.
            if(bufferSize >= m_bufferSize)
            {
                m_bufferSize = bufferSize;
            }
            m_vRecv = new byte[m_bufferSize];
            // setto lo stato di connessione
            if (m_ipAddress == null)
            {
                // A missing peer address stores Any and starts the link in NoHost instead of
                // NoSocket; HoIPMaggiore then returns the server role.
                m_ipAddress = IPAddress.Any;
                m_strIpAddress = "Any address";
                Status = CConnessione.CON_NoHost;
            }
            else
            {
                m_strIpAddress = m_ipAddress.ToString();
                Status = CConnessione.CON_NoSocket;
            }

            switch (iGerarchia)
            {
                case CConnessione.GER_CLIENT:
                    Type = CConnessione.CON_Client;
                    break;

                case CConnessione.GER_SERVER:
                    Type = CConnessione.CON_Server;
                    break;

                default:                        // Imposto Client se il mio indirizzo è maggiore, Server se è minore
                    Type = this.HoIPMaggiore();
                    break;
            }

            // Also allocates the rate arrays, which SplitMsg and the send callback increment, so
            // they must exist before any traffic.
            AzzeraDatiInfo();
        }


        //
        // Destructor
        //
        ~CConnessione()  // distruttore non virtuale
        {
            // Closing from the finalizer also hands a client's local port back to the parent's
            // pool.
            this.ChiudiSocket();
        }
        #endregion costruttura e distruttore

        #region gestione base
        // 
        // AzzeraDatiInfo
        // metodo di pubblico di utilità: Azzera solo i dati informativi
        public void AzzeraDatiInfo()
        {
            // resetto i contatori
            KO = 0;
            // Resetting CharAttesi and m_nRecv also drops any partly assembled frame.
            W = 0;
            WOK = 0;
            R = 0;
            ROK = 0;
            CharAttesi = 0;
            m_nRecv = 0;
            MMInizializza();
        }


        // 
        // Init velocità di trasmissione/ricezione
        //
        public void MMInizializza()
        {
            // Six slots give slot 0 for the running interval plus five finished ten-second
            // intervals, a fifty-second window.
            MMIntervalli = 6;
            MMIn = new int[MMIntervalli];
            MMOut = new int[MMIntervalli];
            int i;
            DateTime now = DateTime.Now;

            for (i = (MMIntervalli - 1); i >= 0; i--)
            {
                MMIn[i] = 0;
                MMOut[i] = 0;
            }
            MMLastShift = now;
            MMMediaIn = 0;
            MMMediaOut = 0;

        }


        // 
        // Gestione dell'arrivo dei dati
        //
        public void SplitMsg(int bytesRead)
        {
            // ho ricevuto un messaggio, verifico di chi e' e me lo salvo nel mailbox corrispondente
            // se riesco a interpretarlo correttamente, diversamente lo ignoro
            string strDestinatario = "";
            byte[] buffer = null;

            // Only the client and server roles accept data; any other role traces the call and
            // ignores the bytes.
            if (Type != CConnessione.CON_Server && Type != CConnessione.CON_Client)
            {
                ipc.Trace("GetMessage unexpected", this);
                return;
            }

            // Bytes are read straight from the socket's receive buffer, so bytesRead must not
            // exceed its length.
            buffer = pSocket.buffer;

            lock (m_vRecv)
            {
                // The index is also advanced inside the loop by the start-byte and terminator
                // searches, so one pass can skip many bytes.
                for (int i = 0; i < bytesRead; i++)
                {
                    // prima situazione da trattare:
                    // non sono ancora a conoscenza del numero di caratteri che dovrò ricevere
                    if (CharAttesi <= 0)
                    {
                        if (m_bNaked)
                        {
                            // The target becomes the bytes already held plus this whole read, so
                            // the read always ends a naked frame.
                            CharAttesi = m_nRecv + bytesRead;  // recupera sempre tutto
                        }
                        else
                        {
                            // se previsto STX, c'è da trovarlo
                            if (iStx != -1 && CharAttesi == 0)
                            {
                                if (buffer[i] != iStx)
                                {                                   // se non c'è continua a cercarlo
                                    // Skips every byte up to the start byte, then traces the
                                    // skipped part.
                                    for (; (i < bytesRead) && (buffer[i] != iStx); i++) ;
                                    TraceMsg(buffer, 0, i, true);
                                    ipc.Trace(i.ToString() + " B discarded waiting for start byte STX", this);
                                    // With no start byte in this read, everything is dropped and
                                    // CharAttesi stays zero, so the search continues on the next
                                    // read.
                                    if (i >= bytesRead) break;
                                }

                                if (++i == bytesRead) { CharAttesi = -1; break; }  // -1: STX ended the read, its length comes next
                            }
                            // altrimenti da intendere come il primo chr

                            CharAttesi = buffer[i];
                            // A following byte below 32 is taken as the high length byte, because
                            // a name byte is a printable character; for example 0x2C then 0x01
                            // gives 44 + 256 = 300.
                            if (i + 1 < bytesRead && buffer[i + 1] < 32) CharAttesi += buffer[i + 1] * 256;
                            // With a start byte configured, the announced length is one larger
                            // than the bytes stored, so one is taken off.
                            if (iStx != -1) CharAttesi--;
                            m_nRecv = 0;
                        }
                    }

                    // On overrun the frame is counted in R and dropped, the byte at this position
                    // is lost, and the next byte is read as a new length.
                    if (m_nRecv >= m_bufferSize)
                    {
                        // Stavolta succede una endemica situazione irrecuperabile
                        R++;
                        ipc.Trace(string.Format("GetMessage buffer overrun. m_nRecv {0}, m_bufferSize {1}, CharAttesi {2}", m_nRecv, m_bufferSize, CharAttesi), this);
                        m_nRecv = 0;
                        CharAttesi = 0;
                    }
                    else
                    {
                        this.m_vRecv[this.m_nRecv++] = buffer[i];
                        // A frame is complete when the stored count equals the expected length.
                        if (this.CharAttesi == this.m_nRecv)
                        {
                            this.R++;
                            this.tLastRecv = DateTime.Now;

                            // Only framed messages are posted to mailboxes; a completed naked
                            // frame is only counted.
                            if (!this.m_bNaked)
                            {
                                // messaggio protetto con intestazione
                                // costruzione mailbox di destinazione
                                byte[] pMess = new byte[this.CharAttesi];

                                // quanti dati e quali?
                                int iLen = this.CharAttesi;  // lunghezza messaggio
                                int iInizioDati;              // indice da cui partono i dati

                                // Index 1 below 32 is the high length byte, so the frame has no
                                // name: it goes to the ROUTER mailbox and data starts at index 2.
                                if (this.m_vRecv[1] < 32)
                                {
                                    // il mittente è anonimo, deve ricevere i msg del peer connesso (Router)
                                    strDestinatario = "ROUTER";     // così il D_Type sarà GER_FREE
                                    iInizioDati = 2;                  // qui ci sono i dati
                                }
                                else
                                {
                                    // m_vRecv ha address alto 12 Byte (+ lunghezza msg), dati da 13^ 'posizione'

                                    // prendo la stringa mittente che rappresenta il destinatario per il sender

                                    // verifico la presenza del numero di porta e la escludo dalla ricerca della MB
                                    int iDelta = 12; // length of a SPX mailbox name
                                    // Without the peer port check the name field shrinks by two
                                    // bytes, and the data start moves with it.
                                    if (!this.m_bCheckPortaPeer)
                                        iDelta -= 2;

                                    // Thirteen bytes leave room for a trailing zero after a full
                                    // 12-byte name.
                                    byte[] cTempName = new byte[13];

                                    int iDeltaMB = 0;
                                    // Copying stops at the first zero byte or at the field width,
                                    // whichever comes first.
                                    while (iDeltaMB < iDelta && this.m_vRecv[1 + iDeltaMB] != 0)
                                    {
                                        cTempName[iDeltaMB] = this.m_vRecv[1 + iDeltaMB];
                                        iDeltaMB++;
                                    }

                                    ASCIIEncoding ascii = new ASCIIEncoding();
                                    string tempStr = ascii.GetString(cTempName);

                                    // GetString decodes all 13 bytes, so the zero padding must be
                                    // trimmed before the mailbox lookup.
                                    strDestinatario = tempStr.Trim(new char[] { '\0' });

                                    // Data always starts after the fixed-width field, whatever the
                                    // name's real length; for a 20-byte frame with a 12-byte
                                    // field, index 0 is the length, 1 to 12 the name and 13 to 19
                                    // seven data bytes.
                                    iInizioDati = 1 + iDelta;   // qui ci sono i dati

                                }

                                // ora rimettiamo a posto i parametri
                                // lunghezza consistente con ricezione
                                int l;
                                // A frame no longer than its header carries no data and is dropped
                                // without a trace.
                                if (iLen > iInizioDati)
                                {
                                    for (l = 0; iInizioDati + l < iLen; l++)
                                    {
                                        pMess[l] = this.m_vRecv[iInizioDati + l];
                                    }

                                    if (iEtx != -1)
                                    {
                                        // If the last stored byte is not the terminator, the rest
                                        // of this read up to the next terminator is traced and
                                        // skipped; if none is found the frame is counted and the
                                        // loop ends, otherwise it is still posted.
                                        if (iLen > 2 && this.m_vRecv[iLen - 1] != iEtx)
                                        {                                   // se non c'è continua a cercarlo
                                            int iEtxStart = i;
                                            for (; (i < bytesRead) && (buffer[i] != iEtx); i++) ;
                                            m_nRecv--;
                                            TraceMsg(buffer, iEtxStart, i - iEtxStart, true);
                                            ipc.Trace((i - iEtxStart).ToString() + " B discarded waiting for terminator byte ETX", this);
                                            if (i == bytesRead) { R++; break; }
                                        }
                                        // Leaves the terminator out of the payload: in the 20-byte
                                        // example, six bytes are posted instead of seven.
                                        iLen--;
                                    }

                                    if (iLen > iInizioDati)
                                    {
                                        // Chi_MAIL returns -8 for an unknown name, which is traced
                                        // below.
                                        int iMBmittente = ipc.Postino.Chi_MAIL(strDestinatario);
                                        if (iMBmittente >= 0)
                                        {
                                            // lo spidio sulla mailbox
                                            int iRC = ipc.Postino.Invio_MAIL(iMBmittente, iLen - iInizioDati, pMess);

                                            if (iRC >= 0)
                                            {
                                                // A successful post re-enables the trace for the
                                                // next failure.
                                                bPushMailError = false;
                                                ROK++;
                                            }
                                            else if (!bPushMailError)
                                            {
                                                bPushMailError = true;
                                                ipc.Trace("GetMessage Error in Push_MAIL(" + strDestinatario + "): " + iRC, this);
                                                // The allocation dump is written once per run of
                                                // failures, next to the error code.
                                                ipc.Trace(ipc.Postino.TraceMailboxAllocationStatus(), this);
                                            }
                                        }
                                        else
                                        {
                                            ipc.Trace("GetMessage unknown mailbox <" + strDestinatario + ">", this);
                                        }

                                    }
                                }

                            }

                            // Counted for every completed frame, naked or not, as input for the
                            // rate averages.
                            this.MMIn[0]++;
                            // The next byte starts a new frame; in framed mode m_nRecv is reset
                            // when its length byte is read.
                            this.CharAttesi = 0;
                        }
                    }
                }
            }

            // The whole read is traced after processing, in addition to any discarded parts traced
            // above.
            TraceMsg(buffer, 0, bytesRead, true);
            // Any reception marks the link OK, whatever status it had.
            Status = CConnessione.CON_OK;
        }


        //
        // Invio
        //
        private void PutMessaggio(byte[] buffer, int dim)
        {
            // With no socket the message is dropped; the caller has already taken it out of the
            // mailbox.
            if (this.pSocket == null)
                return;

            this.Status = CConnessione.CON_Sending;		// sets which sv is sending into StatusCode
            // The one-second timer bounds the send: the role checks turn a Sending status into
            // Error once it expires.
            this.RiarmaTimer(1);

            // Empty sends leave both timestamps unchanged; a real send also restarts the receive
            // timeout.
            if (dim > 0) this.tLastSend = this.tLastRecv = DateTime.Now;

            this.TraceMsg(buffer, 0, dim, false);
            try
            {
                // The connection is passed as state; the socket's send callback confirms the send,
                // counts WOK and puts the status back to OK.
                this.pSocket.m_Socket.BeginSend(buffer, 0, dim, SocketFlags.None, new AsyncCallback(this.pSocket.OnSendCallback), this);
            }
            catch (Exception ex)
            {
                // A send that fails before starting records the error code and puts the link in
                // Error, which the next Check turns into a close.
                ipc.SPXTCP_ErrorCode = (int)CErrorsTcp.etcpSendError;
                ipc.Trace("SendMessage error: " + ex.ToString(), this);
                Status = CConnessione.CON_Error;
            }

        }


        //
        // Shifta le matrici per le velocità medie di ricezione/trasmissione
        //
        public void MMShifta()
        {
            int i;
            DateTime now = DateTime.Now;
            // Each history slot covers ten seconds.
            int spazioIntervalliInSecondi = 10;
            TimeSpan spazioIntervalli = new TimeSpan(0, 0, 0, spazioIntervalliInSecondi, 0);

            // Callers may call this as often as they like; the history moves only once ten seconds
            // have passed.
            if ((now - MMLastShift) >= spazioIntervalli)	// passati spazioIntervalliInSecondi secondi
            {
                // Moves each count one slot older; the oldest count is dropped.
                for (i = (MMIntervalli - 1); i > 0; i--)
                {
                    MMIn[i] = MMIn[i - 1];
                    MMOut[i] = MMOut[i - 1];
                }
                MMIn[0] = MMOut[0] = 0;
                MMLastShift = now;

                float fSumIn = 0;
                float fSumOut = 0;
                // Slot 0 is left out because its interval has only just started.
                for (i = 1; i < MMIntervalli; i++)
                {
                    fSumIn += MMIn[i];
                    fSumOut += MMOut[i];
                }
                // Average per second over five slots of ten seconds: counts summing to 100 give
                // 100 / 50 = 2.0.
                MMMediaIn = fSumIn / ((MMIntervalli - 1) * spazioIntervalliInSecondi);
                MMMediaOut = fSumOut / ((MMIntervalli - 1) * spazioIntervalliInSecondi);

            }
        }

        // 
        // Determina il tipo di connessione confrontando indirizzo e porta locali con quelli del peer
        //
        private ulong HashAddrPort(IPAddress ipa, int port)
        {
            // l'addr e la porta vengono composti in un unico intero a 64 bit:
            // l'indirizzo nei 32 bit alti, la porta nei 32 bit bassi

            byte[] bAddr = ipa.GetAddressBytes();
            ulong ulRC = 0;

            // approccio KLUDGE per determinare un HEX UNIVOCO sia dell'addr, sia dell'addr+porta
            for (int i = 0; i < 4; i++)
            {
                ulRC <<= 8;
                ulRC |= bAddr[i];
            }
            ulRC <<= 32;
            ulRC |= (uint)port;

            return ulRC;
        }

        private int HoIPMaggiore()
        {
            // An unknown peer address or port always gives the server role.
            if (m_ipAddress.Equals(IPAddress.Any) || m_iPorta == 0)
                return CConnessione.CON_Server;

            // The local address and port come from the parent's own process description.
            ulong lAddrMine = HashAddrPort(ipc.My_Processo.m_ipAddr, ipc.My_Processo.m_iPorta);

            // ATTENTION!!! I compare the host IPAddr with the remote one!!!
            ulong lAddrPeer = HashAddrPort(m_ipAddress, m_iPorta);

            // Two processes configured with each other's address compare the same two values from
            // opposite sides, so one becomes client and the other server.
            if (lAddrMine > lAddrPeer)
                return CConnessione.CON_Client;

            if (lAddrMine < lAddrPeer)
                return CConnessione.CON_Server;

            // Equal values, a link to the process's own address and port, give the listening role.
            return CConnessione.CON_Listen;
        }

        // 
        // Nuova chiusura sockets per comporre efficientemente TCP e UDP
        // OSSIA la chiusura del singolo socket indipendente da quella delle Conn
        //
        public void ChiudiSocket()
        {
            if (pSocket != null)
            {
                try
                {
                    // regole di chiusura:
                    // se socket client: rimettere il numero di porta nell'elenco di quelli liberi
                    if (Type == CConnessione.CON_Client)
                    {
                        // A client's bound local port goes back to the parent's pool; the cast
                        // expects client links to hold a CClientSocket.
                        ipc.ReleasePort(((CClientSocket)pSocket).m_iMiaPorta);
                    }

                    if (this.pSocket.m_Socket != null)
                    {
                        // Clearing the reference lets the receive callback see a closed socket and
                        // stop.
                        pSocket.m_Socket.Close();
                        pSocket.m_Socket = null;
                    }
                }
                catch (Exception ex)
                {
                    ipc.Trace("CSocket Close error: " + ex.ToString(), this);
                }
            }
            // Set even when there was no socket, so the client check builds a new socket on its
            // next pass.
            Status = CON_NoSocket;
        }
        #endregion gestione base

        #region controllo dello stato della socket

        // 
        // Controllo dello Stato
        //
        public void Check()
        {

            if (Status == CON_OK)
            {
                // No reception within iTimeout seconds turns the link into Error.
                if (iTimeout > 0 && tLastRecv.AddSeconds(iTimeout) < DateTime.Now)
                {
                    this.Status = CON_Error;
                }

                // A keep-alive is an empty message sent through the parent to this link's alias.
                if (iAlive > 0 && tLastSend.AddSeconds(iAlive) <= DateTime.Now)
                {
                    this.ipc.SendData(null, 0, this.m_strAlias);
                    this.tLastSend = DateTime.Now;
                }
            }
            else if (Status != CON_Sending)
            {
                // While not connected, both timestamps follow the clock, so the timeout and the
                // keep-alive count from the moment the link returns to OK.
                this.tLastSend = this.tLastRecv = DateTime.Now;
            }

            bool bTrace = true;
            // controllo sulle varie tipologie
            switch (this.Type)
            {
                #region CON_Server
                case CConnessione.CON_Server:  // server TCP
                    {
                        this.CheckServer();
                    }
                    break;
                #endregion CON_Server

                #region CON_Client
                case CConnessione.CON_Client:				// client
                    {
                        this.CheckClient();

                        // Client setup states are not traced, to keep the reconnect cycle out of
                        // the trace.
                        if (Status == CON_Connecting || Status == CON_NoSocket || Status == CON_Created)
                        {
                            bTrace = false;
                        }
                        else
                        {
                            // The first status after Connecting is not traced here, because the
                            // connect callback has already traced it.
                            bTrace = cLastState != CON_Connecting;
                        }
                    }
                    break;
                #endregion CON_Client

                #region CON_Listen
                case CConnessione.CON_Listen:				// listening
                    {
                        this.CheckListen();
                    }
                    break;
                #endregion CON_Listen

                #region CON_None
                case CConnessione.CON_None:				// nessuno
                    {
                        // ovviamente la connessione è mantenuta per dati informativi ma null'altro viene fatto
                    }
                    break;
                #endregion CON_None
            }

            // Trace the status changing
            if (cLastState != Status)
            {
                // Sending to OK and OK to Sending happen on every message, so these changes are
                // not traced.
                if(cLastState == CON_Sending && Status == CON_OK)
                {
                    bTrace = false;
                }
                // tracing only important status changes not ...WOK..W..OK..WOK..W..OK..etc.
                if (cLastState == CON_OK && Status == CON_Sending)
                {
                    bTrace = false;
                }
                if (bTrace)
                {
                    ipc.Trace(this.StatoComeStringa(), this);
                }
                // Remembered even when not traced, so each change is seen only once.
                cLastState = Status;
            }
        }

        // 
        // Controllo dello Stato in ascolto
        //
        private void CheckListen()
        {

            switch (this.Status)
            {
                // A running listener needs no work from this check.
                case CConnessione.CON_OK:
                case CConnessione.CON_Down:
                    break;

                case CConnessione.CON_NoSocket:
                    {
                        // Creating a listener moves the link to Created; on failure it stays
                        // NoSocket and is retried on the next Check.
                        CListeningSocket l = new CListeningSocket(this);

                        bool bRC = l.Init();

                        if (!bRC)
                        {
                            ipc.Trace("CheckListen init Error", this);
                            ipc.SPXTCP_ErrorCode = (int)CErrorsTcp.etcpSocket;
                            return;
                        }

                        this.pSocket = l;
                        this.Status = CConnessione.CON_Created;
                    }
                    break;

                case CConnessione.CON_ToClose:
                    {
                        ChiudiSocket();
                    }
                    break;

                // An error closes the socket on the next pass.
                case CConnessione.CON_Error:
                    this.RiarmaTimer(5);
                    this.Status = CConnessione.CON_ToClose;
                    break;

                // Every other status is handled by the listening socket itself.
                default:
                    {
                        ((CListeningSocket)pSocket).Check();
                    }
                    break;
            }
        }


        // 
        // Controllo dello Stato di un server
        //
        private void CheckServer()
        {
            switch (Status)
            {
                // Sends every queued message; the loop stops once Ritiro_MAIL returns zero or a
                // negative code, such as -4 for an empty mailbox.
                case CON_OK:
                    {
                        // pesco da mamma postina il seguente:
                        int iRC;
                        do
                        {
                            byte[] b;
                            iRC = ipc.Postino.Ritiro_MAIL(m_iMail, out b);
                            if (iRC > 0)
                            {
                                PutMessaggio(b, iRC);
                                W++;
                            }
                        }
                        while (iRC > 0);
                    }
                    break;

                // Only the one-second send timer set by PutMessaggio is checked here.
                case CON_Sending:
                    {
                        // Se sono passati troppi secondi, chiudo la connessione per evitare blocchi
                        if (this.TOScaduto())
                        {
                            this.Status = CConnessione.CON_Error;
                            ipc.Trace("TimeOut Send", this);
                        }
                    }
                    break;

                case CConnessione.CON_Error:
                    {
                        this.RiarmaTimer(5);
                        this.Status = CConnessione.CON_ToClose;
                    }
                    break;

                case CConnessione.CON_ToClose:
                    {
                        ChiudiSocket();
                    }
                    break;

                // The server check never creates a socket; in these states it only waits.
                case CConnessione.CON_NoSocket:
                case CConnessione.CON_Down:
                    break;

                // Any other status, for example Created or NoHost, becomes Error and then goes
                // through the close path.
                default:
                    this.Status = CConnessione.CON_Error;
                    break;
            }
        }


        // 
        // Controllo dello Stato di un client
        //
        private void CheckClient()
        {
            switch (Status)
            {
                // Same draining as the server: each message is sent and counted in W.
                case CON_OK:
                    {         // pronto a qualcosa
                              // pesco da mamma postina il seguente:
                        int iRC;
                        do
                        {
                            byte[] b;
                            iRC = ipc.Postino.Ritiro_MAIL(m_iMail, out b);
                            if (iRC > 0)
                            {
                                PutMessaggio(b, iRC);
                                W++;
                            }
                        }
                        while (iRC > 0);
                    }
                    break;

                case CON_Sending:
                    {
                        // Se sono passati troppi secondi, chiudo la connessione per evitare blocchi
                        if (this.TOScaduto())
                        {
                            this.Status = CConnessione.CON_Error;
                            ipc.Trace("TimeOut Send", this);
                        }
                    }
                    break;

                case CConnessione.CON_Error:
                    {
                        this.RiarmaTimer(5);
                        this.Status = CConnessione.CON_ToClose;
                    }
                    break;

                case CConnessione.CON_ToClose:
                    {
                        this.ChiudiSocket();
                    }
                    break;

                // CClientSocket.Init returns true on failure; the socket is then closed, its port
                // released and the status left at NoSocket, so the next Check tries again.
                case CConnessione.CON_NoSocket:
                    {   // la nuova versione di Connect prepara il socket e legge la porta libera, per cui e' sufficiente una sola chiamata
                        CClientSocket cs = new CClientSocket(this, m_bufferSize);
                        bool bRC = cs.Init();
                        if (bRC)
                        {
                            cs.m_Socket.Close();
                            ipc.ReleasePort(cs.m_iMiaPorta);
                            ipc.Trace("CheckClient init error", this);
                            ipc.SPXTCP_ErrorCode = (int)CErrorsTcp.etcpSocket;
                            return;
                        }

                        // A new socket is bound but not yet connected; the client socket's own
                        // check starts the connection from Created.
                        this.pSocket = cs;
                        this.Status = CConnessione.CON_Created;
                    }
                    break;

                case CConnessione.CON_Down:
                    break;

                // Created, Connecting and Failed are handled by the client socket's check.
                default:
                    {
                        if (pSocket != null)
                        {
                            ((CClientSocket)pSocket).Check();
                        }
                    }
                    break;
            }
        }
        #endregion controllo dello stato della socket

        #region trace della gestione delle socket
        //
        // Traccia la gestione delle socket su file
        //
        private void TraceMsg(byte[] buffer, int from, int dim, bool io)
        {
            if (this.enableFullTrace)
            {
                StringBuilder sb = new StringBuilder();

                // The direction mark is followed by the payload, with the length bytes skipped.
                sb.Append(io ? "<< " : ">> ");
                int i = 0;
                int iIAddressLength = 0;

                if (this.m_bNaked)
                    i = 0;
                else
                {
                    // A high length byte below 32 means a two-byte prefix and no name; otherwise
                    // positions 1 to 12 hold the name (1 to 10 without the port check).
                    if (buffer[from + 1] < 32)
                        i = 2;
                    else
                    {
                        i = 1;

                        iIAddressLength = 13;

                        if (!this.m_bCheckPortaPeer)
                            iIAddressLength -= 2;
                    }
                }

                for (; i < dim; i++)
                {
                    // Name bytes are always printed as characters, payload bytes only when m_bText
                    // is set.
                    if (this.m_bText || i < iIAddressLength)
                    {
                        if (buffer[from + i] >= 32)
                            sb.AppendFormat("{0}", (char)buffer[from + i]);
                        else
                        {
                            // A zero inside the name ends it: the rest of the field is skipped and
                            // a space is printed.
                            if (buffer[from + i] == 0 && i < iIAddressLength)
                            {
                                i = iIAddressLength - 1;
                                sb.Append(" ");
                                continue;
                            }
                            // Control characters appear as their number between percent signs, for
                            // example %13%.
                            sb.AppendFormat("%{0}%", (int)buffer[from + i]);
                        }

                    }
                    else
                    {
                        // Without text mode each payload byte is printed as two hex digits.
                        sb.AppendFormat("{0:X2}", buffer[from + i]);
                    }
                }

                this.ipc.Trace(sb.ToString(), this);
            }
        }
        #endregion trace della gestione delle socket

        #region funzioni di utilità
        // 
        // Formattazione semplificata del tipo di connessione
        //
        public string TipoComeStringa()
        {
            string M = "";
            string N = "";

            switch (this.m_iProto)
            {
                case CConnessione.PROTO_UDP:
                    N = "UDP.";
                    break;

                case CConnessione.PROTO_TCP:
                    N = "TCP.";
                    break;

                default:
                    N = "???";
                    break;
            }

            switch (this.Type)
            {
                case CConnessione.CON_Client:
                    M = "Client";
                    break;

                case CConnessione.CON_Server:
                    M = "Server";
                    break;

                case CConnessione.CON_Listen:
                    M = "Listen";
                    break;

                default:
                    M = "???";
                    break;
            }

            // For example a TCP client gives "TCP.Client".
            return N + M;
        }

        // 
        // Formattazione semplificata dell'attuale stato della connessione
        //
        public string StatoComeStringa()
        {
            string st = "";

            switch (this.Status)
            {
                case CConnessione.CON_OK:
                    st = "Connection OK";
                    break;

                case CConnessione.CON_Connecting:
                    st = "Connecting";
                    break;

                case CConnessione.CON_Error:
                    st = "Error";
                    break;

                case CConnessione.CON_Failed:
                    st = "Failed";
                    break;

                case CConnessione.CON_Down:
                    st = "Connection DOWN";
                    break;

                case CConnessione.CON_Closing:
                    st = "Closing";
                    break;

                case CConnessione.CON_Listening:
                    st = "Listening";
                    break;

                case CConnessione.CON_NoSocket:
                    st = "Socket NULL";
                    break;

                case CConnessione.CON_Created:
                    st = "Socket Created";
                    break;

                case CConnessione.CON_ToClose:
                    st = "Socket To Close";
                    break;

                case CConnessione.CON_Sending:
                    st = "Sending";
                    break;
                case CConnessione.CON_NoHost:
                    st = "No Host Found";
                    break;

                default:
                    st = "Unknown Status";
                    break;
            }

            return st;
        }


        //
        // Test sul timeout in corso
        //
        public bool TOScaduto()
        {
            // True strictly after TimeStart plus TimeOut.
            return DateTime.Now > (this.TimeStart + this.TimeOut);
        }

        // 
        // Riarmo del timer di connessione
        //
        public void RiarmaTimer(int iSecondi)
        {
            // Restarts the window: after RiarmaTimer(10), TOScaduto turns true just over ten
            // seconds later.
            this.TimeStart = DateTime.Now;
            this.TimeOut = new TimeSpan(0, 0, iSecondi);
        }
        #endregion funzioni di utilità

        // Dump su stringa di un buffer
        public String ParseBuffer( byte[] buffer , int len )
        {
            String xBuffer="";
            for ( int i=0; i < len; i++)
            {
                // Values are written in decimal with a trailing space each, so bytes 1 and 255
                // give "1 255 ".
                xBuffer += buffer[i].ToString() + " " ;
            }
            return xBuffer;
        }
    }

    #region gestione della clientsocket
    // 
    // Apertura di una socket client
    //
    public class CClientSocket : CSocket
    {
        /// <summary>
        /// Local port taken from the parent's pool in Init and handed back by ChiudiSocket.
        /// </summary>
        public int m_iMiaPorta;
        private int m_bufferSize = 2048;

        public CClientSocket(CConnessione pConnessione, int bufferSize = 2048)
        {
            // The socket is created here, so each connection attempt needs a new CClientSocket.
            m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_Conn = pConnessione;
            if (bufferSize >= m_bufferSize)
            {
                m_bufferSize = bufferSize;
            }
            buffer = new byte[m_bufferSize];
        }

        // lo scopo primario di questo metodo è il RESET & INIZIALIZZA del client
        public bool Init()
        {
            // Returns true on failure and false on success.
            bool RC = false;

            // Connection counters and any partial frame are reset for the new socket.
            m_Conn.AzzeraDatiInfo();
            // Holds the name of the option being set, so a failure trace names it.
            string sV = "";

            try
            {
                sV = "ReuseAddress";
                m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                sV = "DontLinger";
                m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, 1);

                sV = "KeepAlive";
                m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);

                // Nagle's algorithm is turned off only when the parent asks for it.
                if (m_Conn.ipc.bNoDelay)
                {
                    sV = "NoDelay";
                    m_Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);
                }
            }

            catch (Exception ex)
            {
                m_Conn.ipc.Trace("SetSocketOption " + sV + ": " + ex.ToString(), m_Conn);
                RC = true;
            }

            try
            {
                // The socket is bound to the process's own address and a port from the parent's
                // pool before connecting.
                m_iMiaPorta = m_Conn.ipc.NextPorta();

                // creazione del socketClient servizio su rete disponibile
                IPEndPoint miaPrefEP = new IPEndPoint(m_Conn.ipc.My_Processo.m_ipAddr, m_iMiaPorta);
                m_Conn.ipc.Trace("Bind port " + m_iMiaPorta, m_Conn);
                this.m_Socket.Bind(miaPrefEP);
            }

            catch (Exception ex)
            {
                m_Conn.ipc.Trace("ClientSocket.Bind " + ex.ToString(), m_Conn);
                RC = true;
            }
            return RC;
        }

        public void Check()
        {
            switch (m_Conn.Status)
            {
                // Start open connection (could be same socket reopening)
                case CConnessione.CON_Created:
                    {
                        // Connecting gets ten seconds before the check turns it into Error.
                        m_Conn.RiarmaTimer(10);
                        m_Conn.Status = CConnessione.CON_Connecting;
                        // A connect that fails to start goes straight to Error.
                        if (!Connect())
                        {
                            m_Conn.Status = CConnessione.CON_Error;
                        }
                    }
                    break;
                // waiting for connect callback to return failed or success
                case CConnessione.CON_Connecting:
                    {
                        if (m_Conn.TOScaduto())
                        {
                            m_Conn.Status = CConnessione.CON_Error;
                            m_Conn.RiarmaTimer(10);
                        }
                    }
                    break;
                case CConnessione.CON_Failed:
                    {
                        // A peer close is not retried at once: the link waits for the running
                        // timer, then goes to Error with five seconds more.
                        if (m_Conn.TOScaduto())
                        {
                            m_Conn.Status = CConnessione.CON_Error;
                            m_Conn.RiarmaTimer(5);
                        }
                    }
                    break;
            }
        }

        private bool Connect()
        {
            bool ToReturn = true;
            m_Conn.m_ConnEndPoint = new IPEndPoint(m_Conn.m_ipAddress, m_Conn.m_iPorta);
            m_Conn.ipc.Trace("Connecting to " + m_Conn.m_ipAddress + ":" + m_Conn.m_iPorta, m_Conn);
            try
            {
                // The raw socket is passed as state and read back by the connect callback.
                m_Socket.BeginConnect(m_Conn.m_ConnEndPoint, new AsyncCallback(OnConnectCallback), m_Socket);
            }
            catch (Exception ex)
            {
                m_Conn.ipc.SPXTCP_ErrorCode = (int)CErrorsTcp.etcpConnError;
                m_Conn.ipc.Trace("CClientSocket::Connect: " + ex.ToString(), m_Conn);
                ToReturn = false;
            }
            return ToReturn;
        }

        private void OnConnectCallback(IAsyncResult ar)
        {
            // A link already being closed ignores the late result.
            if (m_Conn.Status == CConnessione.CON_ToClose) return;

            Socket s = (Socket)ar.AsyncState;

            // If not connected, EndConnect is not called and the status stays Connecting, so the
            // ten-second timer in Check turns it into Error.
            if (!s.Connected)
            {
                return;
            }
            try
            {
                s.EndConnect(ar);
                // Counts successful connections for this link.
                m_Conn.ContaUP++;
                m_Conn.Status = CConnessione.CON_OK;
                m_Conn.ipc.Trace(m_Conn.StatoComeStringa(), m_Conn);
            }
            catch (Exception ex)
            {
                m_Conn.ipc.SPXTCP_ErrorCode = (int)CErrorsTcp.etcpConnect;
                m_Conn.ipc.Trace("CClientSocket::OnConnect failed: " + ex.ToString(), m_Conn);
                m_Conn.Status = CConnessione.CON_Error;
            }

            // si mette in ascolto per la ricezione
            try
            {
                // Reception starts right after connecting and then re-arms itself from the receive
                // callback.
                if (this.m_Socket != null)
                    this.m_Socket.BeginReceive(buffer, 0, m_bufferSize, SocketFlags.None, new AsyncCallback(OnReceiveCallback), this.m_Socket);
            }
            catch (Exception ex)
            {
                m_Conn.ipc.Trace("CClientSocket::BeginReceive " + ex.ToString(), m_Conn);
            }

            m_Conn.RiarmaTimer(5);

        }

        // 
        // Callback: ricezione di un messaggio
        //
        // llamada recurrentemente de la funcion de ricepcion counB_recibe en modo no bloqueante
        // la funcion de recepcion es recurrente y se realiza de forma asincrona
        //
        // A ATENCAO:
        // >>> A LEITURA NAO BLOQUEANTE DA WSOCK SO RETORNA QUANDO EXISTIR ALGO NO BUFFER DA SOCKET PARA COPIAR
        private void OnReceiveCallback(IAsyncResult ar)
        {
            // antes de la llamada de EndReceive hay que verificar que no hay una situación anormal en
            // el socket, si m_socket=null hay un error critico y hay que desconectar. Ademas hay que
            // verificar el estado de la interfaz, aunque que pase por aqui es completamente anormal ya
            // que la interfaz esta desconectada

            // SE IL PEER DENTRO LA STESSA SOCKET CHIUDE, DA` BUONO ERRORE 10054
            // (connessione chiusa da FIN del peer), QUESTO DEVE BLOCCARE TUTTE LE SOCKET, O ALMENO
            // USCIRE DALLA EndRecvCallback

            if (this.m_Socket == null || m_Conn.Status == CConnessione.CON_ToClose || m_Conn.Status == CConnessione.CON_NoSocket)
            {
                // After close, or with the socket gone, the result is ignored and no new read is
                // started.
                return;
            }

            int bytesRead = 0;
            try
            {
                bytesRead = this.m_Socket.EndReceive(ar);  // recupero quanto ricevuto
                // Zero bytes means the peer closed the connection; no new read is started.
                if (bytesRead <= 0)
                {
                    //  la condizione di bytesRead = 0 indica l'avvenuta disconnessione lato peer
                    m_Conn.Status = CConnessione.CON_Failed;
                }
                else
                {
                    // SplitMsg reads from the connection's pSocket buffer, so this socket must be
                    // the connection's pSocket.
                    m_Conn.SplitMsg(bytesRead);
                    try
                    {
                        // The next read is started only after the current bytes are processed, so
                        // the buffer is not overwritten mid-parse.
                        if (this.m_Socket.Connected)
                            this.m_Socket.BeginReceive(buffer, 0, m_bufferSize, SocketFlags.None, new AsyncCallback(OnReceiveCallback), this);
                    }
                    catch (Exception ex)
                    {
                        m_Conn.ipc.Trace("CClientSocket::OnReceive: " + ex.ToString(), m_Conn);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Conn.ipc.Trace("CClientSocket error: " + ex.ToString(), m_Conn);
                // Any receive error puts the link in Error, which leads to a close and a new
                // connection.
                m_Conn.Status = CConnessione.CON_Error;
            }
        }

    }
    #endregion gestione della clientsocket

}
