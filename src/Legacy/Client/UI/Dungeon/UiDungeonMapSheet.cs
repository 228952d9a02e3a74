/*
 * Provides a dungeon overlay sheet in two layouts, chosen once by isHiRes. The low-res sheet opens
 * on an automap page with movement arrows; the hi-res sheet opens on party management or on a list
 * of other players. The _Page value picks which BuildPage_ method BuildControls runs, and each
 * page change sets _Page and then rebuilds every child control from scratch. The constructor
 * subscribes to dungeon move, entity removal and party update events, and Dispose removes those
 * handlers and then calls the onClose callback. Each Update re-enables the arrows, refreshes the
 * map name, the player list or the single-player buttons, and closes the sheet on Escape.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.Dungeon;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI.FaceRenderers;
using BELRIRA.Legacy.Client.UI.Social.TavernChat;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
	internal class UiDungeonMapSheet : Frame
	{
		/// <summary>
		/// Called from Dispose with this sheet as its argument, before base.Dispose runs.
		/// </summary>
		private readonly Action<AControl> _OnClose;
		/// <summary>
		/// Fixed at construction; it decides the size, the starting page, which button helper is
		/// used and every layout coordinate below.
		/// </summary>
		private readonly bool _IsHiRes;
        /// <summary>
        /// Taken from the kernel's current mode with `as`, so it is null when that mode is not a
        /// ModeDungeon.
        /// </summary>
        private readonly ModeDungeon _Dungeon;
        /// <summary>
        /// Receives one EMoveActionType per arrow click; the calls are null-conditional, so a null
        /// callback makes the arrows do nothing.
        /// </summary>
        private readonly Action<EMoveActionType> _InvokeMovement;

        /// <summary>
        /// Assigned only by BuildPage_ViewOthers. UpdatePlayerList uses it, and its callers run it
        /// only while _Page is ViewOthers.
        /// </summary>
        private UiTavernListPlayers _PlayerList;
        /// <summary>
        /// While this is non-null, Update rewrites its caption whenever ClientState.MapIndex
        /// differs from _MapIndex.
        /// </summary>
        private Label _LblMapName;
        /// <summary>
        /// Built disabled, then switched on or off in every Update from ClientState.IsPartyLeader.
        /// </summary>
        private Frame _NavFrame;

        private enum PageIndex
        {
            Map,
            ManageParty,
            ViewOthers,
            ViewSinglePlayer
        }
		/// <summary>
		/// The page BuildControls builds; change it only together with a BuildControls call, or the
		/// visible controls will not match.
		/// </summary>
		private PageIndex _Page;
        /// <summary>
        /// Set when a player name is clicked; read by the single-player page and by the join and
        /// challenge requests.
        /// </summary>
        private Serial _ClickedSerial;
        /// <summary>
        /// Chooses between players on the same X,Y position as the local player (true) and all
        /// clients on the map (false).
        /// </summary>
        private bool _ViewOthersPage_ShowLocalAreaOnly;
        /// <summary>
        /// Returned by CreateButton on the single-player page so Update_ViewSinglePlayer can show
        /// or hide them each frame.
        /// </summary>
        private AControl _BtnViewPlayer_JoinParty, _BtnViewPlayer_Challenge;

		internal override bool HandlesMouseInput
		{
			get { return true; }
		}

		/// <summary>
		/// Map index the label was last built for; -1 means none. Example: if ClientState.MapIndex
		/// is 3 and this is -1, the first Update with a label present sets the caption for map 3.
		/// </summary>
		private int _MapIndex = -1;

		internal UiDungeonMapSheet( Action<AControl> onClose, Action<EMoveActionType> invokeMovement, bool isHiRes ) : base( 0, 0, null, null )
		{
			Layer = UILayer.OverDefault;
            _OnClose = onClose;
			_IsHiRes = isHiRes;
            _Dungeon = ( (CoreKernel) CoreBusServices.Get<CoreKernel>() ).CurrentMode as ModeDungeon;
            _InvokeMovement = invokeMovement;

            if ( _IsHiRes )
			{
				Width = 172;
				Height = 218;

				// Hi-res opens on ManageParty when already in a party, otherwise on the player
				// list, filtered to the local area.
				_Page = CoreBusServices.Get<ClientState>().IsInParty ? PageIndex.ManageParty : PageIndex.ViewOthers;
                _ViewOthersPage_ShowLocalAreaOnly = true;
			}
			else
			{
				Width = 127;
				Height = 142;

				// Bevel and gold hues apply only to the low-res sheet; the hi-res sheet draws a
				// textured background instead.
				BevelAmount = 129;
				
				HueEdge = Colors.CharSheetGold;
				HueFill = Colors.CharSheetGold;

				_MapIndex = CoreBusServices.Get<ClientState>().MapIndex;
				_Page = PageIndex.Map;
			}

			// The controls are built before the event handlers are attached, so no event can reach
			// UpdatePlayerList before _PlayerList exists on the ViewOthers page.
			BuildControls();

            // These three subscriptions must stay paired with the removals in Dispose.
            EventSink.DungeonMove += EventSink_DungeonMove;
		    EventSink.DungeonRemoveEntityHandler += EventSink_RemoveEntity;
            EventSink.PartyUpdate += EventSink_PartyUpdate;
		}

		internal override void Initialize()
		{
			CoreBusServices.Get<AudioService>().PlaySoundEffect( ELegacySound.UI_Sheet_Open );
			base.Initialize();
		}

        internal override void Dispose()
        {
            // The guard stops the close sound, the unsubscriptions and _OnClose from running
            // twice, for example when Escape and the close button both dispose the sheet.
            if ( IsDisposed )
                return;

            CoreBusServices.Get<AudioService>().PlaySoundEffect( ELegacySound.UI_Sheet_Close );

            EventSink.DungeonMove -= EventSink_DungeonMove;
            EventSink.DungeonRemoveEntityHandler -= EventSink_RemoveEntity;
            EventSink.PartyUpdate -= EventSink_PartyUpdate;

            _OnClose?.Invoke( this );
            base.Dispose();
        }

        internal override void Update( double totalSeconds, double frameSeconds )
        {

            // Recomputed every frame so a change of party leader takes effect without rebuilding
            // the page.
            if ( _NavFrame != null )
            {
                _NavFrame.IsEnabled = CoreBusServices.Get<ClientState>().IsPartyLeader;
            }

			// Compares against the cached index so the caption is rebuilt only when the map
			// actually changes.
			if ( _LblMapName != null && CoreBusServices.Get<ClientState>().MapIndex != _MapIndex )
			{
				_MapIndex = CoreBusServices.Get<ClientState>().MapIndex;
				_LblMapName.Caption = "<center>" + GameSafe.MapName( _MapIndex );
			}

            // The list and the button state are polled every frame as well as refreshed from
            // events, so changes that raise no event still show.
            if ( _Page == PageIndex.ViewOthers )
            {
                UpdatePlayerList();
            }
            else if ( _Page == PageIndex.ViewSinglePlayer )
            {
                Update_ViewSinglePlayer();
            }


            // Escape disposes the sheet from inside Update, before base.Update runs.
            if ( CoreBusServices.Get<IInput>().HandleKeyboardEvent( KeyboardEvent.Down, Keys.Escape, false, false, false ) )
            {
                Dispose();
            }

			base.Update( totalSeconds, frameSeconds );
		}

		/// <summary>
		/// Only mobile serials can change the player list; other serials return at once.
		/// </summary>
		private void EventSink_DungeonMove( SerialWithPosition move )
		{
		    if ( !move.Serial.IsMobile )
		        return;

            if ( _Page == PageIndex.ViewOthers )
            {
                UpdatePlayerList();
            }
		}

		private void EventSink_RemoveEntity( Serial serial )
		{
            if ( !serial.IsMobile )
                return;

            if ( _Page == PageIndex.ViewOthers )
            {
			    UpdatePlayerList();
            }
		}

        /// <summary>
        /// A low-res sheet always returns to the map page on any party change; a hi-res sheet stays
        /// on its current page and only rebuilds it, so a ManageParty page shows the new member
        /// list.
        /// </summary>
        private void EventSink_PartyUpdate( int count, Serial[] members )
        {
			if ( !_IsHiRes )
			{
				_Page = PageIndex.Map;
			}

			BuildControls();
        }

		/// <summary>
		/// ChildrenClear removes every control, including the background, the close button and any
		/// list; each page builder must therefore re-create all it needs.
		/// </summary>
		private void BuildControls()
		{
			ChildrenClear();

			// Hi-res background and close button are added before the page content so they are the
			// first children.
			if ( _IsHiRes )
			{
				AddFrame();
				AddButtons();
			}

			var world = CoreBusServices.Get<ClientState>();
			switch ( _Page )
			{
				case PageIndex.Map:
					BuildPage_Automap( world );
					break;

				case PageIndex.ManageParty:
					BuildPage_ManageParty( world );
					break;

				case PageIndex.ViewOthers:
					BuildPage_ViewOthers( world );
					break;

				case PageIndex.ViewSinglePlayer:
					BuildPage_ViewSinglePlayer( world );
					break;
			}
		}

        /// <summary>
        /// Hi-res uses the colour DDD and low-res uses FFF; both labels span the full width at y 4.
        /// </summary>
        private void CreateWindowTitle( string caption )
        {
            if ( _IsHiRes )
            {
	            ChildAdd( 0, 4, new Label( Width, 12, Html.Build( Html.Center, Html.SpanLarge( Colors.ColorDDD ), caption ) ).SetDrawTextShadow() );
            }
            else
            {
				ChildAdd( 0, 4, new Label( Width, 12, Html.Build( Html.Center, Html.SpanLarge( Colors.ColorFFF ), caption ) ).SetDrawTextShadow() );
            }
        }

        /// <summary>
        /// The hi-res helper ignores w and h. The control returned is ChildLast, so this relies on
        /// each helper adding the button as the last child of this sheet.
        /// </summary>
        private AControl CreateButton( int x, int y, int w, int h, Color hue, string caption, AControl.ControlEventHandler onClick )
        {
            if ( _IsHiRes )
            {
                UiCtors.CreateButtonFancyHiRes( this, x, y, caption, hue, onClick );
            }
            else
            {
                UiCtors.CreateButton_Standard( this, x, y, w, h, caption, hue, null, onClick );
            }

            return ChildLast;
        }

        #region UI Stuff
		private void AddFrame()
		{
			// main window
			ChildAdd( 0, 0, new Icon( BelriraTexture.FromFile( "Common/Textures/DungeonUI/win-172-218.png" ) ) );
		}

		private void AddButtons()
		{
            const string path = "Common/Textures/ui.png";

			// 'Close' button at upper-right of main window
			{
			    const string elem = "btn-close";
			    var texture = BelriraTexture.FromFile( path );
			    // The close button sits 13 pixels from the right edge at y 2 and uses up and down
			    // textures named after the base element.
			    ChildAdd( Width - 13, 2, new IconInput( texture.GetNamedLocalTexture( elem ), CloseButton_OnClick )
					.SetTextures( texture.GetNamedLocalTexture( elem + "-up" ), texture.GetNamedLocalTexture( elem + "-dn" ), null ) );
			}
		}

        /// <summary>
        /// Buttons stack upward at y 128, 116 and 104; the third exists only in a party, as Manage
        /// for the leader and Leave for any other member.
        /// </summary>
        private void BuildPage_Automap( ClientState world )
        {
            CreateButton( 65, 128, 58, 10, Colors.CharSheetGold, AutoLocalizeNumbers.Localize( 53 ), CloseButton_OnClick );
            CreateButton( 65, 116, 58, 10, Colors.CharSheetGold, AutoLocalizeNumbers.Localize( 155 ), ViewOthersButton_OnClick );
            if ( CoreBusServices.Get<ClientState>().IsInParty )
            {
                if ( CoreBusServices.Get<ClientState>().IsPartyLeader )
                {
                    CreateButton( 65, 104, 58, 10, Colors.InventoryBlue, AutoLocalizeNumbers.Localize( 156 ), BtnManageParty_OnClick );
                }
                else
                {
                    CreateButton( 65, 104, 58, 10, Colors.InventoryBlue, AutoLocalizeNumbers.Localize( 157 ), BtnLeaveParty_OnClick );
                }
            }

            ChildAdd( 5, 4, new UiDungeonMapControl( _Dungeon, false ) );
			// The label is put on the OverDefault layer so it draws above the map control added
			// just before it.
			_LblMapName = ChildAdd( 0, 5, new Label( Width, 12, Html.Build( Html.Center, GameSafe.MapName( _Dungeon.CurrentMapIndex ) ) ) { Layer = UILayer.OverDefault } );


			// Nav buttons
			int spacing = 1;
			// With spacing 1 the frame is 18*3+2 = 56 wide and 31+2 = 33 high, holding two rows of
			// three 18-pixel arrows at x 1, 19, 37 and y 1, 19.
			_NavFrame = ChildAdd( 4, 106, new Frame( 18 * 3 + spacing * 2, 31 + spacing * 2 ) );
            // Disabled here; the next Update turns it on if the local player leads the party.
            _NavFrame.IsEnabled = false;
			_NavFrame.WillExpandToFitContents = false;
			_NavFrame.HueEdge = Colors.CharSheetGold;
			_NavFrame.BevelAmount = -1;

			//turn left
			_NavFrame.ChildAdd( spacing, spacing, new IconInput( BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-00.png" ) ), BtnTurnLeft_OnClick ).SetTextures( null, BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-01.png" ) ), BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-02.png" ) ) ) );
			//forward
			_NavFrame.ChildAdd( spacing + ( 6 * 3 ), spacing, new IconInput( BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-03.png" ) ), BtnForward_OnClick ).SetTextures( null, BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-04.png" ) ), BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-05.png" ) ) ) );
			//turn right
			_NavFrame.ChildAdd( spacing + ( 12 * 3 ), spacing, new IconInput( BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-06.png" ) ), BtnTurnRight_OnClick ).SetTextures( null, BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-07.png" ) ), BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-08.png" ) ) ) );
			//left
			_NavFrame.ChildAdd( spacing, spacing + 6 * 3, new IconInput( BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-09.png" ) ), BtnLeft_OnClick ).SetTextures( null, BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-10.png" ) ), BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-11.png" ) ) ) );
			//back
			_NavFrame.ChildAdd( spacing + 6 * 3, spacing + 6 * 3, new IconInput( BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-12.png" ) ), BtnBack_OnClick ).SetTextures( null, BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-13.png" ) ), BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-14.png" ) ) ) );
			//right
			_NavFrame.ChildAdd( spacing + 12 * 3, spacing + 6 * 3, new IconInput( BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-15.png" ) ), BtnRight_OnClick ).SetTextures( null, BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-16.png" ) ), BelriraTexture.FromFile( GameSafe.TexturePath( "Textures\\Ui\\move-arrow-17.png" ) ) ) );
        }

        /// <summary>
        /// Shared by the automap and hi-res list pages to open the party page.
        /// </summary>
        private void BtnManageParty_OnClick( AControl c )
        {
            _Page = PageIndex.ManageParty;
            BuildControls();
        }

		private void BtnTurnLeft_OnClick( AControl c )
		{
			// Each arrow handler only forwards its EMoveActionType; the movement itself happens in
			// the callback's owner.
			_InvokeMovement?.Invoke( EMoveActionType.TurnLeft );
		}

		private void BtnForward_OnClick( AControl c )
		{
			_InvokeMovement?.Invoke( EMoveActionType.Forward );
		}

		private void BtnTurnRight_OnClick( AControl c )
		{
			_InvokeMovement?.Invoke( EMoveActionType.TurnRight );
		}

		private void BtnLeft_OnClick( AControl c )
		{
			_InvokeMovement?.Invoke( EMoveActionType.Left );
		}

		private void BtnBack_OnClick( AControl c )
		{
			_InvokeMovement?.Invoke( EMoveActionType.Back );
		}

		private void BtnRight_OnClick( AControl c )
		{
			_InvokeMovement?.Invoke( EMoveActionType.Right );
		}

        private void ViewOthersButton_OnClick( AControl c )
        {
            _Page = PageIndex.ViewOthers;
            // Opening the list always resets the filter to the local area.
            _ViewOthersPage_ShowLocalAreaOnly = true;
            BuildControls();
        }

        private void CloseButton_OnClick( AControl c )
        {
            Dispose();
        }

        #endregion

        private void BuildPage_ManageParty( ClientState world )
        {
            // The map label was removed by ChildrenClear, so clearing the reference stops Update
            // from writing to it.
            _LblMapName = null;

            CreateWindowTitle( AutoLocalizeNumbers.Localize( 158 ) );


            // Row metrics per layout: hi-res rows start at 22 and are 15 high, low-res rows start
            // at 17 and are 12 high.
            int top = _IsHiRes ? 22 : 17;
            int btnWidth = _IsHiRes ? 44 : 34;
            int btnHeight = _IsHiRes ? 15 : 12;

            // A null member array gives zero rows. y advances only for rows actually drawn,
            // because continue skips the last step; hi-res rows land at 22, 40, 58 and so on.
            for ( int i = 0, y = top; i < ( world.PartyMembers?.Length ?? 0 ); i++ )
            {
                var serial = world.PartyMembers[i];

                if ( !serial.IsValid )
                    continue;

                var entry = world.GetPlayer( serial );
                if ( entry == null )
                    continue;

				ChildAdd( 5, y + 3, new Label( Width - 10, btnHeight, Html.Build( Html.Span( _IsHiRes ? Colors.ColorEEE : Colors.Color222 ), entry.Name ), true ) );

				// The local player's own row gets a Leave button; any other row gets Kick and
				// Promote only when the local player leads.
				if ( entry.Serial == world.GetPlayer().Serial )
				{
					UiCtors.CreateButton_Standard( this, base.Width - btnWidth - 4, y, btnWidth, btnHeight, AutoLocalizeNumbers.Localize( 159 ), Colors.InventoryBlue, null, BtnLeaveParty_OnClick );
                }
                else if ( world.IsPartyLeader )
                {
                    UiCtors.CreateButton_Standard( this, base.Width - btnWidth - 4, y, btnWidth, btnHeight, AutoLocalizeNumbers.Localize( 160 ), Colors.InventoryBlue, null, BtnKickMember_OnClick );
                    // The button's ID carries the member's serial, which the click handler casts
                    // back to a Serial.
                    ChildLast.ID = (int) entry.Serial;

                    UiCtors.CreateButton_Standard( this, base.Width - btnWidth * 2 - 6, y, btnWidth, btnHeight, AutoLocalizeNumbers.Localize( 161 ), Colors.InventoryBlue, null, BtnMakeLeader_OnClick );
                    ChildLast.ID = (int) entry.Serial;
                }

                y = y + btnHeight + 3;
            }

            if ( _IsHiRes )
            {
                CreateButton( 87, Height - 19, 82, 15, Colors.BarbarianBrownLight, AutoLocalizeNumbers.Localize( 73 ), BtnBackToViewOthers_OnClick );
            }
            else
            {
                CreateButton( 65, 128, 58, 10, Colors.CharSheetGold, AutoLocalizeNumbers.Localize( 73 ), BtnReturnToMap_OnClick );
            }
        }

        /// <summary>
        /// Sends the leave request and changes page at once, without waiting for the party update
        /// event.
        /// </summary>
        private void BtnLeaveParty_OnClick( AControl c )
        {
            EventSink.InvokePartyLeave();

            if ( _IsHiRes )
                _Page = PageIndex.ViewOthers;
            else
                _Page = PageIndex.Map;

            BuildControls();
        }

        private void BtnMakeLeader_OnClick( AControl c )
        {
            // The serial comes from the ID stored when the row was built; an invalid serial sends
            // nothing.
            Serial serial = (Serial) c.ID;
            if ( !serial.IsValid )
                return;

            EventSink.InvokePartyPromote( serial );
        }

        private void BtnKickMember_OnClick( AControl c )
        {
            Serial serial = (Serial) c.ID;
            if ( !serial.IsValid )
                return;

            EventSink.InvokePartyKick( serial );
        }
        
        private void BuildPage_ViewOthers( ClientState world )
        {
            // The title and the toggle button caption both follow
            // _ViewOthersPage_ShowLocalAreaOnly, so a rebuild after toggling swaps both.
            CreateWindowTitle( _ViewOthersPage_ShowLocalAreaOnly ? "Players in Local Area" : "Players in Map" );

            if ( _IsHiRes )
            {
                var btnText = _ViewOthersPage_ShowLocalAreaOnly ? "All Players" : "Local Area";
                CreateButton( 3, Height - 19, 82, 15, Colors.BarbarianBrownLight, btnText, BtnSwitchViewOthersMode_OnClick );

                if ( world.IsInParty )
                    CreateButton( 87, Height - 19, 82, 15, Colors.BlueLight, "Party", BtnManageParty_OnClick );

                ChildAdd( 3, 18, new Frame( Width - 6, Height - 40 ) { HueEdge = Colors.Blackish } );
            }
            else
            {
                var btnText = _ViewOthersPage_ShowLocalAreaOnly ? "All Players" : "Local Area";
                CreateButton( 4, 128, 58, 10, Colors.CharSheetGold, btnText, BtnSwitchViewOthersMode_OnClick );
                CreateButton( 65, 128, 58, 10, Colors.CharSheetGold, "BACK", BtnReturnToMap_OnClick );

                ChildAdd( 4, 13, new Frame( Width - 8, 114 ) { HueEdge = Colors.SkillSheetBrownDarker } );
            }

            // ChildLast here is the bordered frame added just above, and the list is inset 1 pixel
            // on each side inside it.
            _PlayerList = ChildLast.ChildAdd( 1, 1, new UiTavernListPlayers( ChildLast.Width - 2, ChildLast.Height - 2 ) );
            _PlayerList.OnClickEntry += PlayerList_OnClickPlayerName;

            UpdatePlayerList();
        }

        private void BtnSwitchViewOthersMode_OnClick( AControl c )
        {
            _ViewOthersPage_ShowLocalAreaOnly = !_ViewOthersPage_ShowLocalAreaOnly;
            BuildControls();
        }

        private void BtnReturnToMap_OnClick( AControl c )
        {
            _Page = PageIndex.Map;
            BuildControls();
        }

        /// <summary>
        /// Reconciles the list in two passes: first removes entries that no longer pass the filter,
        /// then adds every client on the map that does.
        /// </summary>
        private void UpdatePlayerList()
        {
            //Remove players that need removing
            foreach ( var serial in _PlayerList.GetAllKeys() )
            {
                // An entry is removed if its serial is no longer on the map at all, or if the
                // local filter is on and that client is not on the local player's X,Y.
                if ( // This player is no longer on the map at all
                     !_Dungeon.ClientsOnMap.Where( d => d.Serial == (Serial)serial ).Any() ||
                     // We only want people on the same space as us
                     _ViewOthersPage_ShowLocalAreaOnly && !_Dungeon.ClientsOnMap.Where( d => d.Serial == (Serial)serial && d.Position.X == _Dungeon.MyPosition.X && d.Position.Y == _Dungeon.MyPosition.Y ).Any() 
                   )
                {
                    _PlayerList.Remove( serial );
                }
            }


            //Add players that need to be added
            var world = CoreBusServices.Get<ClientState>();
            foreach ( var serWithPos in _Dungeon.ClientsOnMap )
            {
                var player = world.GetPlayer( serWithPos.Serial );
                if ( player == null )
                    continue;

                // A client is added when the filter is off or its X,Y matches MyPosition, and it
                // is not the local player; clients unknown to ClientState are skipped.
                if ( // Only keep people in the same local area
                     ( !_ViewOthersPage_ShowLocalAreaOnly || ( serWithPos.Position.X == _Dungeon.MyPosition.X && serWithPos.Position.Y == _Dungeon.MyPosition.Y ) ) &&
                     // Ignore yourself
                     serWithPos.Serial != world.PlayerSerial )
                {
                    _PlayerList.AddEntry( player );
                }
            }
        }

        /// <summary>
        /// Unknown players are ignored. Any known click records the serial, but only a left click
        /// opens the single-player page.
        /// </summary>
        private void PlayerList_OnClickPlayerName( int serial, MouseButton button )
        {
            var ser = (Serial) serial;
            if ( CoreBusServices.Get<ClientState>().GetPlayer( ser ) == null )
                return;

            _ClickedSerial = (Serial) serial;
            if ( button == MouseButton.Left )
            {
                _Page = PageIndex.ViewSinglePlayer;
                BuildControls();
            }
        }

        /// <summary>
        /// Both layouts show a face portrait, an identity label and Back, Join Party and Challenge
        /// buttons; only positions and colours differ.
        /// </summary>
        private void BuildPage_ViewSinglePlayer( ClientState world )
        {
            var player = world.GetPlayer( _ClickedSerial );
            if ( _IsHiRes )
            {
                CreateWindowTitle( "View Player" );
                UiCtors.CreateFrameBevel( this, ( Width - 58 ) / 2, 21, 58, 76, Colors.Grey48, Color.Transparent );
                ChildLast.ChildAdd( 1, 1, new UiFaceRenderer( (ushort)( ChildLast.Width - 2 ), (ushort)( ChildLast.Height - 2 ) ) ).ChangeAppearance( player );

                UiCtors.CreateFrameBevel( this, 20, 103, Width - 40, 72, Colors.Grey48, Colors.GreyLight );
                string txt = $"<center><span style='color: #{Colors.GetHexFromColor(Colors.Blackish)};'>{player.ClientOnly_GetIdentityString()}";
                // Without a guild title the identity text is one line shorter, so it starts lower
                // (9 rather than 4) to stay vertically centred.
                ChildLast.ChildAdd( 0, string.IsNullOrEmpty(player.GuildFullTitle) ? 9 : 4, new Label( ChildLast.Width, 12, txt ) );

                CreateButton( 87, Height - 19, 82, 15, Colors.BarbarianBrownLight, "Back", BtnBackToViewOthers_OnClick );

                _BtnViewPlayer_JoinParty = CreateButton( 3, Height - 19 - 17, 82, 15, Colors.BlueLight, "Join Party", BtnJoinParty_OnClick );
                _BtnViewPlayer_Challenge = CreateButton( 87, Height - 19 - 17, 82, 15, Colors.KnightYellowLight, "Challenge", BtnChallengeParty_OnClick );
            }
            else
            {
                UiCtors.CreateFrameBevel( this, 35, 3, 58, 64, Colors.CharSheetGold, Colors.CharSheetGold );
                ChildLast.ChildAdd( 1, 1, new UiFaceRenderer( (ushort)( ChildLast.Width - 2 ), (ushort)( ChildLast.Height - 2 ) ) ).ChangeAppearance( player );

                UiCtors.CreateFrameBevel( this, 10, 68, Width - 20, 54, Colors.CharSheetGold, Colors.CharSheetGold, 0 );
                string txt = $"<center><span style='color: #{Colors.GetHexFromColor(Colors.Blackish)};'>{player.ClientOnly_GetIdentityString()}";
                // Low-res uses the same offset rule with 4 and 0.
                ChildLast.ChildAdd( 0, string.IsNullOrEmpty(player.GuildFullTitle) ? 4 : 0, new Label( ChildLast.Width, 12, txt ) );

                CreateButton( 65, 128, 58, 10, Colors.CharSheetGold, "BACK", BtnBackToViewOthers_OnClick );

                _BtnViewPlayer_JoinParty = CreateButton( 4, 116, 58, 10, Colors.InventoryBlue, "Join Party", BtnJoinParty_OnClick );
                _BtnViewPlayer_Challenge = CreateButton( 4, 128, 58, 10, Colors.KnightYellowDark, "Challenge", BtnChallengeParty_OnClick );
            }

            // Sets the buttons' state right away so they do not appear for a frame before the next
            // Update.
            Update_ViewSinglePlayer();
        }

        private void BtnBackToViewOthers_OnClick( AControl c )
        {
            _Page = PageIndex.ViewOthers;
            BuildControls();
        }

        private void BtnJoinParty_OnClick( AControl c )
        {
            EventSink.InvokePartySendRequest( _ClickedSerial );
        }

        private void BtnChallengeParty_OnClick( AControl c )
        {
            EventSink.InvokeChallengeSendRequest( _ClickedSerial );
        }

        /// <summary>
        /// Join and Challenge appear only when the local player is in no party, the target is
        /// someone else, known to ClientState and on the same X,Y. Example: at (4,7) with the
        /// target at (4,7) they show; once the target moves to (5,7), the next Update hides them.
        /// </summary>
        private void Update_ViewSinglePlayer()
        {
            var state = CoreBusServices.Get<ClientState>();

            bool enable = false;

            if ( CoreBusServices.Get<ClientState>().IsInParty )
            {
                enable = false;
            }
            else if ( _ClickedSerial == state.PlayerSerial )
            {
                enable = false;
            }
            else
            {
                var player = state.GetPlayer( _ClickedSerial );
                var serWithPos = _Dungeon.ClientsOnMap.Where( d => d.Serial == _ClickedSerial ).FirstOrDefault();

                if ( player == null || serWithPos == null )
                {
                    enable = false;
                }
                else
                {
                    enable = serWithPos.Position.X == _Dungeon.MyPosition.X && serWithPos.Position.Y == _Dungeon.MyPosition.Y;
                }
            }

            // Visibility and enabled state are set together, so a hidden button can never be
            // clicked.
            _BtnViewPlayer_JoinParty.IsEnabled = _BtnViewPlayer_JoinParty.IsVisible = enable;
            _BtnViewPlayer_Challenge.IsEnabled = _BtnViewPlayer_Challenge.IsVisible = enable;
        }
    }
}
