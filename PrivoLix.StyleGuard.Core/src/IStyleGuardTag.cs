/*
 * Contract for one match tag in a Word document: its ids, texts, resolved Style and StyleRule, and
 * its Range. Next and Prev let tags be chained in both directions. The Get methods return raw
 * attribute text or fresh lookups, and ConvertTag changes the tag's type.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core {
	public interface IStyleGuardTag {
		TagType Type { get; set; }
		string Global { get; set; }
		Guid? MatchID { get; set; }
		string Suggestion { get; set; }
		string MatchingText { get; set; }
		Guid? StyleID { get; set; }
		Guid? RuleID { get; set; }
		Style Style { get; set; }
		StyleRule Rule { get; set; }
		string Name { get; set; }
		IStyleGuardTag Next { get; set; }
		IStyleGuardTag Prev { get; set; }
		Range Range { get; set; }
		bool IsInformational { get; set; }
        bool Ignore { get; set; }
		bool Delete();
		string GetMatchID();
		string GetSuggestion();
		string GetRuleID();
		string GetMatchingText();
		string GetStyleID();
		string GetGlobal();
		Style GetStyle();
		StyleRule GetRule();
		StyleRule GetRule(Style style);
		void ConvertTag(TagType newTagType);
	}
}
