/*
 * A hover card for a player: a gold bevelled frame with the face at the top and an identity line
 * in a second frame below, sized to its content.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Social
{
    internal class UiTavernCharacterSheet : Frame
    {
        internal override bool HandlesMouseInput { get { return true; } }

        internal UiTavernCharacterSheet(Entities.GenericPlayer player)
            : base(111, 130)
        {
            BevelAmount = 129;
            HueEdge = HueFill = Colors.CharSheetGold;
            BuildControls(player);
        }

        private void BuildControls(Entities.GenericPlayer m)
        {
            int faceHeight = Settings.IsHiResMode ? 82 : 68;
            // Existing children are cleared first, so a rebuild does not stack controls.
            ChildrenClear();

            UiCtors.CreateFrameBevel(this, 24, 3, 64, faceHeight + 2, HueFill, HueFill);
            ChildLast.ChildAdd(1, 1, new FaceRenderers.UiFaceRenderer(62, faceHeight)).ChangeAppearance(m);

            int frameHeight = Settings.IsHiResMode ? 72 : 54;
            UiCtors.CreateFrameBevel(this, 2, ChildLast.Bottom + 2, Width - 4, frameHeight, HueFill, HueFill, 130);

            string colorBlack = Colors.GetHexFromColor(Colors.Blackish);
            // The line sits 4 pixels lower when the player has no guild title.
            ChildLast.ChildAdd(0, 4 + (string.IsNullOrEmpty(m.GuildFullTitle) ? 4 : 0),
                new Label(ChildLast.Width, 12, "<center style='color: #" + colorBlack + ";'>" + m.ClientOnly_GetIdentityString()));

            // The final height follows the content. In low-res the face frame ends at 73 and the
            // text frame at 129, giving 131; in hi-res the height is 163.
            Height = ChildLast.Bottom + 2;
        }
    }
}
