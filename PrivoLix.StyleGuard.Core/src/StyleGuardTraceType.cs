namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// Providesthe context for an event
	/// </summary>
	public enum StyleGuardTraceType {
		/// <summary>
		/// None is zero, so it is the default value.
		/// </summary>
		None,
		Informational,
		Warning,
		Error,
		Critical,
		Performance
	}
}
