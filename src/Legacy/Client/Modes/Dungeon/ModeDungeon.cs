/*
 * Runs the dungeon client mode. It keeps the current map, the entities placed on it, automap data
 * for each map and one active submode (explore or combat) whose view draws the scene. Handlers are
 * subscribed to EventSink in the constructor and removed in OnDispose. They update the cached map,
 * positions and automap, and set _MustUpdatePOV. Each OnUpdate runs the submode, replays a map
 * diff that arrived before the view was ready, and then pushes the map and position to the view
 * once it is initialized. Swapping submodes through the SubMode setter disposes the old one,
 * initializes the new one and forces a POV refresh.
 */
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Assets;
using BELRIRA.Assets.Maps;
using BELRIRA.Core;
using BELRIRA.Core.Input;
using BELRIRA.Core.IO.Compression;
using BELRIRA.Core.Modes;
using BELRIRA.Core.Network;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems.Sanity;
using BELRIRA.Packets;
using BELRIRA.Packets.Dungeon;

namespace BELRIRA.Legacy.Client.Modes.Dungeon
{
	/// <summary>
	/// Base for dungeon submodes. Constructing any explore or combat submode resets the chat
	/// cache's handled state, so each new submode starts from that reset state.
	/// </summary>
	internal abstract class ADungeonSubmode : ASubmode<ModeDungeon>
	{
		internal abstract UiViewDungeon View { get; }

		internal ADungeonSubmode(ModeDungeon parent) : base(parent)
		{
			CoreBusServices.Get<ClientState>(true).ChatCache.ResetChatMessageHandledState();
		}
	}

	internal class ModeDungeon : AMode, IHasDataForMiniMap
	{
		internal int CurrentMapIndex => this._MapIndex;
		/// <summary>
		/// Looks up the automap entry for the current map. If none exists and a map has been
		/// entered (index not -1), it creates an empty entry and stores it, so later reads return
		/// that same entry. With index -1 and no matching entry it returns null, which is why
		/// callers use ?. on it.
		/// </summary>
		public AutomapData CurrentAutomapData
		{
			get
			{
				var ret =
				(
					from d in this._AutomapData
					where d.MapIndex == this.CurrentMapIndex
					select d
				).FirstOrDefault();

				if (ret == null && this.CurrentMapIndex != -1)
				{
					// The server doesn't have data for this map, so we need to add a new one!
					ret = new AutomapData(this.CurrentMapIndex, null, -1);
					this._AutomapData.Add(ret);
				}

				return ret;
			}
		}
		/// <summary>
		/// -1 means no map has been entered yet. OnChangeMap relies on this to skip the map-change
		/// effect on the first map.
		/// </summary>
		private int _MapIndex = -1;
		private QuarizaMap _Map;
		private ADungeonSubmode _ChildMode;
		internal UiViewDungeon View => this._ChildMode?.View;
		private List<AutomapData> _AutomapData = new List<AutomapData>();
		/// <summary>
		/// The party leader's position, set by UpdateClientPosition or by the debug sweep. It is
		/// what the view's POV and the automap updates use as MyPosition.
		/// </summary>
		private MapPoint _CachedPosition;
		internal MapPoint MyPosition => this._CachedPosition;
		private Serial _CachedPlayerSerial = Serial.MinusOne;
		internal Serial MySerial => this._CachedPlayerSerial;
		public List<SerialWithPosition> ClientsOnMap => this._ClientsOnThisMap;
		private readonly List<SerialWithPosition> _ClientsOnThisMap;
		/// <summary>
		/// Set whenever the map, position, submode or diffs change. OnUpdate clears it only after
		/// pushing to an initialized view, so a refresh requested too early is kept until the view
		/// is ready.
		/// </summary>
		private bool _MustUpdatePOV;
		/// <summary>
		/// Holds a map diff received before the view was initialized. A newer early diff overwrites
		/// it, so only the latest is replayed.
		/// </summary>
		private SmsgDungeonMapDiff _QueuedMapDiff;

		private ADungeonSubmode SubMode
		{
			get => this._ChildMode;
			// Assigning the current instance does nothing. Otherwise the target is cleared, the
			// old submode is disposed before the new one is initialized, and a POV refresh is
			// flagged. Assigning null only disposes the old submode.
			set
			{
				if (value == this._ChildMode)
				{
					return;
				}
				CoreBusServices.Get<ClientState>(false)?.ClearTarget();

				this._ChildMode?.Dispose();
				this._ChildMode = value;
				this._ChildMode?.Initialize();
				this._MustUpdatePOV = true;
			}
		}

		/// <summary>
		/// Every handler is subscribed here. OnDispose must remove the same set, or a disposed mode
		/// would keep reacting to events.
		/// </summary>
		internal ModeDungeon(Serial playerSerial)
		{
			this._CachedPlayerSerial = playerSerial;
			this._ClientsOnThisMap = new List<SerialWithPosition>();

			EventSink.BeforeDisconnect += this.EventSink_BeforeDisconnect;
			EventSink.DungeonEnterMap += this.EventSink_DungeonMap;
			EventSink.DungeonMove += this.EventSink_DungeonMove;
			EventSink.DungeonRemoveEntityHandler += this.EventSink_DungeonRemoveEntity;
			EventSink.BattleState += this.EventSink_BattleState;
			EventSink.BattleEnd += this.EventSink_BattleEnd;
			EventSink.DungeonShowSecrets += this.EventSink_ShowSecrets;
			EventSink.DungeonMapDiff += this.EventSink_MapDiff;
			EventSink.DungeonAutomapStateChange += this.EventSink_AutomapStateChange;
			EventSink.DungeonAutomapDataRequest += this.EventSink_AutomapDataRequest;
			EventSink.DungeonAutomapDataReceived += this.EventSink_AutomapDataReceived;

			CoreBusServices.Get<ClientState>(false)?.ChatCache.ClearChatState();
		}

		protected sealed override void OnInitialize()
		{
		}

		protected sealed override void OnDispose()
		{
			// Disposes the active submode through the setter before the handlers are removed.
			this.SubMode = null;

			EventSink.BeforeDisconnect -= this.EventSink_BeforeDisconnect;
			EventSink.DungeonEnterMap -= this.EventSink_DungeonMap;
			EventSink.DungeonMove -= this.EventSink_DungeonMove;
			EventSink.DungeonRemoveEntityHandler -= this.EventSink_DungeonRemoveEntity;
			EventSink.BattleState -= this.EventSink_BattleState;
			EventSink.BattleEnd -= this.EventSink_BattleEnd;
			EventSink.DungeonShowSecrets -= this.EventSink_ShowSecrets;
			EventSink.DungeonMapDiff -= this.EventSink_MapDiff;
			EventSink.DungeonAutomapStateChange -= this.EventSink_AutomapStateChange;
			EventSink.DungeonAutomapDataRequest -= this.EventSink_AutomapDataRequest;
			EventSink.DungeonAutomapDataReceived -= this.EventSink_AutomapDataReceived;
		}

		protected sealed override void OnUpdate(double totalSeconds, double frameSeconds)
		{
			this.SubMode?.Update(totalSeconds, frameSeconds);

			// The queued diff is replayed before the push below, so a diff replayed this frame is
			// shown in the same frame.
			this.UpdatePOV();
			if (this._MustUpdatePOV && this.View?.IsInitialized == true)
			{
				this._MustUpdatePOV = false;
				this.View?.UpdatePOV(this._Map, this.MyPosition);
			}

			DebugPovShowEntireMap(totalSeconds);
		}

		private void UpdatePOV()
		{
			// Clears the queue before replaying. The handler then resets the view's diffs, applies
			// this one and flags a POV refresh.
			if (this._QueuedMapDiff != null && this.View.IsInitialized)
			{
				var queued = this._QueuedMapDiff;
				this._QueuedMapDiff = null;
				this.EventSink_MapDiff(queued);
			}
		}

		#region Game State Machine

		internal void LoadSubmodeExplore()
		{
			this.SubMode = new SubmodeExplore(this);
		}

		#endregion

		#region Entity Movement

		/// <summary>
		/// Update our cached world clients and their serial
		/// </summary>
		/// <param name="move"></param>
		private void UpdateClientPosition(SerialWithPosition move)
		{
			// Serial.MinusOne marks no entity, so such moves are ignored.
			if (move.Serial == Serial.MinusOne)
			{
				return;
			}

			// Known serials are updated in place and new ones are appended, so this method never
			// adds a second entry for a serial.
			var find = (from d in this._ClientsOnThisMap where d.Serial == move.Serial select d).FirstOrDefault();
			if (find == null)
			{
				this._ClientsOnThisMap.Add(find = move);
			}
			else
			{
				find.Update(move);
			}

			// Only the party leader's position drives the view. It becomes MyPosition, flags a POV
			// refresh, and clears the automap secrets and position marker.
			if (move.Serial == CoreBusServices.Get<ClientState>(true).PartyLeaderSerial)
			{
				// No step sound for the first position, while the cache is null. Example: cached
				// (3,4) and new (3,5) plays a step, while (3,4) with only a new facing does not.
				if (this._CachedPosition != null && (find.Position.X != this._CachedPosition.X || find.Position.Y != this._CachedPosition.Y))
				{
					// Got a move, whether or not our facing changed
					CoreBusServices.Get<AudioService>(true).PlayRandomStep();
				}

				this._CachedPosition = find.Position;

				this._MustUpdatePOV = true;
				this.CurrentAutomapData?.ClearSecrets();
				this.CurrentAutomapData?.ClearMyPosition();
			}
		}
		#endregion

		#region Event Sink Handlers

		/// <summary>
		/// Before disconnecting, sends the current map's automap arrays to the server. Nothing is
		/// sent while CurrentAutomapData is null.
		/// </summary>
		private void EventSink_BeforeDisconnect()
		{
			var d = this.CurrentAutomapData;
			if (d != null)
			{
				CoreBusServices.Get<ClientPacketHandlers>(true).Send
				(
					new CmsgDungeonAutomapData().AddData(d.MapIndex, d.DataFloors, d.DataWallsNorth, d.DataWallsWest, d.DataWallsEast, d.DataWallsSouth).End()
				);
			}
		}

		private void EventSink_DungeonMap(SmsgDungeonMap p)
		{
			this.OnChangeMap(p);
		}

		private void OnChangeMap(SmsgDungeonMap p)
		{
			// Read before _MapIndex changes, so the transition effect plays on every map change
			// except the first entry.
			bool doEffect = this._MapIndex != -1;
			this._MapIndex = p.MapIndex;
			// _MapIndex already holds the new index here, so this clears secrets on the new map's
			// entry and creates that entry if it is missing.
			this.CurrentAutomapData?.ClearSecrets();
			this._Map = new QuarizaMap((byte)p.Width, (byte)p.Height, p.CompressedMapGeometry);
			// Cleared here. It is set again if the entity list below contains the party leader, or
			// if a new explore submode is loaded.
			this._MustUpdatePOV = false;
			this._ClientsOnThisMap.Clear();

			// Entities follow as a non-zero flag byte, a serial int and data read by the
			// SerialWithPosition constructor. A zero flag ends the list.
			while (p.Reader.ReadByte() != 0)
			{
				var temp = new SerialWithPosition((Serial)p.Reader.ReadInt(), p.Reader);
				this.UpdateClientPosition(temp);
			}

			// Entering a map always leaves the mode in explore, even during combat.
			if (!(this.SubMode is SubmodeExplore))
			{
				this.LoadSubmodeExplore();
			}

			if (doEffect)
			{
				this.View.DoChangeMapEffect(this._MapIndex, null);
			}
		}

		/// <summary>
		/// Handles other peoples' movement and ours
		/// </summary>
		/// <param name="move"></param>
		private void EventSink_DungeonMove(SerialWithPosition move)
		{
			// When this client or a party member moves, the portrait is dismissed and the view's
			// map diffs are reset before the position is recorded.
			if (move.Serial == this.MySerial || CoreBusServices.Get<ClientState>(true).PartyMembers.Contains(move.Serial))
			{
				this.View.DismissPortrait();
				this.View.ResetAllMapDiffs();
			}

			this.UpdateClientPosition(move);
		}

		/// <summary>
		/// Handles some monster moves and monster removals
		/// </summary>
		/// <param name="serial"></param>
		private void EventSink_DungeonRemoveEntity(Serial serial)
		{
			// Removes every entry with that serial. It then calls ClientOnly_RemoveItem with the
			// serial on each remaining entry that resolves to a player, skipping entries with no
			// player.
			this._ClientsOnThisMap.RemoveAll((d) => { return d.Serial == serial; });
			foreach (var d in this._ClientsOnThisMap)
			{
				var player = CoreBusServices.Get<ClientState>(false)?.GetPlayer(d.Serial);
				if (player == null)
				{
					continue;
				}

				player.ClientOnly_RemoveItem(serial);
			}
		}
		#endregion

		#region Battle
		private void EventSink_BattleState(bool isChampionBattle, BattleStateDataPlayer[] players, GenericMonster[] enemies)
		{
			// Only the first battle state switches to combat and forwards the data. While already
			// in combat, later states are not forwarded from here.
			if (!(this.SubMode is SubmodeCombat))
			{
				Tracer.Debug($"Combat begins on Map {this.CurrentMapIndex}, Position: {this.MyPosition}");
				this.SubMode = new SubmodeCombat(this);
				(this.SubMode as SubmodeCombat).EventSink_BattleState(isChampionBattle, players, enemies);
			}
		}

		private void EventSink_BattleEnd(EBattleEndType endType, bool challengeWin)
		{
			// A battle end outside combat is ignored. Otherwise a flavor message is picked by end
			// type and the mode returns to explore. For either challenge type, challengeWin alone
			// decides between the win and loss text.
			if (this.SubMode is SubmodeCombat)
			{
				switch (endType)
				{
					case EBattleEndType.Win:
						{
							this.View.AddMessageTyped(EMessageType.Flavor, "You won the battle!");
						}
						break;
					case EBattleEndType.Lose:
						{
							this.View.AddMessageTyped(EMessageType.Flavor, "You lost the battle!");
						}
						break;
					case EBattleEndType.Flee:
						{
							this.View.AddMessageTyped(EMessageType.Flavor, "You were able to flee!");
						}
						break;
					case EBattleEndType.ChallengeWinTeam0:
					case EBattleEndType.ChallengeWinTeam1:
						{
							if (challengeWin)
							{
								this.View.AddMessageTyped(EMessageType.Flavor, "You won the Challenge battle!");
							}
							else
							{
								this.View.AddMessageTyped(EMessageType.Flavor, "You lost the Challenge battle!");
							}
						}
						break;
					default:
						{
							this.View.AddMessageTyped(EMessageType.Flavor, "The battle ended strangely...");
						}
						break;
				}

				this.LoadSubmodeExplore();
			}
		}
		#endregion

		#region Dungeon Automapping

		private void EventSink_ShowSecrets(ushort secretType, ushort count, Tuple<byte, byte>[] tiles, Serial casterSerial)
		{
			this.CurrentAutomapData?.ReceiveSecrets(secretType, count, tiles, casterSerial);

			// The map window opens automatically only on non-hi-res views, and only for secrets
			// cast by this client.
			if (!this.View.IsHiRes && casterSerial == this.MySerial)
			{
				(((this.SubMode as SubmodeExplore)?.View) as UiViewDungeonExplore)?.ShowMapWindow();
			}
		}

		private void EventSink_MapDiff(SmsgDungeonMapDiff p)
		{
			// Before the view is ready, the diff is queued for UpdatePOV to replay. Otherwise all
			// earlier diffs are reset, so the view shows only the latest one.
			if (!this.View.IsInitialized)
			{
				this._QueuedMapDiff = p;
				return;
			}

			this.View.ResetAllMapDiffs();
			this.View.MapDiffs_Receive(p, this.MyPosition);
			this._MustUpdatePOV = true;
		}

		private void EventSink_AutomapStateChange(byte automapUpdateType)
		{
			// Only type 1 refreshes the automap from the map and MyPosition. Other values are
			// ignored.
			if (automapUpdateType == 1)
			{
				this.CurrentAutomapData?.Update(this._Map, this.MyPosition);
			}
		}

		private void EventSink_AutomapDataRequest(int index)
		{
			// A negative index or an unknown map sends nothing. Otherwise the stored arrays for
			// that map are sent.
			if (index >= 0)
			{
				var find =
				(
					from d in this._AutomapData
					where d.MapIndex == index
					select d
				).FirstOrDefault();

				if (find != null)
				{
					CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgDungeonAutomapData().AddData(find.MapIndex, find.DataFloors, find.DataWallsNorth, find.DataWallsWest, find.DataWallsEast, find.DataWallsSouth).End());
				}
			}
		}

		private void EventSink_AutomapDataReceived(int index, int uncompressedLength, byte[] compressed)
		{
			// Decompresses into a shared buffer of uncompressedLength bytes, which is disposed
			// when the using block ends. The new entry replaces any entry with the same index, so
			// this handler never leaves two entries for one map.
			using (var shared = new SharedBuffer("ModeDungeon.Automap Decompression Buffer", uncompressedLength, false))
			{
				Deflate.Decompress(compressed, uncompressedLength, shared.Buffer);

				var add = new AutomapData(index, shared.Buffer, uncompressedLength);
				this._AutomapData.RemoveAll((d) => { return d.MapIndex == index; });
				this._AutomapData.Add(add);
			}
		}
		#endregion

		/// <summary>
		/// A message that fails the sanity check is dropped silently. Otherwise the sanitized text
		/// is sent, not the original.
		/// </summary>
		internal void DungeonSendMessage(EMessageType msgType, string message, string whisperTarget)
		{
			if (!ChatSanity.IsChatMessageAcceptable(message, out string sanitizedMsg))
			{
				return;
			}

			CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgMessage(msgType, whisperTarget, sanitizedMsg));
		}

		/// <summary>
		/// Debug sweep state: whether the sweep is running, the tile and facing being shown, and
		/// the time of the last step.
		/// </summary>
		private bool _DebugPovEntireMap;
		private MapPoint _DebugPovEntireMapPosition;
		private double _DebugPovEntireMapLast;
		/// <summary>
		/// Advances the sweep. On one tile the facing turns North, East, South, West, then the
		/// sweep moves to the next X and wraps at 16 to the next row. Example: (15,2) facing West
		/// goes to (0,3) facing North. After row 15 it stops the sweep and returns null. The
		/// progress text is the tile index y*16+x over 255.
		/// </summary>
		private MapPoint MakeNextMapPoint()
		{
			switch (this._DebugPovEntireMapPosition.Facing)
			{
				case EDirection4.North:
					return new MapPoint(this._DebugPovEntireMapPosition.X, this._DebugPovEntireMapPosition.Y, 0, EDirection4.East);
				case EDirection4.East:
					return new MapPoint(this._DebugPovEntireMapPosition.X, this._DebugPovEntireMapPosition.Y, 0, EDirection4.South);
				case EDirection4.South:
					return new MapPoint(this._DebugPovEntireMapPosition.X, this._DebugPovEntireMapPosition.Y, 0, EDirection4.West);
				case EDirection4.West:
					var x = this._DebugPovEntireMapPosition.X + 1;
					var y = this._DebugPovEntireMapPosition.Y;
					// The sweep covers a 16 by 16 grid whatever _Map's size is.
					if (x >= 16)
					{
						x = 0;
						y += 1;
					}
					this.View.AddMessageTyped(EMessageType.Flavor, $"pov {((y * 16 + x) / 255f) * 100:0} percent complete");
					if (y >= 16)
					{
						this._DebugPovEntireMap = false;
						return null;
					}
					else
					{
						return new MapPoint(x, y, 0, EDirection4.North);
					}
				default:
					return this._DebugPovEntireMapPosition;
			}
		}

		/// <summary>
		/// In debug builds, D0 as matched by HandleKeyboardEvent toggles the sweep. Starting it
		/// shows (0,0) facing North. Stopping it leaves the last swept position as MyPosition.
		/// </summary>
		private void DebugPovShowEntireMap(double totalSeconds)
		{
			if (Platform.IsDebugBuild)
			{
				if (CoreBusServices.Get<IInput>(true).HandleKeyboardEvent(KeyboardEvent.Down, Keys.D0, false, false, true))
				{
					if (!this._DebugPovEntireMap)
					{
						this._DebugPovEntireMap = true;
						this._DebugPovEntireMapLast = totalSeconds;
						this._DebugPovEntireMapPosition = new MapPoint(0, 0, 0, EDirection4.North);
						this._MustUpdatePOV = true;
						this._CachedPosition = this._DebugPovEntireMapPosition;
					}
					else
					{
						this._DebugPovEntireMap = false;
					}
				}
			}

			// Adding 0.03 rather than resetting to totalSeconds keeps the cadence. After a 0.1 s
			// stall, following frames each take one step until the timer catches up.
			if (this._DebugPovEntireMap && totalSeconds >= this._DebugPovEntireMapLast + 0.03)
			{
				this._DebugPovEntireMapLast += 0.03;

				var nextMapPoint = this.MakeNextMapPoint();
				// Null means the sweep has ended. MyPosition stays at the last swept point until
				// the leader moves.
				if (nextMapPoint == null)
				{
					return;
				}
				this._DebugPovEntireMapPosition = nextMapPoint;
				this._MustUpdatePOV = true;
				this._CachedPosition = this._DebugPovEntireMapPosition;
			}
		}
	}
}
