namespace PrivoLix.StyleGuard.Core {
	#region Using Directives

	#endregion

	/// <summary>
	/// Tells inserting code whether to place the tag at the start or the end of the range.
	/// </summary>
	public enum TagLocation {
		/// <summary>
		/// Indicates target for INSERT is at beginning of range
		/// </summary>
		First,
		/// <summary>
		/// Indicates target for INSERT is at end of range
		/// </summary>
		Last
	};
}
