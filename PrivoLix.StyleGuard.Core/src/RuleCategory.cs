#region Using Directives

using System.ComponentModel;

#endregion

namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// Enumeration that represents rule categories.
	/// </summary>
	public enum RuleCategory {
		/// <summary>
		/// Style guide rule is informational only (0).
		/// </summary>
		Informational,

		/// <summary>
		/// Style guide rule is an error (1).
		/// </summary>
		Error,

		/// <summary>
		/// Style guide rule is a warning (2).
		/// </summary>
		Warning,

		/// <summary>
		/// Style guide rule is an error and informational (3).
		/// </summary>
		[Description("Informational & Error")]
		ErrorAndInformational
	};
}
