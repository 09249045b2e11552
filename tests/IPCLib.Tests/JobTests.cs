/*
 * Each test builds live CIPC processes on loopback from init files naming their peers, waits until
 * the links report up, checks one feature and closes every process in a finally block, so a failed
 * assertion still closes them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using IPCLib;
using Xunit;

// One test per job I1-I8, each class on its own ports (classes run in parallel).
public class I1_Connect
{
    [Fact]
    public void StartFromInitFilesAndConnect()
    {
        // a starts at once, while b is only created, so SetConn can add b's link to P21000 before
        // b's own Init_SPX.
        CIPC a = Ipc.Start(21000, "TCP P21020");
        CIPC b = Ipc.New("P21020", "");
        b.SetConn("P21000", "TCP");     // queued until Init_SPX writes it into the init file
        try
        {
            Assert.Equal(0, b.Init_SPX("P21020"));
            Assert.Equal("", b.GetError_SPX());
            Assert.Contains("TCP P21000", File.ReadAllText(b.strInitFile));
            // Each side must see the other up: a through its init file, b through the link added
            // by SetConn.
            Ipc.Up(a, "P21020");
            Ipc.Up(b, "P21000");
        }
        finally { a.Close_SPX(); b.Close_SPX(); }
    }
}

public class I2_SendReceive
{
    [Fact]
    public void BothWaysToAListAndBroadcast()
    {
        CIPC a = Ipc.Start(21100, "TCP P21120\nTCP P21140");
        CIPC b = Ipc.Start(21120, "TCP P21100");
        CIPC c = Ipc.Start(21140, "TCP P21100");
        try
        {
            Ipc.Up(a, "P21120");
            Ipc.Up(a, "P21140");
            Ipc.Send(b, "P21100", "from b");
            Assert.Equal("from b", Ipc.Receive(a));
            Ipc.Send(a, "P21120;P21140", "to the list");
            Assert.Equal("to the list", Ipc.Receive(b));
            Assert.Equal("to the list", Ipc.Receive(c));
            // Broadcast returns 2 here, matching the two peers in a's init file, and each of them
            // gets the message.
            Assert.Equal(2, Ipc.Send(a, "broadcast", "to all"));
            Assert.Equal("to all", Ipc.Receive(b));
            Assert.Equal("to all", Ipc.Receive(c));
        }
        finally { a.Close_SPX(); b.Close_SPX(); c.Close_SPX(); }
    }
}

public class I3_Mailbox
{
    [Fact]
    public void NamedMailboxGetsItsMail()
    {
        CIPC a = Ipc.Start(21200, "TCP P21220");
        CIPC b = Ipc.Start(21220, "TCP P21200");
        try
        {
            Ipc.Up(a, "P21220");
            // Get_MAIL gives b a mailbox number for NEWS, and Chi_MAIL must find the same number
            // by name.
            int mbox = b.Postino.Get_MAIL("NEWS");
            Assert.Equal(mbox, b.Postino.Chi_MAIL("NEWS"));
            Ipc.Send(a, "P21220", "to mailbox NEWS", "NEWS");
            Assert.Equal("to mailbox NEWS", Ipc.ReceiveMail(b, mbox));
            // With its one message taken, the mailbox answers -4 to another Ritiro_MAIL.
            Assert.Equal(-4, b.Postino.Ritiro_MAIL(mbox, out byte[] none));
            Assert.True(b.ReceiveData(out none, "") <= 0);  // not in the router mailbox
        }
        finally { a.Close_SPX(); b.Close_SPX(); }
    }
}

public class I4_StatusAndClose
{
    [Fact]
    public void StatusCloseAndReconnect()
    {
        CIPC a = Ipc.Start(21300, "TCP P21320");
        CIPC b = Ipc.Start(21320, "TCP P21300");
        try
        {
            Ipc.Up(a, "P21320");
            // With the link up, InfoDebug_SPX reports 'C', and the connection is the only one, at
            // index 0, in state 1.
            Assert.Equal('C', a.InfoDebug_SPX("P21320"));
            Assert.Equal(1, a.ConnectionCount);
            CConnectionInfo info = a.Info_SPX(0);
            Assert.Equal("P21320", info.name);
            Assert.Equal(1, info.state);
            Assert.Equal(-1, a.Info_SPX("nobody"));
            Assert.Equal('N', a.InfoDebug_SPX("nobody"));
            Assert.NotNull(a.GetConn("P21320"));

            // Closing one named link is not meant to end it: the wait passes only once ContaUP is
            // at least 2 and both sides report 1 again.
            Assert.Equal(0, b.Close_SPX("P21300"));
            Assert.True(Ipc.WaitFor(() => b.GetConn("P21300").ContaUP >= 2 && b.Info_SPX("P21300") == 1 && a.Info_SPX("P21320") == 1), "no reconnection");

            // After a full Close_SPX, a no longer knows P21320, and b must see its side drop to 0.
            a.Close_SPX();
            Assert.Equal(-1, a.Info_SPX("P21320"));
            Assert.True(Ipc.WaitFor(() => b.Info_SPX("P21300") == 0), "still up after Close_SPX");
        }
        finally { a.Close_SPX(); b.Close_SPX(); }
    }
}

public class I5_Trace
{
    [Fact]
    public void TraceToFileRotatesAndStops()
    {
        CIPC a = Ipc.Start(21400, "");
        string log = Path.GetFullPath("trace21400.log");
        File.Delete(log + ".bak");
        // At 1,000,001 characters the log is expected to be moved to .bak by the first Trace,
        // which then starts a new file whose first line is today's date.
        File.WriteAllText(log, new string('x', 1000001));
        try
        {
            a.EnableTraceSuFile(log);
            a.Trace("first line");
            Assert.Equal(1000001, new FileInfo(log + ".bak").Length);
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), lines[0]);
            // A trace line ends with " - ", the process name in parentheses and the text.
            Assert.Contains(lines, l => l.EndsWith(" - (P21400) first line"));
            a.DisableTraceSuFile();
            a.Trace("second line");
            Assert.DoesNotContain("second line", File.ReadAllText(log));
        }
        finally { a.Close_SPX(); }
    }
}

public class I6_AddressBook
{
    [Fact]
    public void SetAndGetAddress()
    {
        // A fresh temporary folder keeps this address book apart from other runs.
        string dir = Path.Combine(Path.GetTempPath(), "ipcbook" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        CIPC.SetAddress("ONE", "127.0.0.1", 21500, dir);
        CIPC.SetAddress("TWO", "localhost", 21520, dir);
        // The later SetAddress for ONE wins: GetAddress gives 21540, not 21500, and TWO keeps its
        // own entry.
        CIPC.SetAddress("ONE", "127.0.0.1", 21540, dir);
        CIPC.GetAddress("ONE", out string addr, out int port, dir);
        Assert.Equal("127.0.0.1 21540", addr + " " + port);
        CIPC.GetAddress("TWO", out addr, out port, dir);
        Assert.Equal("localhost 21520", addr + " " + port);
        CIPC.GetAddress("NONE", out addr, out port, dir);
        Assert.Equal("localhost 0", addr + " " + port);
        Directory.Delete(dir, true);
    }
}

public class I7_Window
{
    [Fact]
    public void LookListsTheConnections()
    {
        CIPC a = Ipc.Start(21600, "TCP P21620");
        CIPC b = Ipc.Start(21620, "TCP P21600");
        try
        {
            Ipc.Up(a, "P21620");
            // Look_SPX opens a CListaConnessioniForm; the test expects exactly one open and reads
            // its only ListView.
            a.Look_SPX();
            Form form = Application.OpenForms.OfType<CListaConnessioniForm>().Single();
            ListView list = form.Controls.OfType<ListView>().Single();
            Func<string, bool> shows = state =>
            {
                // DoEvents handles this thread's pending window messages before each look, so
                // updates can reach the list.
                Application.DoEvents();
                // The peer is expected in the second of two rows, with its state text in the
                // fourth column.
                return list.Items.Count == 2 && list.Items[1].Text == "P21620" && list.Items[1].SubItems[3].Text == state;
            };
            Assert.True(Ipc.WaitFor(() => shows("Connection OK")), "the list does not show P21620 up");
            b.Close_SPX();
            Assert.True(Ipc.WaitFor(() => !shows("Connection OK")), "the list is not refreshed");
            form.Close();
        }
        finally { a.Close_SPX(); b.Close_SPX(); }
    }
}

public class I8_Monitor
{
    [Fact]
    public void MonitorAnswersWithStatusAndLogPages()
    {
        CIPC a = Ipc.Start(21700, "TCP P21720");
        CIPC b = Ipc.Start(21720, "TCP P21700");
        try
        {
            Ipc.Up(a, "P21720");
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = 5000;
                Func<string, string> ask = q =>
                {
                    // The monitor of P21700 answers on port 21701, one above its IPC port.
                    udp.Send(Encoding.ASCII.GetBytes(q), q.Length, new IPEndPoint(IPAddress.Loopback, 21701));
                    IPEndPoint from = null;
                    return Encoding.ASCII.GetString(udp.Receive(ref from));
                };
                // Query 0 answers with key=value lines: keys 1 to 3 give the process's name and
                // addresses, and keys 11 to 14 give the peer's name, endpoint, kind and state.
                Assert.True(Ipc.WaitFor(() => ask("0").Contains("11=P21720\n12=127.0.0.1:21720\n13=TCP.Server\n14=Connection OK\n")));
                Assert.StartsWith("1=P21700\n2=127.0.0.1\n3=127.0.0.1:21700\n", ask("0"));
                ask("1=P21720");    // turns on the connection's full trace
                Ipc.Send(a, "P21720", "traced");
                Assert.Equal("traced", Ipc.Receive(b));
                // Once the message has passed, the same query answers with a 21= line for the
                // connection.
                Assert.Contains("21=", ask("1=P21720"));
            }
        }
        finally { a.Close_SPX(); b.Close_SPX(); }
    }
}
