/*
 * Helpers the tests build their CIPC processes with: New writes a process's own init file, Start
 * adds Init_SPX and a wait for the listening state, and the other helpers wrap byte conversion and
 * polling. Each wait goes through WaitFor and fails an assertion when its time runs out.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using IPCLib;
using Xunit;

// Processes are named P<port>: processi.ini in the working folder gives each 127.0.0.1 and its
// port (20 apart, the peer-port window), plus FAR on 127.0.0.2, an address this host lacks.
static class Ipc
{
    /// <summary>
    /// Runs before the first use of Ipc, so processi.ini exists before New makes any CIPC; the loop
    /// writes 50 names, P21000 to P21980.
    /// </summary>
    static Ipc()
    {
        StringBuilder sb = new StringBuilder("[PROCESSI]\n");
        for (int port = 21000; port < 22000; port += 20)
        {
            sb.Append("P" + port + "=127.0.0.1 " + port + "\n");
        }
        sb.Append("FAR=127.0.0.2 22000\n");
        File.WriteAllText("processi.ini", sb.ToString());
    }

    public static CIPC New(string proc, string lines)
    {
        CIPC ipc = new CIPC();
        ipc.strInitFile = Path.GetFullPath("ipc" + proc + ".ini");
        File.WriteAllText(ipc.strInitFile, lines);
        ipc.DisableTraceSuFile();   // Init_SPX would trace beside the testhost
        return ipc;
    }

    // starts P<port> with its init file and waits until it listens
    public static CIPC Start(int port, string lines)
    {
        CIPC ipc = New("P" + port, lines);
        Assert.Equal(0, ipc.Init_SPX("P" + port));
        Assert.True(WaitFor(() => ipc.InfoDebug_SPX("P" + port) == 'L'), "P" + port + " does not listen");
        return ipc;
    }

    /// <summary>
    /// Polls every 20 ms; done runs at least once, and false means the deadline passed with done
    /// still false.
    /// </summary>
    public static bool WaitFor(Func<bool> done, int seconds = 20)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.Now > end) return false;
            Thread.Sleep(20);
        }
        return true;
    }

    public static void Up(CIPC a, string b)
    {
        Assert.True(WaitFor(() => a.Info_SPX(b) == 1), b + " is not up: " + a.InfoDebug_SPX(b));
    }

    public static int Send(CIPC from, string to, string msg, string mail = "")
    {
        // ASCII gives one byte per char, so msg.Length is also the byte count.
        return from.SendData(Encoding.ASCII.GetBytes(msg), msg.Length, to, mail);
    }

    public static string Receive(CIPC ipc, string sender = "")
    {
        byte[] buf = null;
        int n = 0;
        // The lambda captures n and buf, so after the wait only the first n bytes of the last poll
        // are decoded.
        Assert.True(WaitFor(() => (n = ipc.ReceiveData(out buf, sender)) > 0, 10), "nothing received");
        return Encoding.ASCII.GetString(buf, 0, n);
    }

    public static string ReceiveMail(CIPC ipc, int mbox)
    {
        byte[] buf = null;
        Assert.True(WaitFor(() => ipc.Postino.Ritiro_MAIL(mbox, out buf) > 0, 10), "no mail");
        return Encoding.ASCII.GetString(buf);
    }
}
