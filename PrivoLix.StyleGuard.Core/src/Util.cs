/*
 * Checks the user's installed style collections against a provisioning web service and edits text
 * drawn from Word documents. ValidateApplicationStyleCollections walks
 * UserSettings.AllUserStyleCollections once, validates web-service collections that have a stored
 * registry value, and updates each collection's expiry, activation and license file from the
 * service's error code. It saves settings once at the end and then fetches update messages for the
 * whole set. The Word helpers read range text with revisions hidden and restore view state
 * afterwards; TemporaryDisableTrackChanges and ReenableTemporaryTrackChanges are meant to be
 * called as a pair. Strip and FindDelta are plain string helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using StyleGuard.WebServices.ProvisioningService;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// Static helpers only; the class holds no instance state.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Matches a break tag in any letter case, with optional spaces, tabs and slashes before
        /// the closing bracket, such as "&lt;br&gt;", "&lt;BR/&gt;" or "&lt;br /&gt;".
        /// </summary>
        private static readonly Regex BreakTagRegex = new Regex("<[bB][rR][ \t]*[/]*>", RegexOptions.Compiled);

        /// <summary>
        /// Validate that the style collection uses a valid style guard login
        /// </summary>
        public static void ValidateApplicationStyleCollections(string sgVersion, ApplicationType appType)
        {
            // Gives the service a readable version string when the caller has none.
            if (String.IsNullOrWhiteSpace(sgVersion)) sgVersion = "Not Available";

            try
            {
                // Set once any collection changes, so UserSettings.Save and the ribbon refresh run
                // at most once after the loop, not once per collection.
                bool saveStyleCollsToDisk = false;

                var p = new global::StyleGuard.WebServices.ProvisioningService.Provisioning();
                // All three identity fields come from RijndaelAlgorithm.Decrypt on embedded
                // values; the same identity is used for validation and for the update-message
                // request.
                var identity = new global::StyleGuard.WebServices.ProvisioningService.SGIdentity
                {
                    UserID = RijndaelAlgorithm.Decrypt("eehDKwKyhF9QS56tMO/xeg=="),
                    Password = RijndaelAlgorithm.Decrypt("ks1FRDvrJaPtSZG/8LFuky=="),
                    APIKey = RijndaelAlgorithm.Decrypt("HcA1R0cqLMNio850Mj397T=="),
                };

                // With no collections, nothing is sent to the service and no update message is
                // stored.
                int colCount = UserSettings.AllUserStyleCollections.Count;
                if (colCount > 0)
                {
                    // One status entry per collection, filled by position through index, so the
                    // array order matches the enumeration order of AllUserStyleCollections.
                    var styleCollections = new global::StyleGuard.WebServices.ProvisioningService.SGActivationCodeStatus[colCount];

                    {
                        bool saveCollection = false;
                        int index = 0;
                        foreach (var userCollection in UserSettings.AllUserStyleCollections)
                        {
                            styleCollections[index] = new global::StyleGuard.WebServices.ProvisioningService.SGActivationCodeStatus()
                            {
                                // Activation codes are sent lowercased, and a blank code becomes
                                // an empty string.
                                ActivationCodeID = string.IsNullOrWhiteSpace(userCollection.ActivationParameter) ? string.Empty : userCollection.ActivationParameter.ToLower(),
                                CollectionID = userCollection.ID.ToString()
                            };

                            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format(
                                "ValidateApplicationStyleCollections: userCollection name = {0}, version = {1}, enabled = {2}",
                                userCollection.Name, userCollection.Version, userCollection.Enabled));                            

                            // Only the major part of the version is sent: "3.2" gives 3, "4" gives
                            // 4. If parsing fails, TryParse writes 0, so a version of "abc" is
                            // sent as 0, not as the initial 1.
                            int tempCurrentVersion = 1;
                            if (userCollection.Version.IndexOf('.') >= 0)
                            {
                                int.TryParse(userCollection.Version.Substring(0, userCollection.Version.IndexOf('.')), out tempCurrentVersion);
                            }
                            else
                            {
                                int.TryParse(userCollection.Version, out tempCurrentVersion);
                            }

                            styleCollections[index].CurrentVersion = tempCurrentVersion;

                            // The registry value is looked up by the collection's file name
                            // without its directory; an empty result means the collection has no
                            // stored activation code.
                            string acId = StyleGuardSystem.GetRegistryValue(new FileInfo(userCollection.FileName).Name);

                            // Online validation runs only for web-service collections that have a
                            // stored code; other collections still get a status entry for the
                            // update-message request.
                            if (userCollection.ActivationMode == ActivationModes.WebService && acId.Length > 0)
                            {
                                var appTypeV2 = appType;

                                var activationParam = new global::StyleGuard.WebServices.ProvisioningService.SGActivationV2()
                                {
                                    ActivationCodeID = userCollection.ActivationParameter.ToLower(),
                                    ApplicationType = appTypeV2,
                                    CollectionID = userCollection.ID.ToString(),
                                    MachineName = StyleGuardSystem.MachineName,
                                    UserName = StyleGuardSystem.UserName,
                                    UserDomainName = StyleGuardSystem.UserDomain,
                                };

                                // When the collection's own parameter is empty, the code stored in
                                // the registry under the file name is used instead, also
                                // lowercased.
                                if (activationParam.ActivationCodeID.Length == 0)
                                {
                                    activationParam.ActivationCodeID =
                                        StyleGuardSystem.GetRegistryValue(new FileInfo(userCollection.FileName).Name).ToLower();
                                }

                                try
                                {
                                    // A network or service failure lands in the catch below and
                                    // leaves this collection unchanged; the loop goes on to the
                                    // next one.
                                    var result = p.ValidateActivationV2(identity, activationParam);

                                    switch (result.ErrorCode)
                                    {
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.NoError:
                                            // A success only marks the collection for saving when
                                            // no expiry was stored yet or the stored calendar day
                                            // differs from the returned one, so repeat validations
                                            // with the same date do not rewrite settings.
                                            if (userCollection.ExpirationDate == DateTime.MinValue || userCollection.ExpirationDate.Date != result.ExpirationDate.Date)
                                            {
                                                userCollection.ExpirationDate = result.ExpirationDate;
                                                styleCollections[index].ActivationCodeID = activationParam.ActivationCodeID;
                                                saveCollection = true;
                                            }
                                            break;
                                        // An expired code, Error and Unknown leave the collection
                                        // as it is; its stored expiry still decides Activated the
                                        // next time it is saved.
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.ActivationCodeExpired:
                                            break;
                                        // A code the service does not know removes the registry
                                        // entry and clears both the expiry and the activation
                                        // code, so the collection is saved as not activated.
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.ActivationCodeNotFound:
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.CollectionNotActivated:
                                            if (acId.Length > 0)
                                                StyleGuardSystem.DeleteRegistryKey(new FileInfo(userCollection.FileName).Name);
                                            userCollection.ExpirationDate = DateTime.MinValue;
                                            styleCollections[index].ActivationCodeID = "";
                                            saveCollection = true;
                                            break;
                                        // At the seat limit the expiry is cleared but the
                                        // activation code is kept, so the collection becomes
                                        // inactive without losing its code.
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.MaximumSeatUsage:
                                            userCollection.ExpirationDate = DateTime.MinValue;
                                            saveCollection = true;
                                            break;
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.Error:
                                            break;
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.Unknown:
                                            break;
                                        // A missing billing record is treated like success, except
                                        // that the returned expiry is always applied.
                                        case global::StyleGuard.WebServices.ProvisioningService.SGErrorCode.NoBillingInformation:
                                            userCollection.ExpirationDate = result.ExpirationDate;
                                            styleCollections[index].ActivationCodeID = activationParam.ActivationCodeID;
                                            saveCollection = true;
                                            break;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // The failure is only written to the trace log; no dialog is
                                    // shown.
                                    string msg = string.Format("Failed to validate the style collection \"{0}\".\nConnection to the StyleGuard platform failed.\n\n{1}", userCollection.Name, ex1.Message);
                                    StyleGuardTrace.Log(StyleGuardTraceType.Error, msg, ex1);
                                }
                            }

                            if (saveCollection)
                            {
                                userCollection.MachineName = Environment.MachineName;
                                // A collection counts as activated only with a real expiry later
                                // than the current UTC time; DateTime.MinValue always gives false.
                                userCollection.Activated = userCollection.ExpirationDate == DateTime.MinValue ? false : (userCollection.ExpirationDate > DateTime.UtcNow);
                                // This copies back whatever the switch left in the status entry:
                                // the lowercased code after success, or an empty string after a
                                // not-found result.
                                userCollection.ActivationParameter = styleCollections[index].ActivationCodeID;

                                // The license file is updated before Enabled is changed, and
                                // Enabled always ends up equal to Activated.
                                userCollection.UpdateLicenseFile(userCollection.Activated);

                                userCollection.Enabled = userCollection.Activated;

                                // Reset so the next collection is judged only on its own result.
                                saveCollection = false;

                                saveStyleCollsToDisk = true;
                            }

                            index = index + 1;
                        }

                        // Settings are saved and the ribbon refreshed only when some collection
                        // changed.
                        if (saveStyleCollsToDisk)
                        {
                            UserSettings.Save(false);
                            StyleGuardSystem.RefreshRibbon();
                        }

                        // Errors while fetching update messages are swallowed without logging, so
                        // they never reach the outer handler.
                        try
                        {
                            // Check for style version updates.
                            var updateMessages = p.GetUpdateMessages2(identity, styleCollections, sgVersion, System.Convert.ToInt32(appType));
                            // Builds one HTML string from all messages: ["A","B"] gives
                            // "<br/>A<br/><br/>B<br/><br/>", and an empty reply gives "<br/>".
                            var message = updateMessages.Aggregate("<br/>", (current, msg) => current + (msg + "<br/><br/>"));
                            StyleGuardSystem.SetAppRegistryValue("UpdateMessage", message);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every other failure, including settings access and proxy setup, is logged here
                // and never thrown to the caller.
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Add-In: ValidateStyleGuardApplication() Exception: ", ex);
            }
        }

        /// <summary>
        /// Get range text 
        /// This note in the source code is from the MSDN sample, the sample added the showFieldCodesAndHiddenText bool:
        /// 
        /// Note: To use this procedure, be sure to add a project reference to the Word object library. 
        /// To add the reference in the Visual Studio or VSTO integrated
        /// development environment (IDE), click Add Reference on the Project menu, click the COM tab, 
        /// and then double-click Microsoft Word X.X Object Library where X.X is the version number.
        /// 
        /// The value of hasRevisions can be obtained by calling the Document.TrackRevisions method.
        /// </summary>
        public static string GetRangeText(Document curDocument, Range range, bool showFieldCodesAndHiddenText, bool hasRevisions)
        {
            // These locals record what was changed so the finally block can undo only that.
            View view = null;
            // Stays -1 unless this call turned screen updating off; then it is 1, and only then is
            // updating turned back on.
            int screenUpdates = -1;
            bool useFinalView = false;
            WdRevisionsView revisionsView = WdRevisionsView.wdRevisionsViewFinal;
            bool showRevisionAndComments = false;
            StringBuilder returnText = null;
            
            try
            {
                // The view is touched only when the caller reports revisions; without them the
                // text is read through ShowAll instead.
                if (hasRevisions)
                {
                    view = curDocument.ActiveWindow.View;
                    // Save the view and switch off track changes in the displayed view 
                    revisionsView = view.RevisionsView;
                    showRevisionAndComments = view.ShowRevisionsAndComments;
                    
                    // Change to final view and switch off revisions for text retrieval.
                    if ((int)revisionsView != (int)WdRevisionsView.wdRevisionsViewFinal || showRevisionAndComments == true)
                    {
                        // Screen updating is paused only if it was on, so a caller that already
                        // paused it keeps it paused afterwards.
                        if (curDocument.Application.ScreenUpdating)
                        {
                            curDocument.Application.ScreenUpdating = false;
                            screenUpdates = 1;
                        }

                        // With the final view and revision markup hidden, range.Text returns the
                        // text as if all changes were accepted.
                        view.RevisionsView = WdRevisionsView.wdRevisionsViewFinal;
                        view.ShowRevisionsAndComments = false;
                        useFinalView = true;
                    }
                }
                
                // first bit below might be a bug fix (only in Word 2007): 
                //    Word 2007 is truncating output of GetRangeInformation if there are some fields in text.
                if (!hasRevisions)
                {
                    // ShowAll exposes field codes, so the text includes the raw 0x13 field start
                    // and 0x14 separator characters that the loop below relies on.
                    range.ShowAll = true;

                    returnText = new StringBuilder(range.Text);
                    // The loop checks every character except the last one.
                    int rangeTextLength = returnText.Length - 1;

                    bool ignoreSpecialCharacters = false;

                    // Masking writes one character for one, so the string length and character
                    // positions stay the same while field codes are hidden.
                    for (int i = 0; i < rangeTextLength; i++)
                    {
                        // Characters between a field-code start marker and its separator are masked, so that
                        // parameters embedded inside field codes are not overwritten by the replacement routines.
                        if (returnText[i] == 0x0013)
                        {
                            ignoreSpecialCharacters = true;
                        }
                        // The separator clears the flag before the masking check, so the 0x13
                        // start marker and the code after it become 0x06, while the separator and
                        // the field result stay as they are. For example, the characters 0x13
                        // "PAGE" 0x14 "3" become five 0x06 characters followed by 0x14 "3".
                        if (returnText[i] == 0x0014)
                        {
                            ignoreSpecialCharacters = false;
                        }
                        if (ignoreSpecialCharacters == true)
                        {
                            returnText[i] = (char)0x0006;
                        }
                    }

                    returnText.Replace("\r\u0007", "\r"); // Remove the apparank new paragraph marker that we know of when only comments are in the document.
                }
                else
                {
                    // In the revisions case, the caller's flag decides whether field codes and
                    // hidden text appear in the result.
                    range.ShowAll = false;
                    range.TextRetrievalMode.IncludeFieldCodes = showFieldCodesAndHiddenText;
                    range.TextRetrievalMode.IncludeHiddenText = showFieldCodesAndHiddenText;

                    returnText = new StringBuilder(range.Text);
                }
            }
            finally
            {
                // Reset the view to its original state.
                if (useFinalView)
                {
                    // Runs even if reading the text threw, so the user's revision view is never
                    // left switched to final.
                    view.RevisionsView = revisionsView;
                    view.ShowRevisionsAndComments = showRevisionAndComments;
                }

                // Restore the ScreenUpdating property to its original value.
                if (screenUpdates > 0)
                {
                    curDocument.Application.ScreenUpdating = true;
                }
            }

            // If an exception escaped the try block, this line is not reached and the exception
            // goes to the caller.
            return returnText.ToString();
        }

        /// <summary>
        /// Temporarils set TrackChanges to False;
        /// </summary>
        /// <param name="document"></param>
        public static void TemporaryDisableTrackChanges(Document document, out int curScreenUpdating, out int curTrackChanges)
        {
            // Both outputs start at -1 ("nothing changed"); the caller passes them unchanged to
            // ReenableTemporaryTrackChanges.
            curScreenUpdating = -1;
            curTrackChanges = -1;

            // In Outlook, nothing is changed and both outputs stay -1.
            if (Settings.IsOutlookApp)
            {
                return;
            }

            try
            {
                // Tracking is turned off only if it was on, and curTrackChanges = 1 records that
                // it must be turned back on.
                if (document.TrackRevisions)
                {
                    curTrackChanges = 1;
                    document.TrackRevisions = false;
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Informational, "Unable to disable Track Revisions, document may not have been active.", ex);
            }

        }

        /// <summary>
        /// Undoes TemporaryDisableTrackChanges: tracking and screen updating are turned on again
        /// only when their flags are 1.
        /// </summary>
        public static void ReenableTemporaryTrackChanges(Document document, int curScreenUpdating, int curTrackChanges)
        {
            if (Settings.IsOutlookApp)
            {
                return; // We don't care about this in Outlook
            }

            try
            {
                if (curTrackChanges == 1)
                {
                    document.TrackRevisions = true;
                }

                // TemporaryDisableTrackChanges always leaves curScreenUpdating at -1, so this
                // branch depends on callers that set the flag themselves.
                if (curScreenUpdating == 1)
                {
                    document.Application.ScreenUpdating = true;
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Informational, "Unable to re-enable Track Revisions, document may not have been active.", ex);
                // After any failure, screen updating is forced back on so Word is not left without
                // redrawing.
                document.Application.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Builds a multi-line log entry, with lines separated by "\r", holding a range's start,
        /// end, text and text length; a null range produces an error line instead.
        /// </summary>
        public static string GetRangeInformation(Range range, string rangeName = "")
        {
            System.Text.StringBuilder returnString = new System.Text.StringBuilder(string.Empty);
            returnString.AppendFormat("++ Display Range Information: {0}\r", (string.IsNullOrEmpty(rangeName) ? "NA" : rangeName));

            if (range == null)
            {
                returnString.AppendFormat("\t** Error ** No Range Information Supplied\r");
            }
            else
            {
                returnString.AppendFormat("\tRange Start: {0}\r", range.Start);
                returnString.AppendFormat("\tRange End: {0}\r", range.End);
                returnString.AppendFormat("\tRange Text: \"{0}\"\r", StyleGuardTrace.TransformTextForLogging(range.Text));
                // A null Text is logged as length -1 so that it shows apart from empty text.
                returnString.AppendFormat("\tRange Text Length: {0}\r", range.Text == null ? -1 : range.Text.Length);

            }

            return returnString.ToString();
        }


        /// <summary>
        /// Turns simple HTML into plain text: "a&lt;br/&gt;b&amp;nbsp;&lt;i&gt;c&lt;/i&gt;" becomes
        /// "a\r\nb c".
        /// </summary>
        public static string Strip(string text)
        {
            string val = text;

            // Break tags are replaced before the general tag removal, which would otherwise delete
            // them without a line break.
            val = BreakTagRegex.Replace(val, "\r\n");
            // The lazy pattern removes each tag on its own instead of everything between the first
            // "<" and the last ">".
            val = Regex.Replace(val, "<.+?>", "");
            val = Regex.Replace(val, "&nbsp;", " ");
            return val;
        }

        /// <summary>
        /// Finds where s2 differs from s1 and returns the changed span in s2 as start (inclusive)
        /// and end (exclusive), plus whether the two strings differ.
        /// </summary>
        public static bool FindDelta(string s1, string s2, out int start, out int end)
        {
            // When s1 is empty, all of s2 counts as the change: start 0, end at s2's length, and
            // true only if s2 has text.
            if (String.IsNullOrEmpty(s1))
            {
                start = 0;
                end = s2?.Length ?? 0;

                return !String.IsNullOrEmpty(s2);
            }

            bool stringsAreDifferent = false;

            if (s1 == null)
            {
                s1 = String.Empty;
            }

            if (s2 == null)
            {
                s2 = String.Empty;
            }

            // Trailing carriage returns are dropped and non-breaking spaces count as spaces, so
            // Word paragraph marks and space variants do not show as changes.
            s1 = s1.TrimEnd(new char[] { '\r' }).Replace('\x00A0', ' ');
            s2 = s2.TrimEnd(new char[] { '\r' }).Replace('\x00A0', ' ');

            start = 0;
            int commonLength = Math.Min(s1.Length, s2.Length);

            // Walks the common prefix; for "cat" and "cart", start stops at 2, where 't' meets
            // 'r'.
            while ((start < commonLength) && (s1[start] == s2[start]))
                start++;

            if (start < commonLength)
            {
                stringsAreDifferent = true;
            }

            int lastInS1 = s1.Length - 1;
            int lastInS2 = s2.Length - 1;

            // Walks the common suffix from both ends without crossing start. For "cat" and "cart"
            // the loop does not run, because lastInS1 is already 2, so end is 4 and the span in s2
            // is "rt".
            while ((lastInS1 > start) && (lastInS2 > start) && (s1[lastInS1] == s2[lastInS2]))
            {
                lastInS1--;
                lastInS2--;
            }

            end = lastInS2 + 1;

            // Clamps start so the span never has a negative length.
            if (start > end)
            {
                start = end;
            }

            // With no mismatch inside the shared length, the strings differ only when their
            // lengths differ. "ab" and "abc" give true with span 2..3; "abc" and "abc" give false.
            return stringsAreDifferent == true ? stringsAreDifferent : (lastInS1 != lastInS2);
        }
    }
}
