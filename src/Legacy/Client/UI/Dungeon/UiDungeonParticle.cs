/*
 * Plays a one-shot texture sequence centred on an anchor control, shifted by the animation's own X
 * and Y offset.
 */
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.OriginalGame;
using BELRIRA.Legacy.Client.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
    internal class UiDungeonParticle : UiTextureSequence
    {
        internal static void Create(AControl anchor, QuarizaAnimationData animData)
        {
            if (anchor == null)
                return;

            // Added to the top-level UserInterface using the anchor's screen position, not as the
            // anchor's child, and advanced every 6 game frames without repeating. A null anchor is
            // ignored.
            CoreBusServices.Get<UserInterface>(true).ChildAdd<UiDungeonParticle>(anchor.ScreenX + (anchor.Width / 2) + animData.X, anchor.ScreenY + (anchor.Height / 2) + animData.Y, new UiDungeonParticle(animData, 6, false));
        }

        private UiDungeonParticle(QuarizaAnimationData sequenceData, int gameFramesPerFrame = 8, bool repeat = true) : base(sequenceData, gameFramesPerFrame, repeat) {}
    }
}
