/*
 * Host application kinds. Each value after Unknown (0) is a separate single bit.
 */
namespace PrivoLix.StyleGuard.Core {
	public enum ApplicationType {
		Unknown = 0x0,
		Word = 0x1,
		Outlook = 0x2,
		MacWord = 0x4,
		StyleGuardStudio = 0x8,
		StyleGuardBrowser = 0x10
	}
}
