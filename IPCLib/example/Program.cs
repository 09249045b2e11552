/*
 * Runs two IPC processes, A and B, inside one program to exercise the library end to end. Main
 * writes default configuration files where they are absent and starts both endpoints with Start.
 * It then uses WaitFor to poll until each side reports the other at state 1. After that it
 * exchanges one plain message each way and one message for B's mailbox NEWS, and prints each
 * side's counters with PrintStatus. Each step after connecting waits at most 10 seconds, and a
 * timeout there does not end the run: Text prints whatever the last poll left in buf.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IPCLib;

// Two IPC processes A and B on 127.0.0.1, configured by processi.ini, ipcA.ini and ipcB.ini
// (written into the working folder when missing): they connect, send a message each way and a
// named-mailbox message, print their connection status and, with "look [seconds]", open A's
// connection list window (until it is closed, or for the seconds given).
namespace IPCLibExample
{
    class Program
    {
        static int Main(string[] args)
        {
            // Files that already exist are left untouched, so edited addresses or ports survive
            // later runs.
            WriteIfMissing("processi.ini", "[PROCESSI]\nA=127.0.0.1 15000\nB=127.0.0.1 16000\n");
            WriteIfMissing("ipcA.ini", "TCP B\n");
            WriteIfMissing("ipcB.ini", "TCP A\n");

            CIPC a = Start("A");
            CIPC b = Start("B");
            // Start has already printed the error text, so this only sets exit code 1.
            if (a == null || b == null) return 1;

            // This example treats state 1 from Info_SPX(name) as connected, and it needs that in
            // both directions within 30 seconds.
            if (!WaitFor(() => a.Info_SPX("B") == 1 && b.Info_SPX("A") == 1, 30))
            {
                Console.WriteLine("A and B did not connect: A sees B '" + a.InfoDebug_SPX("B") + "', B sees A '" + b.InfoDebug_SPX("A") + "'");
                return 1;
            }
            Console.WriteLine("A and B connected");

            Send(a, "B", "hello B, this is A", "");
            Send(b, "A", "hello A, this is B", "");
            byte[] buf = null;
            // Send passed an empty mailbox name for these two messages, and ReceiveData polls with
            // the same empty name.
            WaitFor(() => b.ReceiveData(out buf, "") > 0, 10);
            Console.WriteLine("B received: " + Text(buf));
            WaitFor(() => a.ReceiveData(out buf, "") > 0, 10);
            Console.WriteLine("A received: " + Text(buf));

            // B takes the NEWS mailbox handle before A sends to it, and Ritiro_MAIL then polls by
            // that handle.
            int mbox = b.Postino.Get_MAIL("NEWS");
            Send(a, "B", "to mailbox NEWS", "NEWS");
            WaitFor(() => b.Postino.Ritiro_MAIL(mbox, out buf) > 0, 10);
            Console.WriteLine("B's mailbox NEWS received: " + Text(buf));

            PrintStatus(a);
            PrintStatus(b);

            if (args.Length > 0 && args[0] == "look")
            {
                // With no seconds argument the limit is int.MaxValue / 1000 = 2147483 seconds, so
                // in practice the window stays until closed. A non-numeric argument makes
                // int.Parse throw.
                int seconds = args.Length > 1 ? int.Parse(args[1]) : int.MaxValue / 1000;
                a.Look_SPX();
                DateTime end = DateTime.Now.AddSeconds(seconds);
                // A console program has no message loop of its own, so DoEvents pumps the window's
                // messages, including its refresh timer, until every form is closed or time runs
                // out.
                while (Application.OpenForms.Count > 0 && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
            a.Close_SPX();
            b.Close_SPX();
            return 0;
        }

        static void WriteIfMissing(string file, string text)
        {
            if (!File.Exists(file)) File.WriteAllText(file, text);
        }

        static CIPC Start(string proc)
        {
            CIPC ipc = new CIPC();
            // Only "A" maps to ipcA.ini, and any other name gets ipcB.ini. This must be set before
            // Init_SPX.
            ipc.strInitFile = proc == "A" ? "ipcA.ini" : "ipcB.ini";
            int rc = ipc.Init_SPX(proc);
            Console.WriteLine("Init_SPX(" + proc + ") = " + rc + " " + ipc.GetError_SPX());
            // Any nonzero return code from Init_SPX gives null.
            return rc == 0 ? ipc : null;
        }

        static void Send(CIPC from, string to, string msg, string mail)
        {
            // ASCII encoding turns each non-ASCII character into '?'.
            byte[] data = Encoding.ASCII.GetBytes(msg);
            from.SendData(data, data.Length, to, mail);
        }

        static string Text(byte[] buf)
        {
            // Trailing zero bytes are trimmed, so a zero-padded buffer prints only its text.
            return buf == null ? "(nothing)" : Encoding.ASCII.GetString(buf).TrimEnd('\0');
        }

        /// <summary>
        /// The condition is checked before the deadline, so one that is already true returns at
        /// once. Otherwise it polls every 50 ms and gives false once the deadline has passed.
        /// </summary>
        static bool WaitFor(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        static void PrintStatus(CIPC ipc)
        {
            Console.WriteLine("Process " + ipc.My_Processo.m_strNome + ": " + ipc.ConnectionCount + " connection(s)");
            // Info_SPX(int) takes an index from 0 to ConnectionCount - 1, and GetConn then looks
            // up the same connection by its name.
            for (int i = 0; i < ipc.ConnectionCount; i++)
            {
                CConnectionInfo info = ipc.Info_SPX(i);
                CConnessione c = ipc.GetConn(info.name);
                Console.WriteLine("  " + info.name + " up=" + info.state + " status '" + ipc.InfoDebug_SPX(info.name) + "' " + c.StatoComeStringa()
                    + " " + c.TipoComeStringa() + " W/WOK " + c.W + "/" + c.WOK + " R/ROK " + c.R + "/" + c.ROK + " ups " + c.ContaUP);
            }
        }
    }
}
