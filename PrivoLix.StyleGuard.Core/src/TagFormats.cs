namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// Describes the two formats for a tag (error or suggestion).
	/// </summary>
	public enum TagFormats {
		/// <summary>
		/// formatError is zero, so it is the default value.
		/// </summary>
		formatError,
		formatSuggestion
	}
}
