/*
 * Runs the dungeon exploration submode, connecting server-driven events to the explore view and
 * user actions back out. The constructor builds the view and adds it to the UI. Initialize starts
 * map music, subscribes handlers to EventSink, and gives the view its trash and move callbacks.
 * While active, incoming events update party tiles, request boxes, loot, portraits and messages.
 * Button clicks and moves either send packets or raise further EventSink events. Update polls
 * ClientState each frame, and Dispose removes the same handlers and tears the view down.
 */
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Assets;
using BELRIRA.Core.Data.ContextMenus;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Maps.Yserbius;
using BELRIRA.Packets.Dungeon;

namespace BELRIRA.Legacy.Client.Modes.Dungeon
{
    internal class SubmodeExplore : ADungeonSubmode
    {
        /// <summary>
        /// Kept as the concrete explore view so the Explore_ methods are reachable; View exposes it
        /// as the base type.
        /// </summary>
        private UiViewDungeonExplore _View;
        internal override UiViewDungeon View { get { return _View; } }


        internal SubmodeExplore(ModeDungeon parent)
            : base(parent)
        {
            // The view exists from construction, before Initialize; chat typed into it is routed
            // to the parent mode's DungeonSendMessage.
            _View = CoreBusServices.Get<UserInterface>(true).ChildAdd(
                new UiViewDungeonExplore(new UI.Social.UiTextEntryChat.SendMessageHandler(parent.DungeonSendMessage))
            );
        }

        internal override void Initialize()
        {
            // The explore music is chosen by the current map index.
            CoreBusServices.Get<AudioService>(true).PlayExplore(Mode.CurrentMapIndex);

            // Each subscription here has a matching removal in Dispose, so the two lists must
            // change together or a handler stays attached after the submode is gone.
            EventSink.DungeonMoveDeny += EventSink_DungeonMoveDeny;
            EventSink.ItemPickUpAck += EventSink_ItemPickUpAck;
            EventSink.ItemDropAck += EventSink_ItemDropAck;
            EventSink.Skill += EventSink_Skill;

            EventSink.PartySendRequest += EventSink_PartySendRequest;
            EventSink.PartyReceiveRequest += EventSink_PartyReceiveRequest;
            EventSink.PartyUpdate += EventSink_PartyUpdate;
            EventSink.DungeonShowLoot += EventSink_ShowLoot;

            EventSink.ShowContextMenu += EventSink_ShowContextMenu;
            EventSink.DungeonPortrait += EventSink_Portrait;
            EventSink.TargetCancelled += EventSink_TargetCancelled;
            EventSink.OnMobileUpdated += EventSink_OnMobileUpdated;
            EventSink.DungeonExploreFloatingText += EventSink_FloatingText;
            EventSink.ChallengeSendRequest += EventSink_ChallengeSendRequest;
            EventSink.ChallengeReceiveRequest += EventSink_ChallengeReceiveRequest;

            // These callbacks are how view controls reach back into this submode for trashing an
            // item and moving.
            _View.Explore_LoadControls(DoTrashItem, OnMoveRequest);
            // Party tiles start from the party already known to ClientState; PartyUpdate and
            // OnMobileUpdated refresh them afterwards.
            _View.Explore_UpdatePartyTiles(CoreBusServices.Get<ClientState>(true).PartyMembers);

            // The help bit is set as soon as the prompt is shown, so it appears only while the bit
            // is clear; the first visit also turns dungeon chat modal off.
            if ((Settings.HelpPrompts & HelpPromptBit.DungeonExplore) == HelpPromptBit.None)
            {
                Settings.HelpPrompts |= HelpPromptBit.DungeonExplore;
                Settings.DungeonChatModal = false;
                _View.AddMessageTyped(EMessageType.ManaRestore_Purple, AutoLocalizeNumbers.Localize(24));
            }
        }

        internal override void Dispose()
        {
            EventSink.DungeonMoveDeny -= EventSink_DungeonMoveDeny;
            EventSink.ItemPickUpAck -= EventSink_ItemPickUpAck;
            EventSink.ItemDropAck -= EventSink_ItemDropAck;
            EventSink.Skill -= EventSink_Skill;

            EventSink.PartySendRequest -= EventSink_PartySendRequest;
            EventSink.PartyReceiveRequest -= EventSink_PartyReceiveRequest;
            EventSink.PartyUpdate -= EventSink_PartyUpdate;
            EventSink.DungeonShowLoot -= EventSink_ShowLoot;

            EventSink.ShowContextMenu -= EventSink_ShowContextMenu;
            EventSink.DungeonPortrait -= EventSink_Portrait;
            EventSink.TargetCancelled -= EventSink_TargetCancelled;
            EventSink.OnMobileUpdated -= EventSink_OnMobileUpdated;
            EventSink.DungeonExploreFloatingText -= EventSink_FloatingText;
            EventSink.ChallengeSendRequest -= EventSink_ChallengeSendRequest;
            EventSink.ChallengeReceiveRequest -= EventSink_ChallengeReceiveRequest;

            // Open request boxes are closed before the controls and the view are disposed.
            _View.Explore_ClosePartyRequest();
            _View.Explore_DisposeControls();
            _View.Dispose();
        }

        private void EventSink_DungeonMoveDeny(ushort denyReason)
        {
            CoreBusServices.Get<AudioService>(true).PlaySoundEffect(ELegacySound.Move_Blocked);

            View.AddMessageTyped(EMessageType.Flavor, "Your attempt to move was blocked.");
        }

        /// <summary>
        /// Only a Failure response is reported; an item unknown to ClientState is named "that
        /// item".
        /// </summary>
        private void EventSink_ItemPickUpAck(Serial serial, EItemPickupResponse response, int amount)
        {
            if (response == EItemPickupResponse.Failure)
            {
                GenericItem item = CoreBusServices.Get<ClientState>(true).GetItem(serial);
                string itemName = item != null ? item.Name : "that item";
                View.AddMessageTyped(EMessageType.Flavor, "You can't pick up " + itemName + ".");
            }
        }

        private void EventSink_ItemDropAck(Serial serial, EItemPickupResponse response)
        {
            // Only a Trashed response produces a message; other drop responses stay silent.
            if (response == EItemPickupResponse.Trashed)
            {
                View.AddMessageTyped(EMessageType.Flavor, "You threw away an item.");
            }
        }

        private void EventSink_Skill(int skillID, bool isSpell, bool isHelp)
        {
            string tooltip;
            ETypeOfTarget targetType;

            // The check runs even for help because it also supplies the tooltip, so help text is
            // shown whether or not the skill can be used.
            bool canWeCast = CoreBusServices.Get<ClientState>(true).GetPlayer().ClientOnly_CanUseSkill(skillID, isSpell, false, out targetType, out tooltip);

            if (isHelp)
            {
                View.AddMessageTyped(EMessageType.Flavor, tooltip);
                return;
            }

            if (!canWeCast)
                return;

            // Self and AllyAll skills are sent immediately with Serial.MinusOne in the target
            // slot. AllyOne parks the skill in ClientState until a player is picked, and every
            // other target type reports an error.
            switch (targetType)
            {
                case ETypeOfTarget.Self:
                case ETypeOfTarget.AllyAll:
                    CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgDungeonUseSkill(skillID, isSpell, Serial.MinusOne));
                    break;

                case ETypeOfTarget.AllyOne:
                    View.AddMessageTyped(EMessageType.Flavor, "Select target player or [Esc] to cancel...");
                    CoreBusServices.Get<ClientState>(true).AddTargetSkillAlly(skillID, isSpell);
                    break;

                default:
                    View.AddMessageTyped(EMessageType.Flavor, "You are unsure how to cast that. [Error]");
                    break;
            }
        }

        private void EventSink_ShowContextMenu(ContextMenu menu)
        {
            View.ShowContextMenu(menu);
        }

        private void EventSink_ShowLoot(ELootType lootType)
        {
            // A None loot type opens no window.
            if (lootType == ELootType.None)
                return;

            _View.Explore_ShowLootWindow(lootType);
        }

        private void EventSink_Portrait(SmsgDungeonPortrait p)
        {
            // Only the appearance from the packet is used; the serial is Zero and the last two
            // arguments are null.
            View.ShowPortrait(Serial.Zero, p.Appearance, null, null);
        }

        private void EventSink_TargetCancelled()
        {

        }

        private void EventSink_OnMobileUpdated(GenericPlayer player)
        {
            _View.Explore_UpdatePartyTileSingle(player);
        }

        private void EventSink_FloatingText(SmsgDungeonExploreFloatingText p)
        {
            _View.Explore_ShowFloatingText(p);
        }

        private void EventSink_PartySendRequest(Serial serial)
        {
            if (!serial.IsValid)
                return;

            // The waiting box's cancel button raises this same event with Serial.MinusOne.
            _View.Explore_ShowPartyJoinWaiting(BtnPartyRequestCancel_OnClick);
        }

        private void EventSink_PartyReceiveRequest(Serial serial)
        {
            // Any open request box is closed first, so a new request replaces it and an invalid
            // serial just clears it.
            _View.Explore_ClosePartyRequest();

            if (!serial.IsValid)
                return;

            // When the requester isn't known to ClientState, a localized fallback name is used.
            string requesterName = CoreBusServices.Get<ClientState>(true).GetPlayer(serial)?.Name ?? AutoLocalizeNumbers.Localize(208);

            _View.Explore_ShowPartyRequest(requesterName, BtnPartyRequestAccept_OnClick, BtnPartyRequestDeny_OnClick);
        }

        private void EventSink_PartyUpdate(int count, Serial[] members)
        {
            // A party change closes any pending request box, then redraws the tiles from the
            // member list.
            _View.Explore_ClosePartyRequest();

            _View.Explore_UpdatePartyTiles(members);
        }

        private void EventSink_ChallengeSendRequest(Serial serial)
        {
            // Cancelling from this waiting box sends a challenge request with Serial.MinusOne.
            _View.Explore_ShowChallengeWaiting(BtnChallengeCancel_OnClick);
        }

        private void EventSink_ChallengeReceiveRequest(Serial serial)
        {
            // As with party requests, any open challenge box is closed before an invalid serial
            // returns.
            _View.Explore_CloseChallengeRequest();

            if (!serial.IsValid)
                return;

            string requesterName = CoreBusServices.Get<ClientState>(true).GetPlayer(serial)?.Name ?? AutoLocalizeNumbers.Localize(208);

            _View.Explore_ShowChallengeRequest(requesterName, BtnChallengeAccept_OnClick, BtnChallengeDeny_OnClick);
        }

        private void OnMoveRequest(EMoveActionType moveAction)
        {
            // The helper gets the current facing and the action and calls back one of the two
            // senders with a direction. Nothing moves locally: the server answers, and a refusal
            // arrives as DungeonMoveDeny.
            QuarizaMoveHelper.DoMoveActionCallback(
                Mode.MyPosition.Facing,
                moveAction,
                SendMoveRequestPacket,
                SendFacingPacket
            );
        }

        private void SendMoveRequestPacket(BELRIRA.Assets.Maps.EDirection4 direction)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgDungeonMove(direction));
        }

        private void SendFacingPacket(BELRIRA.Assets.Maps.EDirection4 direction)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgDungeonFacing(direction));
        }

        private void BtnPartyRequestCancel_OnClick(AMsgbox msgbox)
        {
            // Party buttons go through EventSink, while the challenge buttons below send packets
            // directly.
            EventSink.InvokePartySendRequest(Serial.MinusOne);
        }

        private void BtnPartyRequestAccept_OnClick(AMsgbox msgbox)
        {
            EventSink.InvokePartySendResponse(true);
        }

        private void BtnPartyRequestDeny_OnClick(AMsgbox msgbox)
        {
            EventSink.InvokePartySendResponse(false);
        }

        private void BtnChallengeCancel_OnClick(AMsgbox msgbox)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgChallengeRequest(Serial.MinusOne));
        }

        private void BtnChallengeAccept_OnClick(AMsgbox msgbox)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgChallengeResponse(true));
        }

        private void BtnChallengeDeny_OnClick(AMsgbox msgbox)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgChallengeResponse(false));
        }

        internal override void Update(double totalSeconds, double frameSeconds)
        {
            ClientState clientState = CoreBusServices.Get<ClientState>(true);

            // A dead player gets the target cleared and equipment refreshed, and only chat keys
            // are handled; carrying, trash and movement input are skipped for that frame.
            if (CoreBusServices.Get<ClientState>(true).GetPlayer().IsDead)
            {
                clientState.ClearTarget();
                _View.Explore_UpdateEquipment(clientState.GetPlayer());
                _View.Explore_DoKeyboardInput_Chat();
                return;
            }

            // The trash popup is re-evaluated every frame, so it is visible exactly while
            // ClientState holds a picked-up item.
            if (clientState.PickedUpItem != null)
            {
                _View.Explore_UpdateCarryingItem(clientState.GetPlayer(), clientState.PickedUpItem);
                _View.ShowTrashPopup();
            }
            else
            {
                _View.HideTrashPopup();
            }

            _View.Explore_UpdateEquipment(clientState.GetPlayer());
            _View.Explore_UpdatePovPortrait();
            // Keyboard input is processed last, after the view has been refreshed for this frame.
            _View.Explore_DoKeyboardInput(clientState);
        }

        private void DoTrashItem()
        {
            // The drop is raised with Serial.MinusOne and 0 through EventSink; a Trashed
            // ItemDropAck later produces the "threw away" message.
            EventSink.InvokeItemDrop(Serial.MinusOne, 0);
        }
    }
}
