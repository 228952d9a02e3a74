/*
 * A tavern chat player list that colors names by class, marks where each player is, and pops up a
 * character sheet beside the list for the hovered entry. Entry keys are player serials cast to
 * int.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.Social.TavernChat
{
    internal class UiTavernListPlayers : UiListText
    {
        private Core.UI.AControl _SpawnedFace = null;
        internal override bool HandlesMouseInput { get { return true; } }

        internal UiTavernListPlayers(int width, int height, Color? edgeHue = null)
            : base(width, height, false, edgeHue, true)
        {
            _InternalList.MaxItemCount = 200;
            OptionHighlightEntriesOnMouseOver = true;
        }

        protected override void OnOverEntry(int entryKey, Rectangle area)
        {
            // Hovering the same entry again does nothing, so the popup is not rebuilt while the
            // mouse stays on one entry.
            if (OverEntryKey == entryKey) return;
            base.OnOverEntry(entryKey, area);

            // Only one popup exists at a time, so the old sheet is disposed before the hovered
            // player is looked up by OverEntryKey.
            _SpawnedFace?.Dispose();
            _SpawnedFace = null;

            GenericPlayer player = CoreBusServices.Get<ClientState>().GetPlayer((Serial)OverEntryKey);
            if (player != null)
            {
                // The sheet is 111 pixels wide, so X - 112 places it just left of the list, on a
                // layer above the default.
                _SpawnedFace = UserInterface.ChildAdd(X - 112, 3, new UiTavernCharacterSheet(player));
                _SpawnedFace.Layer = Core.UI.UILayer.OverDefault;
            }
        }

        private readonly List<Serial> _EntriesWithoutPlayerObjects = new List<Serial>();
        internal void AddEntry(GenericPlayer player, bool isTavernList = true)
        {
            if (player == null)
                return;

            // Players that are not YsPlayer fall back to the None class color.
            Color classColor = Colors.GetColorFromClassDark((player as YsPlayer)?.Class ?? ECharacterClass.None);

            // Outside the tavern list the name is added in class color, with no AFK, mode or icon
            // handling.
            if (!isTavernList)
            {
                AddEntryHued(player.Name, classColor, (int)player.Serial);
                return;
            }

            Serial clientSerial = CoreBusServices.Get<ClientState>().PlayerSerial;
            // AFK players are removed from the list, except the local player, who stays listed.
            if (player.IsAfk && player.Serial != clientSerial)
            {
                _EntriesWithoutPlayerObjects.RemoveAll(d => d == player.Serial);
                _InternalList.RemoveEntry((int)player.Serial);
                return;
            }

            UiListTextIcon iconGameID = UiListTextIcon.GetIconByGameID(player);
            int entryID = 0;

            switch (player.GameMode)
            {
                // The enum's default value removes the entry. InTavern shows the class-colored
                // name, and any other mode shows an italic grey name; both get the game icon.
                case default(EGameMode):
                    _EntriesWithoutPlayerObjects.RemoveAll(d => d == player.Serial);
                    _InternalList.RemoveEntry((int)player.Serial);
                    return;
                case EGameMode.InTavern:
                    entryID = AddEntryHued(player.Name, classColor, (int)player.Serial);
                    _InternalList.AddIcon(entryID, iconGameID);
                    break;
                default:
                    entryID = AddEntryHued("<i>" + player.Name + "</i>", Colors.GreyMedium, (int)player.Serial);
                    _InternalList.AddIcon(entryID, iconGameID);
                    break;
            }
        }
    }
}
