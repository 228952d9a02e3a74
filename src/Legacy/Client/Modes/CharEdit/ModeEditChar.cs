/*
 * Edit mode for an existing character, opened with the server's entry packet, which carries the
 * level-up flag and the attribute caps. OnInitialize subscribes to the vendor and bank-expansion
 * replies and requests the vendor container. It then copies the player's stats, appearance, spells
 * and skills into the base fields before calling the base to build the view. OnDone sends an
 * update only when something changed, then always moves the client to the street.
 */
using BELRIRA.Core;
using BELRIRA.Core.Utilities;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Modes;
using BELRIRA.Assets;
using BELRIRA.Packets;
using BELRIRA.Packets.Entities;
using BELRIRA.Packets.Gallery;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;

using static BELRIRA.Core.UI.Controls.Msgbox;

namespace BELRIRA.Legacy.Client.Modes.CharEdit
{
	internal class ModeEditChar : AModeCharEdit
	{
		#region Fields

		private readonly bool _IsLevelUp;

		/// <summary>
		/// Set from the vendor container reply when the vendor serial is zero; it stays null until
		/// then.
		/// </summary>
		internal GenericItem VendorContainer;

		#endregion

		internal ModeEditChar(int gameID, SmsgKeepEnter p) : base(gameID, false)
		{
			this._IsLevelUp = p.IsLevelUp;

			this.StrengthMax = p.StrengthMax;
			this.DefenseMax = p.DefenseMax;
			this.AgilityMax = p.AgilityMax;
			this.InitiativeMax = p.InitiativeMax;
		}

		protected sealed override void OnInitialize()
		{
			EventSink.VendorContainerAck += this.EventSink_VendorContainer;
			// Registered with this mode as owner, so OnDispose can drop it with a single
			// Unregister call.
			CoreBusServices.Get<ClientPacketHandlers>().Register<SmsgBankExpandRequest>(this, 137, this.ReceiveBankExpandResponse);

			// Requests with a zero vendor serial, which is the only vendor serial the reply
			// handler accepts.
			CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgVendorContainerReq(Serial.Zero));

			// The player must be a YsPlayer; otherwise the cast yields null and the reads below
			// throw.
			var localUo = (this.GetPlayer() as YsPlayer);

			this.Level = localUo.Level;
			this.Gold = localUo.Gold;
			this.Experience = localUo.Experience;
			this.ExpAtNextLevel = localUo.ExpAtNextLevel;

			this.IdentityName = localUo.Name;
			this.IdentityEpithet = EscapeHtml.DoReplaceEscapedCharacters(localUo.Epithet);
			this.IdentityRace = localUo.Race;
			this.IdentityClass = localUo.Class;
			this.IdentityAlignment = localUo.Alignment;

			this.AttributeStrength = localUo.Strength;
			this.AttributeDefense = localUo.Defense;
			this.AttributeAgility = localUo.Agility;
			this.AttributeInitiative = localUo.Initiative;
			this.AttributeDexterity = localUo.Dexterity;
			this.AttributeHealth = localUo.HealthMax;
			this.AttributeMana = localUo.ManaMax;
			this.AttributePoints = localUo.AttributePoints;
			this.AttributePointsSpent = 0;

			// Copies slots 0 to 6; slots 7 and 8 keep their default of zero.
			for (byte i = 0; i < 7; ++i)
			{
				this.Appearance[i] = (byte)localUo.Appearance[i];
			}

			this.SpellPoints = localUo.SpellPoints;
			this.SpellPointsSpent = 0;

			// Only spells above level zero are listed, so list position differs from spell index;
			// with levels at 3 and 10 only, the list holds two entries with Index 3 and 10.
			for (byte i = 0; i < 24; i++)
			{
				if (localUo.GetSpellLevelOneIndexed(i) > 0)
				{
					this.Spells.Add(new PointAllocation(i, localUo.GetSpellLevelOneIndexed(i)));
				}
			}

			this.SkillPoints = localUo.SkillPoints;
			this.SkillPointsSpent = 0;

			for (byte i = 0; i < 24; i++)
			{
				if (localUo.GetSkillLevelOneIndexed(i) > 0)
				{
					this.Skills.Add(new PointAllocation(i, localUo.GetSkillLevelOneIndexed(i)));
				}
			}

			// The base runs after the fields are filled, so the view it creates starts from the
			// player's values.
			base.OnInitialize();

			if (this._IsLevelUp)
			{
				CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Stinger_LevelUp);
				// Shown after the base call, because the view and music are set up there.
				Show(string.Format("You have reached level {0}!", (object)this.Level));
			}

			// Sent after the view exists, because the reply handler writes to View.
			CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgBankExpandRequest(false));
		}

		protected sealed override void OnDispose()
		{
			EventSink.VendorContainerAck -= this.EventSink_VendorContainer;

			CoreBusServices.Get<ClientPacketHandlers>().Unregister(this);

			base.OnDispose();
		}

		private void EventSink_VendorContainer(Serial vendorSerial, Serial vendorSellingSerial)
		{
			if (vendorSerial == Serial.Zero)
			{
				this.VendorContainer = CoreBusServices.Get<ClientState>().GetItem(vendorSellingSerial);
			}
		}

		private void ReceiveBankExpandResponse(SmsgBankExpandRequest packet)
		{
			this.Gold = packet.Gold;
			this.View.UpdateGoldLabel(this.Gold);
			this.View.ShowExpandBankButton(packet.NextBankExpandCost, true);
		}

		protected override void OnDone()
		{
			// An epithet change, an appearance change or any spent points each trigger the update.
			bool doUpdate = this.GetPlayer().Epithet != this.IdentityEpithet;
			doUpdate |= (this.GetPlayer() as YsPlayer).IsAppearanceChanged(this.Appearance);

			doUpdate |= (this.AttributePointsSpent > 0 || this.SkillPointsSpent > 0 || this.SpellPointsSpent > 0);

			if (doUpdate)
			{
				CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgKeepUpdate(this.IdentityEpithet, this.Appearance, this.AttributePointAllocations, this.Spells, this.Skills));
			}

			// Sent whether or not an update went out, followed by the local move-to-street event.
			CoreBusServices.Get<ClientPacketHandlers>().Send(new CmsgChangeLocation(EGameMode.InStreet));
			EventSink.InvokeMoveToStreet();
		}
	}
}
