/*
 * A modal dialog with one text box. Its OK and Cancel buttons close it through their DialogResult
 * values, and Enter and Esc trigger them through AcceptButton and CancelButton. The caller reads
 * SerailNumber after ShowDialog returns OK.
 */
using System.Windows.Forms;

namespace BatteryView.Dialogs.WriteBarDlg
{
    /// <summary>
    /// Asks for the serial number (barcode) to write to the device.
    /// </summary>
    public class WriteBarDlg : Form
    {
        private TextBox _txtSerialNumber = new TextBox { Left = 12, Top = 32, Width = 260 };

        public WriteBarDlg()
        {
            Text = "Write barcode";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(284, 100);

            // Setting DialogResult on the button closes the modal dialog with that result, with no
            // click handler.
            Button btnOk = new Button { Text = "OK", Left = 116, Top = 64, DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", Left = 197, Top = 64, DialogResult = DialogResult.Cancel };
            Controls.Add(new Label { Text = "Serial number:", Left = 12, Top = 10, AutoSize = true });
            Controls.Add(_txtSerialNumber);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public string SerailNumber
        {
            // Returns the text as typed, untrimmed; an empty string is possible.
            get { return _txtSerialNumber.Text; }
        }
    }
}
