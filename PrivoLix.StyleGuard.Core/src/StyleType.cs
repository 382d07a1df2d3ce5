namespace PrivoLix.StyleGuard.Core {
	#region Using Directives

	using System.ComponentModel;

	#endregion

	/// <summary>
	/// Enumeration that represents various styleguide types.
	/// </summary>
	public enum StyleType {
		/// <summary>
		/// New is zero, so an unset value reads as New.
		/// </summary>
		[Description("New Style")]
		New = 0,
		[Description("Edited Style")]
		Edited
	};
}
