/*
 * Shows a monster picture by rendering it off-screen every frame and then drawing the result
 * scaled to the control's own size. Initialize maps the appearance's Data[1] value to an image
 * file. When animations are allowed, it layers up to four animation sequences on that image.
 * BeforeDraw is hooked to the global before-draw event from Initialize until Dispose, and it draws
 * the hidden image into a 136 by 96 render target. Draw keeps the image hidden and blits that
 * target, so the image itself is not drawn in the normal UI pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELRIRA.Assets;
using BELRIRA.Core.Display;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.OriginalGame;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Systems;

namespace BELRIRA.Legacy.Client.UI.Controls;

internal class UiMonsterGraphicAnimated : AControl {
    internal const int FountainIndex = 66;
    internal const int EnLiKil = 67;
    private readonly int _RenderWidth;
    private readonly int _RenderHeight;
    private readonly YsAppearanceData _Appearance;
    private readonly bool _DoAnimations;

    /// <summary>
    /// Sets the aspect adjustment used in BeforeDraw. A value above 1 narrows the projected width,
    /// a value below 1 shortens the projected height, and exactly 1 leaves the 136 by 96 view
    /// unchanged.
    /// </summary>
    private readonly float _YFactor;

    /// <summary>
    /// Created lazily from the display batch on the first BeforeDraw and reused on every later
    /// frame.
    /// </summary>
    private RenderTarget2D _RenderTarget;
    private AControl _MonsterIcon;
    internal UiMonsterGraphicAnimated(
        int w,
        int h,
        YsAppearanceData appearance,
        bool doAnimations = true,
        float yFactor = 1f) {
        this.Width = w;
        this.Height = h;
        this._Appearance = appearance;
        this._DoAnimations = doAnimations;
        this._YFactor = yFactor;
        this._RenderWidth = 136;
        this._RenderHeight = 96;
    }

    internal override void Initialize() {
        EventSink.BeforeDraw += this.BeforeDraw;
        base.Initialize();
        // Create
        int id = this._Appearance.Data[1] - 20 <= 20
            ? this._Appearance.Data[1] - 20
            : 21;
        // iconId names the image file with four digits. The two named Data[1] values map to fixed
        // files, and any other value has 15 subtracted, so a Data[1] of 30 loads 0015.png.
        int iconId;
        if(this._Appearance.Data[1] == FountainIndex) {
            iconId = 0x1F;
        }else if(this._Appearance.Data[1] == EnLiKil) {
            iconId = 0x20;
        }else {
            iconId = this._Appearance.Data[1] - 15;
        }
        this._MonsterIcon = this.ChildAdd(
            new Icon(
                136,
                96,
                BelriraTexture.FromFile(
                    GameSafe.TexturePath(
                        $"Textures\\Images\\{iconId:D4}.png"))));
        // Animation lookups use id, which is Data[1] minus 20 capped at 21, times four plus 0 to
        // 3. So a Data[1] of 25 asks for sequences 20 to 23. The fountain value never gets
        // animations.
        if(this._DoAnimations && Settings.AnimationOn
            && this._Appearance.Data[1] != FountainIndex) {
            // Counts down from 3 to 0, so sequence 3 is added first and sequence 0 last. A missing
            // sequence is skipped.
            for(int i = 3; i >= 0; i--) {
                QuarizaAnimationData animData =
                    CoreBusServices.Get<QuarizaAssetProvider>()
                        .GetAnimSequence(id * 4 + i);
                if(animData != null) {
                    // The offset depends on the game: game 1 uses the stored X and Y, game 2
                    // shifts one pixel up and left, and any other game adds no animation.
                    if(GameSafe.GameID == 1) {
                        this._MonsterIcon.ChildAdd(
                            animData.X,
                            animData.Y,
                            new UiTextureSequence(animData, 8, true));
                    }else if(GameSafe.GameID == 2) {
                        this._MonsterIcon.ChildAdd(
                            animData.X - 1,
                            animData.Y - 1,
                            new UiTextureSequence(animData, 8, true));
                    }
                }
            }
        }
    }

    internal override void Dispose() {
        EventSink.BeforeDraw -= this.BeforeDraw;
        base.Dispose();
    }

    protected override bool DoExpandToFitControls() { return false; }

    private void BeforeDraw(DisplayBatch batch, double totalSeconds) {
        // There is nothing to render until Initialize has created the image.
        if(this._MonsterIcon is null) {
            return;
        }
        if(this._RenderTarget is null) {
            this._RenderTarget = batch.GetNewRenderTarget(
                this._RenderWidth,
                this._RenderHeight);
        }
        // The image is visible only for this off-screen pass and is hidden again at the end, so
        // the normal child drawing skips it.
        this._MonsterIcon.IsVisible = true;
        batch.SetRenderTarget(this._RenderTarget);
        // Fills the whole target with opaque black before the image is drawn over it.
        batch.DrawUI(
            BelriraTexture.PixelOpaque,
            Vector3.Zero,
            new Vector2(this._RenderWidth, this._RenderHeight),
            hue: Color.Black);
        // For example, a _YFactor of 2 gives x 68 and offsetX -34, so the 68-wide projection sees
        // the image shifted 34 left and centered. A _YFactor of 0.5 gives y 48 and offsetY -24,
        // which does the same for height.
        int x = this._YFactor > 1
            ? (int)(this._RenderWidth / this._YFactor)
            : this._RenderWidth;
        int offsetX = (x - this._RenderWidth) / 2;
        int y = this._YFactor < 1
            ? (int)(this._RenderHeight * this._YFactor)
            : this._RenderHeight;
        int offsetY = (y - this._RenderHeight) / 2;
        this._MonsterIcon.Draw(
            batch,
            new Point(offsetX, offsetY),
            totalSeconds);
        batch.End(
            Projections.AtResolution(new Point(x, y)),
            Matrix.Identity,
            Matrix.Identity);
        // Restores the default target so later drawing goes to the screen again.
        batch.SetRenderTarget(null);
        this._MonsterIcon.IsVisible = false;
    }

    internal override void Draw(
        IUIDisplayBatch batch,
        Point position,
        double totalSeconds) {
        if(this._MonsterIcon != null) {
            this._MonsterIcon.IsVisible = false;
            if(this._RenderTarget != null) {
                // Stretches the whole render target, with texture coordinates 0 to 1, to the
                // control's Width and Height. Nothing appears until the first BeforeDraw has
                // created the target.
                batch.DrawSpriteTexture2D(
                    "sprite",
                    this._RenderTarget,
                    new Vector3(position.X, position.Y, 0),
                    new Vector2(this.Width, this.Height),
                    new Vector4(0, 0, 1, 1),
                    Color.White,
                    Vector4.Zero,
                    asAlphaBlend: false);
            }
        }
        base.Draw(batch, position, totalSeconds);
    }
}
