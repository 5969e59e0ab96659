using System;
using System.Drawing;
using System.Windows.Forms;

namespace evdaVex
{
    /// <summary>
    /// The BringToFront prompt of settings.xml: shown topmost on its own thread before the
    /// download, it brings the plugin to the front so that Word opens in front, then closes.
    /// </summary>
    class dlgPrompt : Form
    {
        public dlgPrompt()
        {
            Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = Program.MSG_LAUNCHING_Word });
            Text = Program.MsgTitle;
            ClientSize = new Size(340, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Activate();
            Logger.Log("Prompt shown: " + Program.MSG_LAUNCHING_Word);
            BeginInvoke(new Action(Close));
        }
    }
}
