/*
 * Shows one row per connection of a CIPC in a details list. The rows are rebuilt from
 * ipc.ListaConnessioni once at construction and then on each one-second tick of a Windows Forms
 * timer. Closing the form stops and disposes the timer.
 */
using System;
using System.Windows.Forms;

namespace IPCLib
{
    // finestra con l'elenco delle connessioni (Look_SPX): stato e contatori, aggiornati ogni secondo
    public class CListaConnessioniForm : Form
    {
        private CIPC ipc;
        private ListView lvConnessioni;
        private Timer timerAggiorna;

        public CListaConnessioniForm(CIPC ipc)
        {
            this.ipc = ipc;
            // When My_Processo is null, the title carries an empty process name.
            this.Text = "IPC " + (ipc.My_Processo != null ? ipc.My_Processo.m_strNome : "") + " - connections";
            this.Width = 760;
            this.Height = 240;

            lvConnessioni = new ListView();
            lvConnessioni.Dock = DockStyle.Fill;
            lvConnessioni.View = View.Details;
            lvConnessioni.FullRowSelect = true;
            lvConnessioni.GridLines = true;
            string[] colonne = { "Alias", "Address", "Type", "Status", "W/WOK", "R/ROK", "KO", "UP" };
            // Widths pair with colonne by index, so both arrays must keep the same length.
            int[] larghezze = { 90, 140, 90, 130, 70, 70, 50, 50 };
            for (int i = 0; i < colonne.Length; i++)
            {
                lvConnessioni.Columns.Add(colonne[i], larghezze[i]);
            }
            this.Controls.Add(lvConnessioni);

            timerAggiorna = new Timer();
            timerAggiorna.Interval = 1000;
            // A Windows Forms Timer ticks on the UI thread, so Aggiorna can touch the ListView
            // without Invoke.
            timerAggiorna.Tick += delegate { Aggiorna(); };
            // The first fill happens here, so the list is not empty during the first second.
            Aggiorna();
            timerAggiorna.Start();
        }

        // riscrive l'elenco dalle connessioni attuali dell'IPC
        private void Aggiorna()
        {
            // BeginUpdate and EndUpdate suspend redrawing while every row is cleared and re-added,
            // so the refresh does not flicker.
            lvConnessioni.BeginUpdate();
            lvConnessioni.Items.Clear();
            foreach (CConnessione c in ipc.ListaConnessioni.ToArray())
            {
                ListViewItem item = new ListViewItem(c.m_strAlias);
                item.SubItems.Add(c.m_strIpAddress + ":" + c.m_iPorta);
                item.SubItems.Add(c.TipoComeStringa());
                item.SubItems.Add(c.StatoComeStringa());
                item.SubItems.Add(c.W + "/" + c.WOK);
                item.SubItems.Add(c.R + "/" + c.ROK);
                item.SubItems.Add(c.KO.ToString());
                item.SubItems.Add(c.ContaUP.ToString());
                lvConnessioni.Items.Add(item);
            }
            lvConnessioni.EndUpdate();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is stopped before the base close handling runs, so no further tick reaches
            // Aggiorna.
            timerAggiorna.Stop();
            timerAggiorna.Dispose();
            base.OnFormClosed(e);
        }
    }
}
