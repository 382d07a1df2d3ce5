using System;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// Interface for tags created using Bookmarks
	/// </summary>
	interface IBookmarkTag {
		bool IsHidden { get; }
		Bookmark Bookmark { get; set; }
		/// <summary>
		/// The original underline settings are kept so RestoreFormatting can put them back.
		/// </summary>
		WdUnderline OriginalFontUnderline { get; set; }
		WdColor OriginalFontUnderlineColor { get; set; }

		void SetFormattingFonts(Font originalFont);
		/// <summary>
		/// Deletes the selection range that is bounded by a specific bookmark.
		/// </summary>
		/// <param name="range">The range from which to delete text and restore formatting.</param>
		void RestoreFormatting(Range range);
		void ReApplyFormatting();
	}
}
