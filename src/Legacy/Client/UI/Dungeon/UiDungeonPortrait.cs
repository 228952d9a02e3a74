/*
 * Builds a large portrait panel, 200x180 in hi-res or 136x96 otherwise, from stored appearance
 * data. Children are created in Initialize: an animated picture, or a class-coloured frame around
 * a rendered face, with an optional name label and buff icon list. The panel disposes itself when
 * the appearance is missing, invalid or of an unhandled portrait type.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.FaceRenderers;
using BELRIRA.Legacy.Entities;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
    class UiDungeonPortrait : AControl
    {
        public readonly Serial Serial;
        readonly bool _IsHiRes;
        readonly YsAppearanceData _Appearance;
        readonly string _Name;
        readonly IMobile _Buffs;

        internal UiDungeonPortrait(Serial serial, YsAppearanceData appearance, string name, bool isHiRes, IMobile buffs = null)
        {
            Serial = serial;
            _Appearance = appearance; _Name = name;
            _IsHiRes = isHiRes;
            _Buffs = buffs;
            
            Width = _IsHiRes ? 200 : 136;
            Height = _IsHiRes ? 180 : 96;

            Layer = UILayer.OverDefault;
        }

        internal override void Initialize()
        {
            base.Initialize();

            // A null or invalid appearance removes the panel before any children are built.
            if (_Appearance?.IsValid != true)
            {
                Dispose();
                return;
            }
            
            LoadControls();
        }

        private void LoadControls()
        {
            switch (_Appearance.PortraitType)
            {
                case EPortraitType.Picture:
                    ChildAdd(new Frame(Width, Height) { HueFill = Color.Black, HueEdge = Color.Black });
                    ChildAdd(new UiMonsterGraphicAnimated(Width, Height, _Appearance, true));
                    if (_Name != null)
                        ChildAdd(0, Height - (_IsHiRes ? 16 : 11), new Label(Width, 12, "<center>" + _Name, false) { DrawTextShadow = true, Layer = UILayer.OverDefault });
                    break;

                // The outer frame is filled with the class colour and edged with its dark shade,
                // with a bevel of 1 or 2 px.
                case EPortraitType.RogueGallery:
                    int iPad = _IsHiRes ? 2 : 1;
                    ChildAdd(new Frame(Width, Height)
                        {
                            HueFill = Colors.GetColorFromClass((ECharacterClass)_Appearance.Data[2]),
                            HueEdge = Colors.GetColorFromClassDark((ECharacterClass)_Appearance.Data[2]),
                            BevelAmount = iPad
                        });
                    
                    ushort[] appearance = new ushort[] {
                        (ushort)(_Appearance.Data[1] == 1 ? 0 : 1),  // Gender must be set as 0 or 1, not 1 or 2
                        (ushort)(_Appearance.Data[3] - 1),           // Race starts at 0 for Human (1 for Original Game)
                        _Appearance.Data[4],
                        _Appearance.Data[5],
                        _Appearance.Data[6],
                        _Appearance.Data[7],
                        _Appearance.Data[8]
                    };
                    
                    int faceW = _IsHiRes ? 82 : 62;
                    int faceH = _IsHiRes ? 108 : 68;
                    // Centres the face box and pads it by iPad on every side. In hi-res, (200 -
                    // 82) / 2 - 2 = 57 and (180 - 108) / 2 - 2 = 34. The negative bevel is the
                    // reverse of the outer frame's.
                    ChildAdd((Width - faceW) / 2 - iPad, (Height - faceH) / 2 - iPad, new Frame(faceW + (iPad * 2), faceH + (iPad * 2))
                        {
                            HueFill = Colors.GetColorFromClass((ECharacterClass)_Appearance.Data[2]),
                            HueEdge = Colors.GetColorFromClassDark((ECharacterClass)_Appearance.Data[2]),
                            BevelAmount = -iPad
                        });
                    // ChildLast is the inner frame just added, so the face renderer is nested
                    // inside it at the padding offset.
                    ChildLast.ChildAdd(iPad, iPad, new UiFaceRenderer(faceW, faceH)).ChangeAppearance(1, appearance);

                    if (_Name != null)
                        ChildAdd(0, Height - (_IsHiRes ? 16 : 11), new Label(Width, 12, "<center>" + _Name, false) { DrawTextShadow = true, Layer = UILayer.OverDefault });
                break;

                // Portrait types other than Picture and RogueGallery leave no panel.
                default:
                    Dispose();
                    return;
            }

            if (_Buffs != null)
            {
                // Buff icons sit in the top-left corner, over whichever portrait was built.
                ChildAdd(4, 4, new UiBuffIconList(_Buffs, 6, 2, new Point(99,0), 12,12, 14,14));
            }
        }
    }
}
