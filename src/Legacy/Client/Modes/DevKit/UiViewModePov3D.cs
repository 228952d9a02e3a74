/*
 * Fills the 3D POV mode's view with one dungeon POV renderer at full size.
 */
namespace BELRIRA.Legacy.Client.Modes.DevKit {
	internal class UiViewModePov3D : BELRIRA.Core.Modes.AModeView<ModePov3D> {
		public UiViewModePov3D( ModePov3D mode ) : base( mode ) {
			this.ChildAdd( new BELRIRA.Legacy.Client.UI.Dungeon.UiDungeonPOV3D( this.Width, this.Height ) );
		}
	}
}
