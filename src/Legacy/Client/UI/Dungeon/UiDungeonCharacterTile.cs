/*
 * Renders one slot of the dungeon party or monster strip: a face, a short caption, health and mana
 * bars, an optional lock icon, a blinking status icon and a highlight. The owner fills a slot with
 * SetTilePlayer, SetTileMonster, SetTileEmpty or SetTileEmptyButSelected, and these build or reuse
 * child controls in _ControlFace, _ControlCaption and _ControlIconLocked. Draw reads ID as a
 * Serial to look up the live player for the bars. Monster bars use the percentage cached at set
 * time. Update drives the status icon's blink. The hi-res and low-res layouts differ throughout,
 * fixed by the constructor's isHiRes flag.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Icons;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.FaceRenderers;
using BELRIRA.Legacy.Client.UI.Gizmos;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Systems;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
    class UiDungeonCharacterTile : FrameClickable
    {
        readonly bool _IsHiRes;
        readonly bool _IsPartyMember;

        private bool _IsDead;

        private Label _ControlCaption;
        private AControl _ControlFace;
        private AControl _ControlOverlayHighlight;
        private AControl _ControlIconLocked;
        private Icon _ControlIconStatus;
        private bool _IsControlIconStatusBlinking;
        private float _IsControlIconStatusBlinkingOffset;

        internal byte ChallengeTeam { get; private set; }
        EDungeonStatus _CachedDungeonStatus = EDungeonStatus.ClientOnly_NoValue;
        float _MonsterHealthAsPercent = 1.0f;
        
        /// <summary>
        /// The hi-res layout has no edge and a transparent fill, so only the face and bar textures
        /// show; low-res uses a bevelled frame. Only party members get a hover tooltip, because
        /// CreateTooltip looks the ID up as a player.
        /// </summary>
        internal UiDungeonCharacterTile(int localID, ControlEventHandler onMouseClick, bool isPartyMember = false, int width = 31, int height = 34, bool isHiRes = false) : base(width, height)
        {
            _IsHiRes = isHiRes;
            if (_IsHiRes)
            {
                DrawEdge = false;
                HueFill = Color.Transparent;
            }
            else
            {
                BevelAmount = 129;
            }
            ID = localID;
            _IsPartyMember = isPartyMember;
            SubscribeToMouseClickLMB(onMouseClick);

            if (_IsPartyMember)
                SetTooltipHandlerOnMouseOver(CreateTooltip);
        }

        internal override void Update(double totalSeconds, double frameSeconds)
        {
            // The blink clock only advances while a status icon exists and the occupant is alive.
            // Visible for the first 0.55 s of each 1.1 s cycle: at an offset of 0.8, 0.8 % 1.1 =
            // 0.8, which is not below 0.55, so the icon is hidden.
            if (!_IsDead && _ControlIconStatus != null)
            {
                _IsControlIconStatusBlinkingOffset += (float)frameSeconds;
                _ControlIconStatus.IsVisible = _IsControlIconStatusBlinking ? _IsControlIconStatusBlinkingOffset % 1.1f < 0.55f : true;
            }
            base.Update(totalSeconds, frameSeconds);
        }

        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            // A pressed hi-res tile is nudged down one pixel to look pushed in.
            if (_IsHiRes && IsMouseDown(MouseButton.Left, true))
                position.Y++;
            // Slots without a usable ID or visible face draw only the base frame, with no bars.
            if (!((Serial)ID).IsValid || _ControlFace?.IsVisible != true)
            {
                base.Draw(batch, position, totalSeconds);
                return;
            }

            if (_IsHiRes)
            {
                var tUi = BelriraTexture.FromFile("Common/Textures/ui.png");

                if (_IsPartyMember)
                {
                    // The player is looked up on every frame, so the bars follow current health
                    // and mana rather than values cached at set time. If the player is gone, the
                    // hi-res tile draws nothing, not even its frame.
                    var m = CoreBusServices.Get<ClientState>(true).GetPlayer((Serial)ID);
                    if (m == null)
                        return;
                    var tBkGround = tUi.GetNamedLocalTexture("portrait-bar-bg");
                    // Two background columns on the right edge, the health bar 12 px and the mana
                    // bar 6 px from the right. This matches the Width - 12 face width given to
                    // party faces in SetTilePlayer.
                    batch.DrawUI(tBkGround,
                        new Vector3(position.X + Width - 12, position.Y, 0),
                        new Vector2(tBkGround.LocalWidth, Height));
                    batch.DrawUI(tBkGround,
                        new Vector3(position.X + Width - 6, position.Y, 0),
                        new Vector2(tBkGround.LocalWidth, Height));

                    if (!m.IsDead)
                    {
                        int pixels = m.IsDead ? 0 : (int)((float)m.HealthCurrent / (float)m.HealthMax * Height);
                        Vector4 uvHP = tUi.GetNamedLocalTexture("portrait-bar-hp").LocalUV;
                        // The top V coordinate is pulled down in proportion to the fill, so only
                        // the bottom part of the bar texture is sampled and not squashed. Example:
                        // Y = 0.2, W = 0.6, pixels = 25 and Height = 50 give Y = 0.6 - 0.4 * 25 /
                        // 50 = 0.4.
                        uvHP.Y = uvHP.W - ((uvHP.W - uvHP.Y) * pixels / Height);
                        batch.DrawUI(tUi,
                            new Vector3(position.X + Width - 12, position.Y + (50 - pixels), 0),
                            new Vector2(tBkGround.LocalWidth, pixels), uvHP);

                        pixels = m.IsDead ? 0 : (int)((float)m.ManaCurrent / (float)m.ManaMax * Height);
                        var uvMP = tUi.GetNamedLocalTexture("portrait-bar-mp").LocalUV;
                        uvMP.Y = uvMP.W - ((uvMP.W - uvMP.Y) * pixels / Height);
                        batch.DrawUI(tUi,
                            new Vector3(position.X + Width - 6, position.Y + (50 - pixels), 0),
                            new Vector2(tBkGround.LocalWidth, pixels), uvMP);
                    }
                }
                else
                {
                    // Monsters have only a health column, 6 px wide, which matches the Width - 6
                    // monster face width.
                    IBelriraTexture texture = tUi.GetNamedLocalTexture("portrait-bar-bg");
                    batch.DrawUI(texture,
                        new Vector3(position.X + Width - 6, position.Y, 0),
                        new Vector2(texture.LocalWidth, Height));
                    
                    Vector4 hpUv = tUi.GetNamedLocalTexture("portrait-bar-hp").LocalUV;
                    // Uses the percentage cached by SetTileMonster (or SetTilePlayer), not a live
                    // lookup.
                    int pixels = _IsDead ? 0 : (int)(_MonsterHealthAsPercent * Height);
                    hpUv.Y = hpUv.W - ((hpUv.W - hpUv.Y) * pixels / Height);
                    batch.DrawUI(tUi,
                        new Vector3(position.X + Width - 6, position.Y + (50 - pixels), 0),
                        new Vector2(texture.LocalWidth, pixels), hpUv);
                }

                // The bars are drawn before base.Draw, so the frame and children render after
                // them. The highlight texture is drawn last so it sits on top of everything.
                base.Draw(batch, position, totalSeconds);

                if (_IsHiRes && IsMouseOver)
                    batch.DrawUI(tUi.GetNamedLocalTexture("portrait-highlight"),
                        new Vector3(position.X, position.Y, 0),
                        new Vector2(Width, Height), null, null, null, true);
            }
            else
            {
                base.Draw(batch, position, totalSeconds);

                if (_IsPartyMember)
                {
                    var m = CoreBusServices.Get<ClientState>(true).GetPlayer((Serial)ID);
                    if (m == null)
                        return;
                    // draw hp/mana bars
                    if (m.IsDead)
                        return;

                    // Bars are scaled to 20 px. Example: 30 of 40 health gives 15 px, so the fill
                    // starts at 4 + (20 - 15) = 9 and grows upward to 24.
                    int hpPixels = (int)((float)m.HealthCurrent / (float)m.HealthMax * 20);
                    int mnPixels = (int)((float)m.ManaCurrent / (float)m.ManaMax * 20);

                    // A black outline around the 25x22 face area, with the health bar in its left
                    // inner column and mana in its right.
                    DrawRect(batch, new Rectangle(3, 3, 25, 22), Color.Black, false, false);
                    DrawRectFilled(batch, new Rectangle(4, 4 + (20 - hpPixels), 1, hpPixels), new Color(255, 48, 0, 255));
                    DrawRectFilled(batch, new Rectangle(26, 4 + (20 - mnPixels), 1, mnPixels), new Color(196, 0, 196, 255));
                }
            }
        }

        /// <summary>
        /// Truncates to maxLength characters (for example "Gandalfo" with 5 becomes "Ganda") and
        /// centres the text. The label is only rebuilt when the final text differs or the old label
        /// was disposed, so repeated refreshes with the same name keep the same control.
        /// widthOffset narrows the label so it avoids the hi-res bar columns.
        /// </summary>
        void SetCaption(string caption, int widthOffset = 0, int maxLength = 5)
        {
            caption = caption.Length > maxLength ? caption.Substring(0, maxLength) : caption;
            caption = "<center>" + caption;
            if (_ControlCaption?.Caption == caption && !_ControlCaption.IsDisposed)
                return;
            _ControlCaption?.Dispose();
            // The caption sits 12 px (hi-res) or 8 px (low-res) above the bottom, on a layer above
            // the face.
            _ControlCaption = ChildAdd(0, Height - (_IsHiRes ? 12 : 8), new Label(Width - widthOffset, 10, caption) { DrawTextShadow = true, IsVisible = true, Layer = UILayer.OverDefault });
        }

        void ClearCaption()
        {
            _ControlCaption?.Dispose();
        }

        /// <summary>
        /// The slot index is negated into ID, so the tile no longer carries the previous occupant's
        /// serial. Faces, lock, status icon and caption are removed.
        /// </summary>
        internal void SetTileEmpty(int tileIndex)
        {
            ID = -tileIndex;
            if (_IsHiRes)
                HueEdge = HueFill = Color.Transparent;
            else
                HueEdge = HueFill = Colors.GreyMedium;
            if (_ControlFace != null)
            {
                _ControlFace?.Dispose(); _ControlFace = null;
            }
            if (_ControlIconLocked != null)
            {
                _ControlIconLocked?.Dispose(); _ControlIconLocked = null;
            }
            // Resetting the cached status makes the next SetTilePlayer re-evaluate the lock icon
            // even if the new occupant's status matches the old one.
            _CachedDungeonStatus = EDungeonStatus.ClientOnly_NoValue;
            ClearStatusIcon();
            ClearCaption();
        }

        /// <summary>
        /// Hi-res shows a translucent marker icon centred in the empty slot. Low-res shows a white
        /// edge instead.
        /// </summary>
        internal void SetTileEmptyButSelected(int tileIndex)
        {
            SetTileEmpty(tileIndex);
            if (_IsHiRes)
            {
                var tTexture = BelriraTexture.FromFile(MedievaIconFile.GetFullPathFromEnum(21)).GetTileTexture(195, 32);
                _ControlFace = ChildAdd((Width - tTexture.LocalWidth) / 2, (Height - tTexture.LocalHeight) / 2, new Icon(tTexture)
                {
                    AlwaysDrawAsAlpha = true
                });
            }
            else
            {
                HueFill = Colors.GreyMedium;
                HueEdge = Colors.White;
            }
        }

        /// <summary>
        /// The percentage is stored even for players, although Draw reads live player values for
        /// party bars. The low-res hue comes from the class, which requires m to be a YsPlayer.
        /// </summary>
        internal void SetTilePlayer(GenericPlayer m, bool healthAsName = false, byte? team = null)
        {
            ID = (int)m.Serial;
            _IsDead = m.IsDead;
            _MonsterHealthAsPercent = (float)m.HealthCurrent / (float)m.HealthMax;
            if (!_IsHiRes)
                HueEdge = HueFill = Colors.GetColorFromClass(((YsPlayer)m).Class);
            // A dead occupant always gets a fresh skull icon, replacing any face renderer. A
            // living one keeps an existing UiFaceRenderer and only has its appearance changed.
            if (_IsDead)
            {
                _ControlFace?.Dispose();
                if (_IsHiRes)
                    _ControlFace = ChildAdd(0, 0, new Icon(Width - 12, Height, null, UVs.Portrait) { Texture = BelriraTexture.FromFile("Common/Textures/ui.png").GetNamedLocalTexture("skull") });
                else
                    _ControlFace = ChildAdd(3, 3, new Icon(25, 22, null, UVs.Portrait) { Texture = BelriraTexture.FromFile(GameSafe.TexturePath("Textures\\Ui\\char-icon-12.png")) });
            }
            else
            {
                if (!(_ControlFace is UiFaceRenderer))
                {
                    _ControlFace?.Dispose();
                    if (_IsHiRes)
                    {
                        if (_IsPartyMember)
                            _ControlFace = ChildAdd(0, 0, new UiFaceRenderer(Width - 12, Height, false, 1.175F));
                        else
                            _ControlFace = ChildAdd(0, 0, new UiFaceRenderer(Width - 6, Height, false, 1.35F));
                    }
                    else
                    {
                        _ControlFace = ChildAdd(5, 3, new UiFaceRenderer(21, 22));
                        _ControlFace.ChildAdd(-1, 0, new Frame(23, 22) { HueFill = Color.Transparent, HueEdge = Color.Black }); // sets default border around game faces.
                    }
                    // Placed below the default layer so the caption, lock and status icons draw
                    // over the face.
                    _ControlFace.Layer = UILayer.Below;
                }

                (_ControlFace as UiFaceRenderer).ChangeAppearance(m);
            }
            
            // In hi-res, the caption is narrowed by 12 px to stay clear of the two bar columns.
            // With healthAsName, current health replaces the name.
            SetCaption(healthAsName ? m.HealthCurrent.ToString() : m.Name, _IsHiRes ? 12 : 0, 5);

            // Team is only overwritten when given, so a call without one keeps the previous
            // ChallengeTeam.
            if (team.HasValue)
                ChallengeTeam = team.Value;
            // The lock icon is rebuilt only when the status changes from the cached value, and
            // exists only for BlockedLootWindowOpen. Hi-res puts it top-left, low-res
            // bottom-right.
            if (m.DungeonStatus != _CachedDungeonStatus)
            {
                _CachedDungeonStatus = m.DungeonStatus;

                _ControlIconLocked?.Dispose();
                if (_CachedDungeonStatus == EDungeonStatus.BlockedLootWindowOpen)
                {
                    var tLocked = BelriraTexture.FromFile("Common\\Textures\\ui.png").GetNamedLocalTexture(_IsHiRes ? "player-tile-locked-hires" : "player-tile-locked");
                    var xy = _IsHiRes ? new Point(1, 1) : new Point(Width - 9, Height - 9);
                    _ControlIconLocked = ChildAdd(xy.X, xy.Y, new Icon(tLocked) { Layer = UILayer.OverDefault, AlwaysDrawAsAlpha = true });
                }
                else
                    _ControlIconLocked = null;
            }
        }

        internal void SetTileMonster(GenericMonster m)
        {
            // Checked before ID is overwritten. Animated pictures are built from the appearance at
            // construction, so they must be recreated when a different monster takes the slot.
            bool sameMonster = ID == (int)m.Serial;
            ID = (int)m.Serial;
            _IsDead = m.IsDead;
            _MonsterHealthAsPercent = (float)m.BattleHealthAsPercent / 100.0f;

            if (_IsHiRes)
            {
                // For a dead monster in hi-res the switch is skipped, so the previous face control
                // stays as it is.
                if (!_IsDead)
                switch (m.Appearance.PortraitType)
                {
                    case EPortraitType.Picture:
                        if (!(_ControlFace is UiMonsterGraphicAnimated) || !sameMonster)
                        {
                            _ControlFace?.Dispose();
                            _ControlFace = ChildAdd(new UiMonsterGraphicAnimated(Width - 6, Height, m.Appearance, false, 1.2f));
                        }
                        break;
                    case EPortraitType.RogueGallery:
                        if (!(_ControlFace is UiFaceRenderer))
                        {
                            _ControlFace?.Dispose();
                            _ControlFace = ChildAdd(0, 0, new UiFaceRenderer(Width - 6, Height, false, 1.35F));
                        }

                        // Remaps the stored appearance the same way UiDungeonPortrait does: gender
                        // 1 becomes 0 and anything else becomes 1, and race is shifted down by
                        // one. The remaining entries pass through.
                        ushort[] appearance = new ushort[] {
                            (ushort)(m.Appearance.Data[1] == 1 ? 0 : 1),
                            (ushort)(m.Appearance.Data[3] - 1),
                            m.Appearance.Data[4],
                            m.Appearance.Data[5],
                            m.Appearance.Data[6],
                            m.Appearance.Data[7],
                            m.Appearance.Data[8]
                        };
                        (_ControlFace as UiFaceRenderer).ChangeAppearance(1, appearance);
                        break;
                }
            }
            else
            {
                // Defaults to icon 13 in grey when the monster has no appearance. Otherwise the
                // icon number is Data[0] - 447; for example, 460 gives 13, formatted as
                // "char-icon-13.png". Only rogue-gallery portraits take a class colour.
                int tileID = 13;
                Color color = Colors.GreyLight;
                if (m.Appearance != null)
                {
                    if (m.Appearance.PortraitType == EPortraitType.RogueGallery)
                    {
                        color = Colors.GetColorFromClass((ECharacterClass)m.Appearance.Data[2]);
                        tileID = m.Appearance.Data[0] - 447;
                    }
                    else
                    {
                        color = Colors.GreyLight;
                        tileID = m.Appearance.Data[0] - 447;
                    }
                }
                HueEdge = HueFill = color;
                if (!(_ControlFace is Icon))
                {
                    _ControlFace?.Dispose();
                    _ControlFace = ChildAdd(3, 3, new Icon(25, 22, null, UVs.Portrait));
                }
                (_ControlFace as Icon).Texture = BelriraTexture.FromFile(GameSafe.TexturePath(string.Format("Textures\\Ui\\char-icon-{0:D2}.png", tileID)));
            }

            if (_ControlFace != null)
                _ControlFace.Layer = UILayer.Below;
            // Monster captions may be 7 characters in hi-res but only 5 in low-res.
            SetCaption(m.Name, 0, _IsHiRes ? 7 : 5);
        }
        
        internal void ClearStatusIcon()
        {
            _ControlIconStatus?.Dispose();
            _ControlIconStatus = null;
        }
        
        /// <summary>
        /// Replaces any existing icon and restarts the blink phase at zero, so a new icon begins
        /// visible.
        /// </summary>
        void SetStatusIcon(IBelriraTexture iconTexture, bool blinking)
        {
            if (_ControlIconStatus != null)
                _ControlIconStatus.Dispose();
            _ControlIconStatus = ChildAdd(1, 1, new Icon(iconTexture));
            _IsControlIconStatusBlinking = blinking;
            _IsControlIconStatusBlinkingOffset = 0;
        }

        /// <summary>
        /// Dead occupants never get the waiting icon.
        /// </summary>
        internal void SetStatusIconWaiting()
        {
            if (_IsDead)
                return;
            SetStatusIcon(BelriraTexture.FromFile("Common/Textures/ui-icons.png").GetTileTexture(5, 16), true);
        }

        internal void AddHighlight()
        {
            _ControlOverlayHighlight = UiGizmoEmphasis.Create(this);
        }

        /// <summary>
        /// Disposes only the gizmo last stored by AddHighlight.
        /// </summary>
        internal void RemoveHighlight()
        {
            if (_ControlOverlayHighlight != null)
            {
                _ControlOverlayHighlight.Dispose();
                _ControlOverlayHighlight = null;
            }
        }

        /// <summary>
        /// Returns a tooltip only for a party member with a valid serial and a visible face. It
        /// shows the name, health and mana, placed at the tile's screen X and the caller's screen
        /// Y; otherwise it returns null.
        /// </summary>
        AControl CreateTooltip(AControl c, int x, int y)
        {
            if (((Serial)ID).IsValid && _IsPartyMember && _ControlFace?.IsVisible == true)
            {
                YsPlayer iPly = CoreBusServices.Get<ClientState>(true).GetPlayer((Serial)ID) as YsPlayer;
                if (iPly == null)
                    return null;

                var tip = string.Format("{0}<br/><span style='font: small;'><span style='color: #e44;'>{1}/{2}</span><br/><span style='color: #66e;'>{3}/{4}",
                    iPly.Name, iPly.HealthCurrent, iPly.HealthMax,
                    iPly.ManaCurrent, iPly.ManaMax);
                return UiWindowToolTip.Show(tip, UserInterface.Width, ScreenX, c.ScreenY);
            }
            return null;
        }
    }
}
