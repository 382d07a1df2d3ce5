/*
 * A fixed-size modal dialog shows the read-only address set through TokenUrl and takes a pasted
 * token, which ResultsToken gives back trimmed only when the dialog was closed with OK.
 */
using System.Windows.Forms;

namespace PrivoLix.StyleGuard.Browser
{
    /// <summary>
    /// Activation without a direct connection: shows the activation page's address for the user to open in a
    /// web browser, and takes back the result token that page shows. Cancel, or no token, is an empty result.
    /// </summary>
    public class NoProxy : Form
    {
        private TextBox urlTextBox;
        private TextBox resultTextBox;

        public string TokenUrl
        {
            get { return urlTextBox.Text; }
            set { urlTextBox.Text = value; }
        }

        public string ResultsToken
        {
            // Any result other than OK, including Cancel or reading this before the dialog closes,
            // gives an empty string, and a token of only spaces also comes back empty.
            get { return DialogResult == DialogResult.OK ? resultTextBox.Text.Trim() : string.Empty; }
        }

        public NoProxy()
        {
            Text = "StyleGuard Activation";
            ClientSize = new System.Drawing.Size(460, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            // Read-only, so the user can copy the address but not edit it.
            urlTextBox = new TextBox { Name = "urlTextBox", ReadOnly = true, Location = new System.Drawing.Point(10, 30), Width = 440 };
            resultTextBox = new TextBox { Name = "resultTextBox", Location = new System.Drawing.Point(10, 85), Width = 440 };
            var okButton = new Button { Name = "okButton", Text = "OK", Location = new System.Drawing.Point(295, 117), DialogResult = DialogResult.OK };
            var cancelButton = new Button { Name = "cancelButton", Text = "Cancel", Location = new System.Drawing.Point(375, 117), DialogResult = DialogResult.Cancel };
            Controls.Add(new Label { Text = "Open this address in a web browser with an internet connection:", Location = new System.Drawing.Point(10, 10), AutoSize = true });
            Controls.Add(new Label { Text = "Paste the activation result it shows:", Location = new System.Drawing.Point(10, 65), AutoSize = true });
            Controls.AddRange(new Control[] { urlTextBox, resultTextBox, okButton, cancelButton });
            // Enter presses OK and Escape presses Cancel, and the buttons' DialogResult values
            // close the dialog without click handlers.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
