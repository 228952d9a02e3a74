/*
 * Gives dev-kit submodes a hook for the parent mode's dev-kit packets; the generic form builds its
 * typed view by reflection and adds it to the parent view's sub-view area.
 */
namespace BELRIRA.Legacy.Client.Modes.DevKit {
	internal abstract class ASubmodeDevKit : BELRIRA.Core.Modes.ASubmode<ModeDevKit> {
		internal abstract void OnReceiveDevKitPacket( BELRIRA.Packets.DevKit.SmsgDevKit p );

		internal ASubmodeDevKit( ModeDevKit parent ) : base( parent ) {
		}
	}

	internal abstract class ASubmodeDevKit<T> : ASubmodeDevKit where T : BELRIRA.Legacy.Client.UI.DevKit.ASubViewDevKit {
		internal T View { get; private set; }

		internal ASubmodeDevKit( ModeDevKit parent ) : base( parent ) {
			// T needs a constructor taking this submode and the sub-view area, or CreateInstance
			// throws.
			View = parent
				.View
				.AddSubView( (T)System.Activator.CreateInstance( typeof( T ), this, parent.View.SubViewArea ) );
		}

		internal override void Initialize() {
		}

		internal override void Dispose() {
			View?.Dispose();
		}
	}
}
