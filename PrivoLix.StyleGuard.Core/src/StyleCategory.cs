/*
 * Style categories with explicit numbers 0 to 8, so reordering the members does not change their
 * values. Description attributes supply display text, and the three categories marked
 * DeprecatedCategory also say [DEPRECATED] in that text.
 */
namespace PrivoLix.StyleGuard.Core {
	#region Using Directives

	using System.ComponentModel;

	#endregion

	public enum StyleCategory {

		[Description("Reference Terms [DEPRECATED]"), DeprecatedCategory]
		Reference_Terms = 0,
		[Description("Reference Topics [DEPRECATED]"), DeprecatedCategory]
		Reference_Topics = 1,
		[Description("Dictionary Terms")]
		Dictionary_Terms = 2,
		[Description("Ignore Terms")]
		Ignore_Terms = 3,
		Compound = 4,
		[Description("Inorganic Compound")]
		Inorganic_Compound = 5,
		Translation = 6,
		[Description("Ignore Style")]
		Ignore_Style = 7,
		[Description("Custom Notes [DEPRECATED]"), DeprecatedCategory]
		Custom_Notes = 8
	};

}
