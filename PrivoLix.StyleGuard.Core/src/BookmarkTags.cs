using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// List of the bookmark tags tracked for a document. A null source yields an empty list.
	/// </summary>
	public class BookmarkTags : List<BookmarkTag> {
		#region Constructor

		public BookmarkTags() : base() { }

		public BookmarkTags(IEnumerable<BookmarkTag> itemList) {
			if (itemList == null) {
				return;
			}

			AddRange(itemList);
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Gets the count of tags in the collection. If <paramref name="forSGTagsOnly"/> is <c>true</c>, only counts SGTags otherwise counts all tags.
		/// </summary>
		public int GetTagCount(bool forSGTagsOnly = false) {
			return forSGTagsOnly ? this.Count(item => item.Type.Equals(TagType.SGTag)) : this.Count;
		}

		/// <summary>
		/// The tracked tag of a document bookmark, or null when the bookmark is null or not tracked.
		/// </summary>
		public BookmarkTag GetBookmarkTagByBookmarkName(Bookmark bookmark) {
			return bookmark == null ? null : this.FirstOrDefault(tag => tag.Name == bookmark.Name);
		}

		public BookmarkTags GetBookmarkTagsByMatchID(string matchid) {
			return new BookmarkTags(this.Where(tag => tag.GetMatchID() == matchid));
		}

		public BookmarkTags GetBookmarkTagsByRuleID(string ruleid) {
			return new BookmarkTags(this.Where(tag => tag.GetRuleID() == ruleid));
		}

		/// <summary>
		/// Deletes the tag's bookmark from the document and stops tracking the tag.
		/// </summary>
		public void DeleteTag(BookmarkTag tag) {
			tag.Delete();
			Remove(tag);
		}

		#endregion
	}
}
