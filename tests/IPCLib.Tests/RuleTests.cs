/*
 * Checks rules of the IPC library through the Ipc helpers: a process must find its own address, a
 * raw TCP client from outside a peer's port window is refused unless the protocol is TCP5T, and
 * messages and mails arrive whole under both the naked and the STX/ETX framing. Each socket test
 * uses its own block of ports, and every started CIPC is closed in a finally block so a failed
 * assert leaves no listener behind.
 */
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IPCLib;
using Xunit;

// The rules the jobs rest on: own address checks, the peer-port window, the framings.
public class OwnAddress
{
    [Theory]
    [InlineData("NOADDR", CErrorsTcp.etcpAddrProcesso, "ip-address not defined for process \"NOADDR\"")]
    [InlineData("FAR", CErrorsTcp.etcpMyIpError, "wrong ip-address for process \"FAR\"")]
    public void MissingOrForeignOwnAddressFails(string proc, CErrorsTcp error, string text)
    {
        // Each case names a process whose own address is either absent or wrong, so Init_SPX must
        // fail before any socket is used.
        CIPC x = Ipc.New(proc, "");
        // Init_SPX returns the error code as an int, so the enum value is cast for the comparison.
        Assert.Equal((int)error, x.Init_SPX(proc));
        // Only the tail of the error text is fixed here, so the check uses EndsWith.
        Assert.EndsWith(text, x.GetError_SPX());
        x.Close_SPX();
    }
}

public class PortWindow
{
    [Theory]
    [InlineData(21800, "TCP", false)]
    [InlineData(21840, "TCP5T", true)]
    public void PeerOutsideThePortWindowIsRefusedUnlessUnchecked(int port, string proto, bool accepted)
    {
        // For port 21800 the peer is P21820, whose window is 21820 to 21839, while the raw client
        // below connects from an ephemeral port.
        string peer = "P" + (port + 20);   // configured, never started: its ports are port+20..+39
        CIPC s = Ipc.Start(port, proto + " " + peer);
        try
        {
            using (TcpClient raw = new TcpClient("127.0.0.1", port))  // from an ephemeral port
            {
                // With a receive timeout, a connection that s leaves open makes Read throw after
                // five seconds instead of hanging the test.
                raw.ReceiveTimeout = 5000;
                if (accepted)
                {
                    Ipc.Up(s, peer);
                }
                else
                {
                    Assert.Equal(0, raw.GetStream().Read(new byte[1], 0, 1));  // closed by s
                    // After the refusal the peer still reports 0 from Info_SPX.
                    Assert.Equal(0, s.Info_SPX(peer));
                }
            }
        }
        finally { s.Close_SPX(); }
    }
}

public class Framing
{
    [Theory]
    [InlineData(21880, "naked")]
    [InlineData(21920, "stx etx")]
    public void MessagesAndMailsArriveWhole(int port, string options)
    {
        // For port 21880, a is P21880 listening on 21880 and b is P21900 listening on 21900, and
        // each names the other as its peer.
        string pa = "P" + port, pb = "P" + (port + 20);
        CIPC a = Ipc.Start(port, "TCP " + pb + " " + options);
        CIPC b = Ipc.Start(port + 20, "TCP " + pa + " " + options);
        try
        {
            // Both sides are brought up before any send, so the first message finds a connection
            // in each direction.
            Ipc.Up(a, pb);
            Ipc.Up(b, pa);
            Ipc.Send(a, pb, "from a to b");
            Assert.Equal("from a to b", Ipc.Receive(b, pa));
            Ipc.Send(b, pa, "from b to a");
            Assert.Equal("from b to a", Ipc.Receive(a, pb));
            // Mail is checked only with framing, because a naked connection carries no mail name.
            if (options != "naked")   // a naked connection carries the bare payload, no mail name
            {
                // The mailbox is fetched before the send, and its handle is then used to read the
                // mail back.
                int mbox = b.Postino.Get_MAIL("NEWS");
                Ipc.Send(a, pb, "to mailbox", "NEWS");
                Assert.Equal("to mailbox", Ipc.ReceiveMail(b, mbox));
            }
        }
        finally { a.Close_SPX(); b.Close_SPX(); }
    }

    [Fact]
    public void StartByteEndingAReadStillStartsTheMessage()
    {
        CIPC s = Ipc.Start(21960, "TCP5T P21980 stx etx");
        try
        {
            // NoDelay stops the one-byte write from being held back and joined to the next write.
            using (TcpClient raw = new TcpClient("127.0.0.1", 21960) { NoDelay = true })
            {
                Ipc.Up(s, "P21980");
                raw.GetStream().Write(new byte[] { 2 }, 0, 1);  // STX alone, then length, body, ETX
                // The pause lets s take the STX in a read of its own, so the length, body and ETX
                // come in a later read.
                Thread.Sleep(300);
                raw.GetStream().Write(new byte[] { 9, 0, (byte)'s', (byte)'p', (byte)'l', (byte)'i', (byte)'t', 3 }, 0, 8);
                Assert.Equal("split", Ipc.Receive(s));
            }
        }
        finally { s.Close_SPX(); }
    }

    [Fact]
    public void MailWithoutMailboxReadsBackItsBody()
    {
        // Only the body is set, so FillBuffer builds the buffer with no mail name.
        TCP_Mail sent = new TCP_Mail { Msg = Encoding.ASCII.GetBytes("body") };
        sent.FillBuffer();
        TCP_Mail read = new TCP_Mail { Buffer = sent.Buffer };
        read.FillData();
        // Read back, the mail name is twelve zero bytes while the body is kept unchanged.
        Assert.Equal(new byte[12], read.Mail);
        Assert.Equal("body", Encoding.ASCII.GetString(read.Msg));
    }
}
