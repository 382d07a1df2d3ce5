/*
 * Ways to select style history entries: by id, name, section or all.
 */
#region Using Directives


#endregion

namespace PrivoLix.StyleGuard.Core {
	public enum HistoryStyleEntryType {
		BySourceID,
		ByName,
		BySection,
		AllStyles,
		AllStylesWithSection,
		AllStylesWithDescription,
	}
}
