/*
 * Shows a dungeon character sheet window for a player, in one of two layouts chosen at
 * construction by the hi-res flag. BuildControls clears every child and rebuilds it from the
 * player's current values. It runs in the constructor and again each time the low-res page
 * switches between face and stats. Closing always goes through Dispose, from the close button or
 * the Escape key, which notifies the owner through the callback and plays the close sound;
 * Initialize plays the open sound. Only a YsPlayer gets content; any other mobile leaves an empty
 * frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Input;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.FaceRenderers;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
    internal class UiDungeonCharacterSheet : Frame
    {
        /// <summary>
        /// Pages of the low-res layout only; the hi-res branch of BuildControls never reads the
        /// page.
        /// </summary>
        private enum CharSheetPage
        {
            Face,
            Stats,
        }
        
        internal override bool HandlesMouseInput => true;
        
        private readonly GenericPlayer _Mobile;
        private readonly Action<AControl> _OnClose;
        /// <summary>
        /// Fixed for the window's life; it picks the size, the frame style and the whole control
        /// layout.
        /// </summary>
        private readonly bool _IsHiRes;

        /// <summary>
        /// Starts at Face, is changed only by ChangePageButton_OnClick, and is read by
        /// BuildControls and GetNextPageCaption.
        /// </summary>
        private CharSheetPage _Page;
        /// <summary>
        /// Assigned only when the low-res face page is built; the hi-res face renderer is not kept
        /// here.
        /// </summary>
        private UiFaceRenderer _Face;

        internal UiDungeonCharacterSheet(GenericPlayer m, Action<AControl> onClose, bool isHiRes) : base(0, 0)
        {
            Layer = UILayer.OverDefault;
            _Mobile = m;
            _OnClose = onClose;
            _IsHiRes = isHiRes;
            _Page = CharSheetPage.Face;

            // Width and Height must be set before BuildControls, because child positions and sizes
            // are computed from them.
            if (_IsHiRes)
            {
                Width = 172;
                Height = 218;
            }
            else
            {
                Width = 127;
                Height = 142;
            }
            
            BuildControls();
        }

        internal override void Initialize()
        {
            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Sheet_Open);
            base.Initialize();
        }

        internal override void Dispose()
        {
            // Dispose can be reached from both the close button and Escape, so this guard keeps
            // the callback and close sound from firing twice.
            if (IsDisposed)
            {
                return;
            }

            // The owner is told before base.Dispose runs, so it receives the sheet while it is
            // still undisposed.
            _OnClose?.Invoke(this);
            CoreBusServices.Get<AudioService>().PlaySoundEffect(ELegacySound.UI_Sheet_Close);
            
            base.Dispose();
        }

        private void BuildControls()
        {
            // Without this, each page switch would stack new controls over the old ones.
            ChildrenClear();

            if (!(_Mobile is YsPlayer player))
            {
                return;
            }

            if (_IsHiRes)
            {
                ChildAdd(0, 0, new Icon(BelriraTexture.FromFile("Common/Textures/DungeonUI/win-172-218.png", null)));

                var tex = BelriraTexture.FromFile("Common/Textures/ui.png");
                ChildAdd(0, 4, new Label(Width, 12, $"<center><font style='font: large; color: #ddd;'>Character Sheet").SetDrawTextShadow(true));
                ChildAdd(Width - 13,2, new IconInput(tex.GetNamedLocalTexture("btn-close"), CloseButton_OnClick).SetTextures(tex.GetNamedLocalTexture("btn-close-up"), tex.GetNamedLocalTexture("btn-close-dn")));
            }
            else
            {
                // The low-res layout has no background texture and instead draws its own bevelled
                // frame in the gold colour.
                BevelAmount = 129;
                HueEdge = Colors.CharSheetGold;
                HueFill = Colors.CharSheetGold;
            }
            
            if (_IsHiRes)
            {
                // Centres the face frame: (172 - 58) / 2 = 57. ChildLast is that new bevel, and
                // the renderer inside is inset 1 pixel, giving 56 by 74.
                UiCtors.CreateFrameBevel(this, (Width - 58) / 2, 21, 58, 76, Colors.Grey48, Color.Transparent, -1); //face
                ChildLast.ChildAdd(1, 1,
                    new UiFaceRenderer((ushort)(ChildLast.Width - 2), (ushort) (ChildLast.Height - 2), true))
                    .ChangeAppearance(player);

                ChildAdd(4, 20, new UiBuffIconList(_Mobile, 5, 2, new Point(115, 0), 14, 16, 17, 19));
                UiCtors.CreateFrameBevel(this, 20, 103, Width - 40,  86, Colors.Grey48, Colors.GreyLight, -1);
                var text = $"<center><span style='font: olddefault; color: #{Colors.GetHexFromColor(Colors.Blackish, 1f)};'>" +
                           player.ClientOnly_GetIdentityString();
                
                // The identity label sits at y 10 with no guild title and moves up to y 6 when the
                // player has one.
                ChildLast.ChildAdd(0, String.IsNullOrEmpty(player.GuildFullTitle) ? 10 : 6, new Label(ChildLast.Width, 12, text));

                // Gold, experience and the Achievements button appear only when the sheet shows
                // the local player.
                if (player.Serial == CoreBusServices.Get<ClientState>().PlayerSerial)
                {
                    ChildLast.ChildAdd(18, 58, new Label(64, 60, "<left style='font: olddefault; color: #222;'>Gold<br/>Exp this lvl<br/>Next lvl at"));
                    ChildLast.ChildAdd(48, 58, new Label(64, 60, $"<right style='font: olddefault; color: #222;'>{player.Gold}<br/>{player.Experience}<br/>{player.ExpAtNextLevel}"));

                    UiCtors.CreateButtonFancyHiRes(this, 4, Height - 19, "Achievements", Colors.BlueLight, BtnAchievements_OnClick, true);
                }
            }
            else
            {
                // The text colour hex is computed once and reused by every label on both low-res
                // pages.
                var sb = Colors.GetHexFromColor(Colors.Blackish, 1f);
                
                if (_Page == CharSheetPage.Face)
                {
                    UiCtors.CreateFrameBevel(this, 32, 3, 64,  70, Colors.CharSheetGold, Colors.CharSheetGold, -1); //face
                    _Face = ChildLast.ChildAdd(1, 1,
                        new UiFaceRenderer(62, 68, true));
                    _Face.ChangeAppearance(player);

                    UiCtors.CreateFrameBevel(this, 10, 74, Width - 20,  54, Colors.CharSheetGold, Colors.CharSheetGold, 130);
                    string text = $"<center style='color: #{sb};'>" +
                               player.ClientOnly_GetIdentityString();

                    // Same guild-title shift as the hi-res layout: y is 8 without a title and 4
                    // with one.
                    ChildLast.ChildAdd(0,4 + (String.IsNullOrEmpty(player.GuildFullTitle) ? 4 : 0), new Label(ChildLast.Width, 12, text));
                    ChildAdd(4,4, new UiBuffIconList(_Mobile, 5, 2, new Point(93, 0), 12, 12, 14, 14));
                }
                else if (_Page == CharSheetPage.Stats)
                {
                    // ChildLast is the brown panel, and the next bevel is added inside it, so
                    // ChildLast.ChildLast is the inner gold box. The three labels at x 4, 56 and
                    // 76 form name, total and signed-bonus columns.
                    UiCtors.CreateFrameBevel(this, 6, 14, Width - 12,  102, Colors.SkillSheetBrownDark, Colors.SkillSheetBrownDark, -1);
                    UiCtors.CreateFrameBevel(ChildLast, 3, 3, Width - 18,  46, Colors.CharSheetGold, Colors.CharSheetGold, 129);
                    
                    ChildLast.ChildLast.ChildAdd(4, 4,
                        new Label(64, 60, $"<left style='color: #{sb};'>Strength<br/>Defense<br/>Agility<br/>Initiative<br/>Dexterity"));
                    ChildLast.ChildLast.ChildAdd(56, 4,
                        new Label(20, 60, $"<right style='color: #{sb};'>{(player.StrengthTotal)}<br/>{(player.DefenseTotal)}<br/>{(player.AgilityTotal)}<br/>{(player.InitiativeTotal)}<br/>{(player.DexterityTotal)}<br/>"));
                    ChildLast.ChildLast.ChildAdd(76, 4,
                        new Label(30, 60,$"<right style='color: #{sb};'>({ValueWithSign(player.StrengthBonus)})<br/>({ValueWithSign(player.DefenseBonus)})<br/>({ValueWithSign(player.AgilityBonus)})<br/>({ValueWithSign(player.InitiativeBonus)})<br/>({ValueWithSign(player.DexterityBonus)})<br/>"));

                    //second
                    UiCtors.CreateFrameBevel(ChildLast, 3, 52, 
                        Width - 18, 
                        46, Colors.CharSheetGold, Colors.CharSheetGold, 129);
                    // The second bevel was added to the brown panel, so ChildLast is still that
                    // panel and ChildLast.ChildLast is now the lower gold box at y 52.
                    ChildLast.ChildLast.ChildAdd(4, 4,
                        new Label(48, 60, $"<left style='color: #{sb};'>Health<br/>Mana<br/>Gold<br/>Exp<br/>Next Lvl"));
                    ChildLast.ChildLast.ChildAdd(42, 4,
                        new Label(64, 60, $"<right style='color: #{sb};'>{player.HealthCurrent}/{player.HealthMax}<br/>{player.ManaCurrent}/{player.ManaMax}<br/>{player.Gold}<br/>{player.Experience}<br/>{player.ExpAtNextLevel}"));
                }

                // Only the local player's sheet gets the page button; other players' sheets stay
                // on the face page.
                if (_Mobile.Serial == CoreBusServices.Get<ClientState>().PlayerSerial)
                {
                    UiCtors.CreateButton_Standard(this, 4, 129, 58, 10,
                        GetNextPageCaption(),
                        Colors.CharSheetGold,
                        null, ChangePageButton_OnClick);
                }

                // The close button is added for every player, in the slot beside the page button.
                UiCtors.CreateButton_Standard(this, 65, 129, 58, 10,
                    AutoLocalizeNumbers.Localize(53),
                    Colors.CharSheetGold,
                    null, CloseButton_OnClick);
            }
        }

        private void BtnAchievements_OnClick(AControl c)
        {
            UiWindowAchievements.Show(null, _IsHiRes);
        }

        /// <summary>
        /// Adds a plus sign to zero and positive values: 3 gives "+3", 0 gives "+0", -2 stays "-2".
        /// </summary>
        private string ValueWithSign(int value)
        {
            if (value < 0)
            {
                return value.ToString();
            }

            return $"+{value}";
        }

        private void CloseButton_OnClick(AControl c)
        {
            Dispose();
        }

        internal override void Update(double totalSeconds, double frameSeconds)
        {
            // An Escape key-down reported by the input service closes the sheet on that frame,
            // before children update.
            if (CoreBusServices.Get<IInput>().HandleKeyboardEvent(KeyboardEvent.Down, Keys.Escape))
            {
                Dispose();
            }

            base.Update(totalSeconds, frameSeconds);
        }

        /// <summary>
        /// Lazily yields the direct children that are of type T, in child order, without searching
        /// nested controls.
        /// </summary>
        private IEnumerable<T> ChildrenTyped<T>() where T : AControl
        {
            foreach (var ac in Children)
            {
                if (ac is T typed)
                {
                    yield return typed;
                }
            }
        }

        /// <summary>
        /// Toggles between the two pages; any other value resets to Face. The rebuild then shows
        /// the new page and the updated button caption.
        /// </summary>
        private void ChangePageButton_OnClick(AControl control)
        {
            if (_Page == CharSheetPage.Face)
            {
                _Page = CharSheetPage.Stats;
            }
            else if (_Page == CharSheetPage.Stats)
            {
                _Page = CharSheetPage.Face;
            }
            else
            {
                _Page = CharSheetPage.Face;
            }

            BuildControls();
        }

        /// <summary>
        /// The caption names the page the button will switch to, not the page now shown.
        /// </summary>
        private string GetNextPageCaption()
        {
            if (_Page == CharSheetPage.Face)
            {
                return "STATS";
            }
            else if (_Page == CharSheetPage.Stats)
            {
                return "FACE";
            }
            
            return "FACE";
        }
        
    }
}
