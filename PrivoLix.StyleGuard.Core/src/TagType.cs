/*
 * Tag kinds. The names SGTag and SGGlobalTag also serve as XML element names.
 */
using System;
namespace PrivoLix.StyleGuard.Core {
	[Flags]
	public enum TagType {
		None = 0x0,
		SGAnyTag = 0x1,
		SGTag = 0x2,
		SGGlobalTag = 0x3
	}
}
