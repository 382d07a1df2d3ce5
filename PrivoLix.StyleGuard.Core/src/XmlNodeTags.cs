using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core {
	/// <summary>
	/// List of tag wrappers. A null source yields an empty list.
	/// </summary>
	public class XmlNodeTags : List<XmlNodeTag> {
		#region Constructor

		public XmlNodeTags() : base() { }

		public XmlNodeTags(IEnumerable<XmlNodeTag> itemList) {
			if (itemList == null) {
				return;
			}

			AddRange(itemList);
		}

		public XmlNodeTags(XMLNodes xmlNodes) {
			if (xmlNodes == null) {
				return;
			}

			// Each node's attributes are read during construction, so a single malformed node
			// stops the whole build.
			foreach (XMLNode node in xmlNodes) {
				Add(new XmlNodeTag(node));
			}
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Gets the count of tags in the collection. If <paramref name="forSGTagsOnly"/> is <c>true</c>, only counts SGTags otherwise counts all tags.
		/// </summary>
		/// <param name="forSGTagsOnly">If <c>true</c>, only count SGTags, otherwise counts all tags. Defaults to false.</param>
		/// <returns>An <see cref="System.Int32"/> representing the count of tags in the collection.</returns>
		public int GetTagCount(bool forSGTagsOnly = false) {
			// Only Type SGTag is counted here, so SGGlobalTag entries are excluded.
			return forSGTagsOnly ? this.Count(item => item.Type.Equals(TagType.SGTag)) : this.Count;
		}

		#endregion
	}
}
