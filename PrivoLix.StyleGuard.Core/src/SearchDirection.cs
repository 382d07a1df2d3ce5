/*
 * Search direction, as taken by IMatchList.GetNearestTag.
 */
namespace PrivoLix.StyleGuard.Core {
	#region Using Directives

	using System;

	#endregion

	[Flags]
	public enum SearchDirection {
		Forward = 0,
		Backward = 1,
		BackwardAndForward = 2
	};
}
