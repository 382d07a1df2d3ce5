// Replacement for the outside ternary-search-tree dictionary (namespace Tst) that the Core's rule
// index uses; no registry serves it. Only the members the Core calls, with real lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tst
{
    public class TstDictionaryEntry
    {
        public TstDictionaryEntry(string key, object value, bool ignoreCase)
        {
            Key = key;
            Value = value;
            IgnoreCase = ignoreCase;
        }

        public string Key { get; private set; }
        public object Value { get; set; }
        public bool IgnoreCase { get; set; }
    }

    public class TstDictionary
    {
        // Entries grouped by their lower-case key, so exact and case-blind lookups share one index.
        private readonly Dictionary<string, List<TstDictionaryEntry>> _entries = new Dictionary<string, List<TstDictionaryEntry>>();
        private int _maxKeyLength;

        public int Count { get; private set; }

        public void Add(string key, object value, bool ignoreCase)
        {
            if (Find(key) != null)
                throw new InvalidOperationException("The key '" + key + "' is already in the dictionary.");
            List<TstDictionaryEntry> group;
            if (!_entries.TryGetValue(key.ToLowerInvariant(), out group))
                _entries.Add(key.ToLowerInvariant(), group = new List<TstDictionaryEntry>());
            group.Add(new TstDictionaryEntry(key, value, ignoreCase));
            _maxKeyLength = Math.Max(_maxKeyLength, key.Length);
            Count++;
        }

        public void Remove(string key)
        {
            List<TstDictionaryEntry> group;
            if (key != null && _entries.TryGetValue(key.ToLowerInvariant(), out group) && group.RemoveAll(e => e.Key == key) > 0)
                Count--;
        }

        /// <summary>The entry whose key is exactly <paramref name="key"/>, or null.</summary>
        public TstDictionaryEntry Find(string key)
        {
            List<TstDictionaryEntry> group;
            return key != null && _entries.TryGetValue(key.ToLowerInvariant(), out group) ? group.FirstOrDefault(e => e.Key == key) : null;
        }

        /// <summary>
        /// The entry with the longest key that <paramref name="text"/> starts with, comparing without case for
        /// entries that ignore case. For whole words the key must neither follow nor be followed by a letter or digit.
        /// </summary>
        public TstDictionaryEntry Find(string text, char prevChar, bool wholeWord)
        {
            if (string.IsNullOrEmpty(text) || (wholeWord && char.IsLetterOrDigit(prevChar)))
                return null;
            for (int length = Math.Min(text.Length, _maxKeyLength); length > 0; length--)
            {
                if (wholeWord && length < text.Length && char.IsLetterOrDigit(text[length]))
                    continue;
                string candidate = text.Substring(0, length);
                List<TstDictionaryEntry> group;
                if (!_entries.TryGetValue(candidate.ToLowerInvariant(), out group))
                    continue;
                var entry = group.FirstOrDefault(e => e.Key == candidate) ?? group.FirstOrDefault(e => e.IgnoreCase);
                if (entry != null)
                    return entry;
            }
            return null;
        }
    }
}
