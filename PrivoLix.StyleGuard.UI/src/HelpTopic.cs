/*
 * Builds a small help form whose title and text both begin with the given error condition,
 * followed by one of two fixed instructions chosen by the topic.
 */
using System.Windows.Forms;

namespace PrivoLix.StyleGuard.UI
{
    /// <summary>
    /// Values start at 1, so default(ShowHelpTopic), which is 0, matches no member.
    /// </summary>
    public enum ShowHelpTopic
    {
        NoActive = 1,
        NoCollections = 2
    }

    /// <summary>
    /// Explains an error condition and how to fix it: enable a collection (NoActive) or install one (NoCollections).
    /// </summary>
    public class HelpTopic : Form
    {
        public HelpTopic(string errorCondition, ShowHelpTopic topic)
        {
            Text = "StyleGuard Help - " + errorCondition;
            // Any topic other than NoActive, including 0 or an undefined value, gets the install
            // instruction.
            var help = new Label
            {
                Dock = DockStyle.Fill,
                Text = errorCondition + "\r\n\r\n" + (topic == ShowHelpTopic.NoActive
                    ? "Open the StyleGuard Browser, select an installed style collection and enable it."
                    : "Open the StyleGuard Browser, choose Download and install an available style collection.")
            };
            // Its DialogResult closes a modal showing without a click handler.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(help);
            // Added after the Fill label, so it docks first and keeps the bottom strip while the
            // label fills the rest.
            Controls.Add(ok);
            AcceptButton = ok;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
