/*
 * Reads styles into an XmlDocument, either from a file with a topic style list or from string
 * content.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace PrivoLix.StyleGuard.Core {
	public interface ImportAP {
		XmlDocument GetStylesOutOfFile(string fileName, List<string> topicStyles);
		XmlDocument GetStylesOutOfString(string contents);
	}
}
