/*
 * Turns hi-res mode on in Settings when this mode is constructed.
 */
namespace BELRIRA.Legacy.Client.Modes.DevKit {
	internal class ModePov3D : BELRIRA.Core.Modes.AModeWithAView<UiViewModePov3D> {
		public ModePov3D() {
			Settings.IsHiResMode = true;
		}
	}
}
