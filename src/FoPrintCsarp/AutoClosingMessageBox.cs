/*
 * Shows a small modal dialog built by hand, with the text in a label, an OK button as the accept
 * button, centred and topmost. A WinForms Timer closes the dialog after the given interval. The
 * timer ticks on the UI thread inside ShowDialog's message loop, so closing the form ends the
 * call, and the using blocks dispose both objects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FoPrintCs
{
    // Mesaj ca MessageBox, care se inchide singur dupa timeout milisecunde
    public class AutoClosingMessageBox
    {
        public static void Show(string text, string caption, int timeout)
        {
            using (Form fereastra = new Form())
            using (Timer ceas = new Timer())
            {
                Label eticheta = new Label { Text = text, AutoSize = true, Location = new Point(20, 20) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(20, 60) };
                fereastra.Text = caption;
                fereastra.FormBorderStyle = FormBorderStyle.FixedDialog;
                fereastra.StartPosition = FormStartPosition.CenterScreen;
                // The width is the measured text width plus 40 px of margin, never under 260; a
                // text 300 px wide gives 340.
                fereastra.ClientSize = new Size(Math.Max(260, TextRenderer.MeasureText(text, eticheta.Font).Width + 40), 100);
                fereastra.TopMost = true;
                fereastra.Controls.Add(eticheta);
                fereastra.Controls.Add(ok);
                fereastra.AcceptButton = ok;
                // A WinForms Timer needs an interval of at least 1 ms and throws for a timeout of
                // zero or less.
                ceas.Interval = timeout;
                // Stopping first keeps a second tick from firing while the form closes.
                ceas.Tick += delegate { ceas.Stop(); fereastra.Close(); };
                ceas.Start();
                fereastra.ShowDialog();
            }
        }
    }
}
