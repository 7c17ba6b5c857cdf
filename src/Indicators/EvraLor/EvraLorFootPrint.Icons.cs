namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// The footprint's toolbar, window and button art as base64 images. The first commit lacks
	/// them: each is a blank placeholder (transparent PNG) of the size its caller shows it at.
	/// </summary>
	public partial class EvraLorFootPrint : Indicator
	{
		private const string Blank_20x20 = "iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAFUlEQVR42mNgGAWjYBSMglEwCqgDAAZUAAEyx8IOAAAAAElFTkSuQmCC";
		private const string Blank_32x32 = "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAGklEQVR42u3BAQEAAACCIP+vbkhAAQAAAO8GECAAAcm1w7EAAAAASUVORK5CYII=";
		private const string Blank_14x21 = "iVBORw0KGgoAAAANSUhEUgAAAA4AAAAVCAYAAAB2Wd+JAAAAEklEQVR42mNgGAWjYBSMgiEAAAStAAFr3Rz6AAAAAElFTkSuQmCC";

		// Toolbar icons, 20 x 20.
		private static string cd_logo_icon_normal() { return Blank_20x20; }
		private static string cd_logo_icon_hover() { return Blank_20x20; }
		private static string cd_indicators_normal() { return Blank_20x20; }
		private static string cd_indicators_hover() { return Blank_20x20; }
		private static string cd_imbalance_normal() { return Blank_20x20; }
		private static string cd_imbalance_hover() { return Blank_20x20; }
		private static string cd_profile_normal() { return Blank_20x20; }
		private static string cd_profile_hover() { return Blank_20x20; }
		private static string cd_expand_normal() { return Blank_20x20; }
		private static string cd_expand_hover() { return Blank_20x20; }
		private static string cd_shrink_normal() { return Blank_20x20; }
		private static string cd_shrink_hover() { return Blank_20x20; }

		// The auto-mode button, 32 x 32, and the modify-basis handle, 14 x 21.
		private static string AutoMode_Icon() { return Blank_32x32; }
		private static string AutoMode_IconHover() { return Blank_32x32; }
		private static string modifybasis_normal() { return Blank_14x21; }
		private static string modifybasis_hover() { return Blank_14x21; }

		// The indicators window: its logo, 120 x 100, and its close, decrease and increase buttons, 20 x 20.
		private static string EvraLor_Gray_Logo() { return AddOns.EvraLorTools.Blank_120x100; }
		private static string Remove_Icon() { return Blank_20x20; }
		private static string Decrease_Icon() { return Blank_20x20; }
		private static string Increase_Icon() { return Blank_20x20; }
	}
}
