using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalnoNex
{
    /// <summary>
    /// Progress dialog that runs on the main thread while GetDoc works on its own; its status line
    /// shows Program.status_text.
    /// </summary>
    class dlgProcess : Form
    {
        private Label lblStatus;

        public dlgProcess()
        {
            lblStatus = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = Program.MSG_LOADING_DOCUMENT };
            Controls.Add(lblStatus);
            Text = Program.MsgTitle;
            ClientSize = new Size(340, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            // Made on the thread that runs the dialog, so that GetDoc can call it before it shows.
            CreateHandle();
        }

        public void ChangeStatusLabel()
        {
            Invoke(new Action(() => lblStatus.Text = Program.status_text));
        }

        public void Closedialog()
        {
            Invoke(new Action(Close));
        }
    }
}
