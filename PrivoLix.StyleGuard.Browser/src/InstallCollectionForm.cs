/*
 * Lets the user choose a style collection file and, on OK, copies it into the given temp folder
 * under its own file name, replacing any file of that name there. The text box drives the dialog:
 * each edit enables OK only while the text names an existing file, and Browse fills the box from
 * an open-file dialog limited to the two collection extensions. OK then records the chosen path
 * and sets DialogResult to OK, which ends a ShowDialog call.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PrivoLix.StyleGuard.Browser
{
    /// <summary>
    /// Manual install: the user picks a style collection file (downloaded by other means); OK copies it into
    /// the temp folder the Browser installs from.
    /// </summary>
    public class InstallCollectionForm : Form
    {
        /// <summary>
        /// Folder the chosen file is copied into; it is fixed by the constructor.
        /// </summary>
        private readonly string _tempFolder;
        private TextBox filePathTextBox;
        private Button browseButton;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// Set only by the OK handler, so it stays null after Cancel; it holds the path the user
        /// picked, not the copy in the temp folder.
        /// </summary>
        public string StyleCollectionFilePath { get; private set; }

        public InstallCollectionForm(string tempFolder)
        {
            _tempFolder = tempFolder;

            Text = "Install a Style Collection";
            ClientSize = new System.Drawing.Size(420, 95);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            Controls.Add(new Label { Text = "Style collection file (*.styleguard, *.sgcollection):", Location = new System.Drawing.Point(10, 10), AutoSize = true });
            filePathTextBox = new TextBox { Name = "filePathTextBox", Location = new System.Drawing.Point(10, 30), Width = 315 };
            browseButton = new Button { Name = "browseButton", Text = "Browse...", Location = new System.Drawing.Point(335, 28) };
            // Starts disabled because the box starts empty; only the TextChanged handler enables
            // it.
            okButton = new Button { Name = "okButton", Text = "OK", Location = new System.Drawing.Point(255, 62), Enabled = false };
            // Its DialogResult closes a modal showing with Cancel without any click handler.
            cancelButton = new Button { Name = "cancelButton", Text = "Cancel", Location = new System.Drawing.Point(335, 62), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { filePathTextBox, browseButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Re-checked on every edit, so typing or browsing to a missing path disables OK again.
            filePathTextBox.TextChanged += (s, e) => okButton.Enabled = File.Exists(filePathTextBox.Text);
            browseButton.Click += browseButton_Click;
            okButton.Click += okButton_Click;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Style Collections (*.styleguard;*.sgcollection)|*.styleguard;*.sgcollection" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    filePathTextBox.Text = dialog.FileName;
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            var file = filePathTextBox.Text;
            // Only the file name is kept: C:\Downloads\a.styleguard with temp folder C:\Temp gives
            // C:\Temp\a.styleguard.
            var target = Path.Combine(_tempFolder, Path.GetFileName(file));

            // A file picked from inside the temp folder resolves to the same full path as its
            // target and is not copied onto itself.
            if (Path.GetFullPath(file) != Path.GetFullPath(target))
            {
                // Overwrite is true, so an older file of the same name in the temp folder is
                // replaced.
                File.Copy(file, target, true);
            }

            StyleCollectionFilePath = file;
            DialogResult = DialogResult.OK;
        }
    }
}
