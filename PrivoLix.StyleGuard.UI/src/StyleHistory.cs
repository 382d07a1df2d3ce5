/*
 * Keeps a last-in-first-out stack of visited style page entries. AddEntry pushes, GetEntry pops
 * the newest, and ShowBackButton is true only while more than one entry remains.
 */
using System.Collections.Generic;
using PrivoLix.StyleGuard.Core;

namespace PrivoLix.StyleGuard.UI
{
    public class HistoryStyleEntry
    {
        public HistoryStyleEntryType Type { get; set; }
        public string Name { get; set; }
        public string SourceId { get; set; }
        public string Section { get; set; }
    }

    /// <summary>
    /// The style pages shown, newest last; the Back link pops them.
    /// </summary>
    public class StyleHistory
    {
        private readonly Stack<HistoryStyleEntry> _entries = new Stack<HistoryStyleEntry>();

        public void ClearHistory()
        {
            _entries.Clear();
        }

        public void AddEntry(HistoryStyleEntry entry)
        {
            _entries.Push(entry);
        }

        public HistoryStyleEntry GetEntry()
        {
            // An empty stack gives null instead of the exception Stack.Pop would throw.
            return _entries.Count > 0 ? _entries.Pop() : null;
        }

        public bool ShowBackButton()
        {
            // With exactly one entry this is false even though GetEntry would still return it.
            return _entries.Count > 1;
        }
    }
}
