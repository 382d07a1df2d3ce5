#region Using Directives

using System.ComponentModel;

#endregion

namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// Enumeration that represents rule types.
	/// </summary>
	public enum RuleType {
		/// <summary>
		/// Style guide rules that utilize Regular Expressions (0).
		/// </summary>
		[Description("Regular Expression")]
		RegularExpression,

		/// <summary>
		/// Style guide rules that utilize Javascript to test for a match (1).
		/// </summary>
		Javascript,
		/// <summary>
		/// Style guide rules that use string[] comparison (2).
		/// </summary>
		Literal,
	};
}
