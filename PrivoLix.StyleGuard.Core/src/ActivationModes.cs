/*
 * Activation modes, numbered from Unknown (0) to WebService (3).
 */
namespace PrivoLix.StyleGuard.Core {
	#region Using Directives

	#endregion

	public enum ActivationModes {
		Unknown = 0x0,
		NoActivation = 0x1,
		EmbeddedKey = 0x2,
		WebService = 0x3
	}
}
