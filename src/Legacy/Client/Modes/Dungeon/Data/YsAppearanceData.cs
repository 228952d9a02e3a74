/*
 * Packs a portrait description into a portrait type plus a flat ushort array. A monster picture
 * needs two slots, and a rogue-gallery face needs nine. The constructors fix the type, and the
 * array layout follows from it.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Client.Modes.Dungeon.Data
{
    internal class YsAppearanceData
    {
        private readonly EPortraitType _PortraitType;
        private readonly ushort[] _Data;

        internal EPortraitType PortraitType { get { return _PortraitType; } }
        internal ushort[] Data { get { return _Data; } }
        /// <summary>
        /// Every constructor here sets a non-null array and either Picture or RogueGallery, so
        /// instances built through them report valid.
        /// </summary>
        internal bool IsValid { get { return (_Data != null) && ((_PortraitType == EPortraitType.Picture) || (_PortraitType == EPortraitType.RogueGallery)); } }


        internal YsAppearanceData(ushort monsterIconIndex, ushort monsterPictureIndex)
        {
            _PortraitType = EPortraitType.Picture;
            // Picture layout: slot 0 is the icon index and slot 1 is the picture index.
            _Data = new ushort[] { monsterIconIndex, monsterPictureIndex };
        }

        internal YsAppearanceData(ushort rogueIconIndex, byte rogueGender, byte rogueClass, ushort rogueFace0, ushort rogueFace1, ushort rogueFace2, ushort rogueFace3, ushort rogueFace4, ushort rogueFace5)
        {
            _PortraitType = EPortraitType.RogueGallery;
            // Rogue layout is icon, gender, class, then six face parts, in that order.
            _Data = new ushort[] { rogueIconIndex, rogueGender, rogueClass, rogueFace0, rogueFace1, rogueFace2, rogueFace3, rogueFace4, rogueFace5 };
        }

        public YsAppearanceData(Entities.Yserbius.YsPlayer p)
        {
            _PortraitType = EPortraitType.RogueGallery;

            // The stored gender inverts the player's flag: Appearance[0] = 0 gives 1, and any
            // nonzero value gives 0.
            ushort gender = (ushort)((p.Appearance[0] == 0) ? 1 : 0);
            // The face slot is shifted up by one, so Appearance[1] = 2 is stored as 3, while the
            // icon slot is left at 0.
            ushort face = (ushort)(p.Appearance[1] + 1);

            _Data = new ushort[] { 0, gender, (byte)p.Class, face, p.Appearance[2], p.Appearance[3], p.Appearance[4], p.Appearance[5], p.Appearance[6] };
        }
    }
}
