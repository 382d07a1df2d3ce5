/*
 * Contract for a document's list of match tags. It is generic over a node collection U, a single
 * tag W and a tag collection X. InsertTag builds a tag from match, style and rule ids plus
 * position values and returns an IStyleGuardTag; the second overload also passes a node collection
 * and a count by reference. Lookups return tags by range, rule id, match id or position.
 * GetNearestTag also passes back a distance by reference.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core {
	public interface IMatchList<U, W, X> : IDisposable {
		void ResetInsertTagOffset();
		void AdjustRange(ref object start, ref object end, int _base, int offset, int length, int count);
		bool FindEmbeddedTagsWithinNewTag(int start, int end, int correctionTextLength, out W tagToDelete);
		IStyleGuardTag InsertTag(Guid matchid, Guid styleid, Guid ruleid, int _base, int _end, int offset, int length, string matchingText, string correctionText, bool @global, bool hasRevisions);
		IStyleGuardTag InsertTag(Guid matchid, Guid styleid, Guid ruleid, int _base, int _end, int offset, int length, string matchingText, string correctionText, bool @global, ref U nodes, ref int count, bool hasRevisions);
		int Count();
		U GetObjectsInRange(int start, int end);
		U GetObjectsInRange(Range range);
		X GetAllTags();
		X GetTagsInRange(int start, int end, TagType type);
		X GetAllTagsByRuleID(string ruleid);
		X GetAllTagsByMatchID(string matchid);
		W GetTagByMatchID(string matchid);
		W GetFirstTag(int startLocation);
		W GetLastTag();
		W GetNearestTag(int location, ref int distance, SearchDirection direction);
		bool IsStyleGuardTag(object tag, TagType tagType);
		void DeleteTag(W tag);

	}
}
