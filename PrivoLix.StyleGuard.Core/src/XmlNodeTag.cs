/*
 * Exposes a Word XMLNode, an SGTag or SGGlobalTag element, as an IStyleGuardTag whose match data
 * lives in the node's attributes. The constructor reads the match id, suggestion, matching text,
 * style id and rule id into cached fields. Most getters call the Get methods, which read the node,
 * only when their field is null. Style and Rule are resolved through the user's style collections.
 * ConvertTag swaps the node for a new element of another tag type that carries the same
 * attributes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core {
	public class XmlNodeTag : IStyleGuardTag {
		#region Private members

		private const string prefixMapping = "xmlns:x=\"http://style-guard.com/StyleGuard.xsd\"";
		/// <summary>
		/// The union matches the attribute on either element kind, so one query serves both tag
		/// types.
		/// </summary>
		private const string xPathSelectNodesGlobal = "(/x:SGTag|/x:SGGlobalTag)/@global";
		private const string xPathSelectNodesMatchId = "(/x:SGTag|/x:SGGlobalTag)/@matchid";
		private string _name;
		private Range _range;
		private Guid? _matchID;
		private string _suggestion;
		private string _matchingText;
		private Guid? _styleID;
		private Guid? _ruleID;
		private Style _style;
		private StyleRule _rule;

		#endregion

		#region Public members

		public XMLNode XmlNode { get; private set; }

		#endregion

		#region Constructor

		private XmlNodeTag() {
		}

		public XmlNodeTag(XMLNode xmlNode) {
			if (xmlNode == null) {
				throw new ArgumentNullException("xmlNode", "Cannot initialize this object with a null XMLNode.");
			}

			XmlNode = xmlNode;
			// The matchid, styleid and ruleid attributes must hold GUID text; otherwise the Guid
			// constructor throws and no tag is built. Assigning through the MatchID setter also
			// writes the id back to the node.
			MatchID = new Guid(GetMatchID());
			Suggestion = GetSuggestion();
			MatchingText = GetMatchingText();
			StyleID = new Guid(GetStyleID());
			RuleID = new Guid(GetRuleID());
			Type = GetTagType();
			Style = GetStyle();
			Rule = GetRule();
			Next = null;
			Prev = null;
		}

		#endregion

		#region IStyleGuardTag implementation

		public string Name {
			get {
				// The name is read once from the node. ConvertTag clears this field so the new
				// element's name is read.
				return _name ?? (_name = XmlNode.BaseName);
			}
			set {
			}
		}

		public Range Range {
			get {
				return _range ?? (_range = XmlNode.Range);
			}
			set {
				_range = value;
			}
		}

		public TagType Type { get; set; }

		/// <summary>
		/// Global is never cached: each get reads the attribute, and a set writes it only if the
		/// node already has one.
		/// </summary>
		public string Global {
			get {
				return GetGlobal();
			}
			set {
				try {
					XMLNode node = XmlNode.SelectSingleNode(xPathSelectNodesGlobal, prefixMapping, true);
					if (node != null) {
						node.NodeValue = value;
					}
				} catch {
				}
			}
		}

		public Guid? MatchID {
			get {
				return _matchID ?? (_matchID = new Guid(GetMatchID()));
			}
			set {
				// Writes the attribute on the node and the cached id. Errors raised by Word are swallowed.
				try {
					XMLNode node = XmlNode.SelectSingleNode(xPathSelectNodesMatchId, prefixMapping, true);
					if (node != null) {
						node.NodeValue = value.ToString();
						// The cache is updated only after the write succeeds, so a missing
						// attribute or a Word error keeps the old id.
						_matchID = value;
					}
				} catch {
				}
			}
		}

		public string Suggestion {
			get {
				return _suggestion ?? (_suggestion = GetSuggestion());
			}
			// Setters like this one change only the cached value, not the node. Assigning null
			// makes the next get read the node again.
			set {
				_suggestion = value;
			}
		}

		public string MatchingText {
			get {
				return _matchingText ?? (_matchingText = GetMatchingText());
			}
			set {
				_matchingText = value;
			}
		}

		public Guid? StyleID {
			get {
				return _styleID ?? (_styleID = new Guid(GetStyleID()));
			}
			set {
				_styleID = value;
			}
		}

		public Guid? RuleID {
			get {
				return _ruleID ?? (_ruleID = new Guid(GetRuleID()));
			}
			set {
				_ruleID = value;
			}
		}

		public Style Style {
			get {
				// A style that cannot be found stays null, so each get repeats the lookup.
				return _style ?? (_style = GetStyle());
			}
			set {
				_style = value;
			}
		}

		public StyleRule Rule {
			get {
				return _rule ?? (_rule = GetRule());
			}
			set {
				_rule = value;
			}
		}

		public bool IsInformational { get; set; }

		public bool Ignore { get; set; }

		public IStyleGuardTag Next { get; set; }

		public IStyleGuardTag Prev { get; set; }

		/// <summary>
		/// Deletes this tag.
		/// </summary>
		/// <returns>A <see cref="System.Boolean"/> indicating whether or not the tag was deleted.</returns>
		public bool Delete() {
			try {
				// A second call finds XmlNode null, throws here, logs the id as N/A and returns
				// false. After a successful delete, any read that touches the node throws, but
				// cached values stay readable.
				XmlNode.Delete();
				XmlNode = null;
				return true;
			} catch (Exception ex) {
				try {
					StyleGuardTrace.Log(StyleGuardTraceType.Error, "XMLNodeTag: Delete - Error deleting XmlNode with ID: " + (XmlNode == null ? "N/A" : GetMatchID()), ex);
				} catch (Exception) { }
			}
			return false;
		}

		#endregion

		#region Utility Methods

		public string GetMatchID() {
			// Match id, suggestion and rule id give null for a missing attribute; matching text,
			// style id and global give an empty string.
			XMLNode node = XmlNode.SelectSingleNode(xPathSelectNodesMatchId, prefixMapping, true);
			return node == null ? null : node.NodeValue;
		}

		public string GetSuggestion() {
			XMLNode node = XmlNode.SelectSingleNode("(/x:SGTag|/x:SGGlobalTag)/@suggestion", prefixMapping, true);
			return node == null ? null : node.NodeValue;
		}

		public string GetRuleID() {
			XMLNode node = XmlNode.SelectSingleNode("(/x:SGTag|/x:SGGlobalTag)/@ruleid", prefixMapping, true);
			return node == null ? null : node.NodeValue;
		}

		public string GetMatchingText() {
			XMLNode node = XmlNode.SelectSingleNode("(/x:SGTag|/x:SGGlobalTag)/@matchtext", prefixMapping, true);
			return node == null ? string.Empty : node.NodeValue;
		}

		public string GetStyleID() {
			XMLNode node = XmlNode.SelectSingleNode("(/x:SGTag|/x:SGGlobalTag)/@styleid", prefixMapping, true);
			return node == null ? string.Empty : node.NodeValue;
		}

		public string GetGlobal() {
			XMLNode node = XmlNode.SelectSingleNode(xPathSelectNodesGlobal, prefixMapping, true);
			return node == null ? string.Empty : node.NodeValue;
		}

		public Style GetStyle() {
			string styleId = GetStyleID();
			return !string.IsNullOrEmpty(styleId) ? FindStyle(new Guid(styleId)) : null;
		}

		public StyleRule GetRule() {
			return GetRule(GetStyle());
		}

		public StyleRule GetRule(Style style) {
			string ruleId = GetRuleID();
			// Returns null when there is no style or no rule id. Otherwise the rule is indexed in
			// the style's Rules by the parsed id.
			return style != null && !string.IsNullOrEmpty(ruleId) ? style.Rules[new Guid(ruleId)] : null;
		}

		/// <summary>
		/// Uses <see cref="UserSettings.AllUserStyleCollections"/> to lookup the style.
		/// </summary>
		/// <param name="g">The <see cref="System.Guid"/> of the <see cref="PrivoLix.StyleGuard.Core.Style"/> to find.</param>
		/// <returns>The <see cref="PrivoLix.StyleGuard.Core.Style"/> if found; otherwise, null.</returns>
		private static Style FindStyle(Guid g) {
			// The first collection that holds the id wins.
			foreach (var allUserStyleCollection in UserSettings.AllUserStyleCollections) {
				if (allUserStyleCollection.StylesList.ContainsKey(g)) {
					return allUserStyleCollection.StylesList[g];
				}
			}
			return null;
		}

		#endregion

		#region Helper Methods

		public void ConvertTag(TagType newTagType) {
			object nullobj = System.Type.Missing;
			object newRange = Range.Duplicate;

			// Create a new XMLNode with the new tag type and the same range as the original
			XMLNode newNode = XmlNode.OwnerDocument.Content.Document.XMLNodes.Add(newTagType.ToString(), "http://style-guard.com/StyleGuard.xsd", ref newRange);

			// Copy the original attributes
			for (int i = XmlNode.Attributes.Count; i > 0; i--) {
				// Word collections start at 1, so i runs from Count down to 1. All attributes must
				// be copied before the original node is deleted.
				XMLNode newAttribute = newNode.Attributes.Add(XmlNode.Attributes[i].BaseName, "", ref nullobj);
				newAttribute.NodeValue = XmlNode.Attributes[i].NodeValue;
			}
			// Delete the original node
			XmlNode.Delete();
			// Save a reference to the new node; its name, type and range are read from it
			XmlNode = newNode;
			// Clearing these caches makes Name and Range read the new node. The other cached
			// values still match the copied attributes.
			_name = null;
			_range = null;
			Type = GetTagType();
		}

		private TagType GetTagType() {
			// Null or blank names give None. A node named SGGlobalTag does not start with SGTag,
			// so the second test picks it.
			return string.IsNullOrWhiteSpace(Name)
				? TagType.None
				: Name.StartsWith(TagType.SGTag.ToString())
					? TagType.SGTag
					: Name.StartsWith(TagType.SGGlobalTag.ToString()) ? TagType.SGGlobalTag : TagType.None;
		}

		#endregion
	}
}
