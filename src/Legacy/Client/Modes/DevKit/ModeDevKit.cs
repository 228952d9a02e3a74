/*
 * Runs the dev-kit mode: on initialize it sets up the menu, stops music and routes packet 0x1F1 to
 * the active submode, and it unregisters that handler on dispose. Per-frame updates and incoming
 * packets are passed on to whichever submode is current.
 */
namespace BELRIRA.Legacy.Client.Modes.DevKit {
	internal class ModeDevKit : BELRIRA.Core.Modes.AModeWithAView<BELRIRA.Legacy.Client.UI.DevKit.UiViewDevKit> {
		private ASubmodeDevKit _Submode;

		internal ASubmodeDevKit Submode {
			get => this._Submode;
			// Setting disposes the previous submode first and then initializes the new one;
			// assigning null only tears down the current submode.
			set {
				if ( this._Submode != null ) {
					this._Submode?.Dispose();
					this._Submode = null;
				}
				this._Submode = value;
				if ( this._Submode != null )
					this._Submode.Initialize();
			}
		}

		internal ModeDevKit() {
		}

		protected override void OnInitialize() {
			this.View.SetupMenu( true );
			BELRIRA.CoreBusServices.Get<BELRIRA.AudioService>().StopMusic();

			BELRIRA.CoreBusServices.Get<ClientPacketHandlers>().Register<BELRIRA.Packets.DevKit.SmsgDevKit>( 0x1F1, ReceiveDevKitPacket );
		}

		protected override void OnDispose() {
			BELRIRA.CoreBusServices.Get<ClientPacketHandlers>().Unregister( 0x1F1 );
		}

		protected override void OnUpdate( double totalSeconds, double frameSeconds ) {
			base.OnUpdate( totalSeconds, frameSeconds );
			this._Submode?.Update( totalSeconds, frameSeconds );
		}

		private void ReceiveDevKitPacket( BELRIRA.Packets.DevKit.SmsgDevKit p ) {
			if ( this._Submode != null )
				this._Submode.OnReceiveDevKitPacket( p );
		}

		internal void LoadSubmodeMaps() {
			this.Submode = new SubmodeDevKitMaps( this );
		}

		internal void Exit() {
			BELRIRA.CoreBusServices.Get<BELRIRA.Core.CoreKernel>().LoadMode( new ModeSelectGame() );
		}
	}
}
