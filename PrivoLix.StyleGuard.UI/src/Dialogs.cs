/*
 * Shows a modal help dialog for the two topics that have a message text, and does nothing for any
 * other topic. The one-argument overload looks up the text by the topic's integer value and passes
 * it with the topic to the two-argument overload. Any failure on that path, including a missing
 * entry, is logged as critical and replaced by a generic message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PrivoLix.StyleGuard.Core;

namespace PrivoLix.StyleGuard.UI
{
    public static class Dialogs
    {
        /// <summary>
        /// Public, static and mutable, so removing an entry makes the lookup below fail and show
        /// the fallback box.
        /// </summary>
        public static Dictionary<int, string> ErrorConditions = new Dictionary<int, string>() 
        {
            { (int)ShowHelpTopic.NoActive, "No Style Collections Enabled." },
            { (int)ShowHelpTopic.NoCollections, "No Style Collections Installed." },
        };

        public static void ShowHelpDialog(ShowHelpTopic topic)
        {
            try
            {
                // Any other topic returns here without showing anything.
                if (topic == ShowHelpTopic.NoActive || topic == ShowHelpTopic.NoCollections)
                {
                    string errorCondition;
                    // A missing text is turned into an exception so that the catch block handles
                    // it.
                    if (!ErrorConditions.TryGetValue((int)topic, out errorCondition))
                        throw new InvalidOperationException();

                    ShowHelpDialog(errorCondition, topic);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Critical, "ShowHelpDialog - Exception:", ex);

                MessageBox.Show(
                    "No help topic available.",
                    "StyleGuard Help",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// This overload has no catch, so a direct caller gets any exception from the dialog
        /// itself.
        /// </summary>
        public static void ShowHelpDialog(string errorCondition, ShowHelpTopic topic)
        {
            HelpTopic helpDialog = new HelpTopic(errorCondition, topic);
            helpDialog.ShowDialog();
        }
    }
}
