/*
 * Tagging mode flags. XmlNodes (1) and Bookmarks (2) are separate bits.
 */
namespace PrivoLix.StyleGuard.Core {
	#region Using Directives

	using System;

	#endregion

	[Flags]
	public enum TaggingMode {
		None = 0x0,
		XmlNodes = 0x1,
		Bookmarks = 0x2
	}
}
