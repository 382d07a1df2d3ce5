namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// Enumerates on the possible item statues that a topic item
	/// can exist as
	/// </summary>
	public enum ItemStatus {
		/// <summary>
		/// New item (0)
		/// </summary>
		New,
		/// <summary>
		/// In Editing (1)
		/// </summary>
		Editing,
		/// <summary>
		/// In Reviewing (2)
		/// </summary>
		Reviewing,
		/// <summary>
		/// Problematic (3)
		/// </summary>
		Problematic,
		/// <summary>
		/// Complete (4)
		/// </summary>
		Complete
	}
}
