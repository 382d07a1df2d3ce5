/*
 * Link kinds RelatedStyle, Popup and Web, numbered 0 to 2 by default.
 */
#region Using Directives


#endregion

namespace PrivoLix.StyleGuard.Core {
	public enum StyleLinkType {
		RelatedStyle,
		Popup,
		Web
	};
}
