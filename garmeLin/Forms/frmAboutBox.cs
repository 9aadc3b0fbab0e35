/*
 * Builds a fixed-size About dialog in code: a centred label with the agent name and
 * Global._version, and an OK button. The button is both the accept button and the source of
 * DialogResult.OK, so Enter or a click closes the modal dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace garmeLin.Forms
{
    // О программе
    public class frmAboutBox : Form
    {
        public frmAboutBox()
        {
            Text = "О программе";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(280, 100);
            Controls.Add(new Label { Text = "Агент ИБП\nВерсия " + Global._version, Location = new Point(10, 10), Size = new Size(260, 45), TextAlign = ContentAlignment.MiddleCenter });
            Button buttonOK = new Button { Text = "OK", Location = new Point(100, 65), Size = new Size(80, 25), DialogResult = DialogResult.OK };
            Controls.Add(buttonOK);
            AcceptButton = buttonOK;
        }
    }
}
