#region Using Directives


#endregion

namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// Enumeration that represents rule scopes.
	/// </summary>
	public enum RuleScope {
		/// <summary>
		/// Style guide rule applies in the selected sections only. (0)
		/// </summary>
		Section,
		/// <summary>
		/// Style guide rule applies to all sections of document. (1)
		/// </summary>
		Document
	};
}
