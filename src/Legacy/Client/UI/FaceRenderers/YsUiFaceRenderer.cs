/*
 * Composes a character portrait for player type 1 from up to seven layered PNG textures (halo,
 * face, clothing, hair, nose, eyes, beard) chosen by appearance values. Appearance arrives through
 * ChangeAppearance and flows through SetAppearance into the per-part properties, and each property
 * setter marks only its own slot dirty. Update then calls RefreshTextures, which reloads just the
 * dirty slots by turning each value into a numbered file index inside a male or a female block.
 * Draw layers the loaded textures onto a 62 by 68 base grid scaled to the requested box. The
 * static offset table is shared by all instances and is rebuilt whenever one is constructed.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Legacy.Client.UI.FaceRenderers
{
    internal class YsUiFaceRenderer : UiFaceRenderer.IFaceRenderer
    {
        /// <summary>
        /// Hair values for which Draw skips the beard layer when the gender is female.
        /// </summary>
        private static readonly ushort[] FemaleHairsTheHideBeards = 
        {
            5
        };

        /// <summary>
        /// Hair values for which Draw skips the beard layer when the gender is male.
        /// </summary>
        private static readonly ushort[] MaleHairsTheHideBeards = 
        {
            6
        };

        /// <summary>
        /// Slot indices into _Textures and _MustRefreshTextures, which both have seven entries, one
        /// per constant; Draw sets its own drawing order and does not follow these numbers.
        /// </summary>
        private const int TEXTURE_FACE_INDEX = 0;
        private const int TEXTURE_CLOTHING_INDEX = 1;
        private const int TEXTURE_HAIR_INDEX = 2;
        private const int TEXTURE_NOSE_INDEX = 3;
        private const int TEXTURE_EYE_INDEX = 4;
        private const int TEXTURE_BEARD_INDEX = 5;
        private const int TEXTURE_HALO_INDEX = 6;

        /// <summary>
        /// Gender values as stored after SetAppearance's mapping; RefreshTextures picks the male
        /// block only for 0 and the female block for any other value.
        /// </summary>
        private const ushort GENDER_MALE = 0;
        private const ushort GENDER_FEMALE = 1;
        private const ushort NUM_GENDERS = 2;

        /// <summary>
        /// Registers this type with UiFaceRenderer under player type 1, the same value GameID
        /// returns.
        /// </summary>
        public static void Initialize()
        {
            UiFaceRenderer.RegisterPlayerType(1, typeof(YsUiFaceRenderer));
        }

        /// <summary>
        /// File-index layout of the face textures, filled in by the constructor: inside a gender
        /// block, halos come first, then faces, clothing, hair, noses, eyes and beards, each range
        /// starting where the previous one ends. The male block starts at BEGIN_OFFSET, and the
        /// female block starts NUM_TOTAL indices after it.
        /// </summary>
        private static int BEGIN_OFFSET;
        private static int NUM_TOTAL;
        private static int HALO_OFFSET;
        private static int FACE_OFFSET;
        private static int CLOTHING_OFFSET;
        private static int HAIR_OFFSET;
        private static int NOSE_OFFSET;
        private static int EYE_OFFSET;
        private static int BEARD_OFFSET;
        private static int MALE_OFFSET;
        private static int FEMALE_OFFSET;

        /// <summary>
        /// Fetches the asset provider whose counts size every part range, then derives the offsets;
        /// with 1 halo, 4 faces and 3 clothings, FACE_OFFSET is 1, CLOTHING_OFFSET is 5 and
        /// HAIR_OFFSET is 8. All slots are flagged, so the first Update loads every layer.
        /// </summary>
        public YsUiFaceRenderer()
        {
            _Assets = CoreBusServices.Get<YserbiusAssetProvider>();

            BEGIN_OFFSET = 0;
            NUM_TOTAL = _Assets.NUM_FACES + _Assets.NUM_CLOTHINGS + _Assets.NUM_HAIRS + _Assets.NUM_NOSES + _Assets.NUM_EYES + _Assets.NUM_BEARDS;
            HALO_OFFSET = 0;
            FACE_OFFSET = HALO_OFFSET + _Assets.NUM_HALOS;
            CLOTHING_OFFSET = FACE_OFFSET + _Assets.NUM_FACES;
            HAIR_OFFSET = CLOTHING_OFFSET + _Assets.NUM_CLOTHINGS;
            NOSE_OFFSET = HAIR_OFFSET + _Assets.NUM_HAIRS;
            EYE_OFFSET = NOSE_OFFSET + _Assets.NUM_NOSES;
            BEARD_OFFSET = EYE_OFFSET + _Assets.NUM_EYES;
            MALE_OFFSET = BEGIN_OFFSET;
            FEMALE_OFFSET = MALE_OFFSET + NUM_TOTAL;

            SetAllMustRefresh();
        }

        public int GameID => 1;

        /// <summary>
        /// Reads the appearance array and halo from a YsPlayer, then forces every slot to reload on
        /// the next Update.
        /// </summary>
        public void ChangeAppearance(GenericPlayer player)
        {
            SetAppearance((player as YsPlayer).Appearance, (ushort)player.AppearanceHalo);
            SetAllMustRefresh();
        }

        /// <summary>
        /// Takes raw values in the order gender, face, hair, clothing, nose, eyes, beard; missing
        /// trailing values become 0, and the halo is passed as 0, which leaves that layer empty.
        /// </summary>
        public void ChangeAppearance(params ushort[] appearanceData)
        {
            SetAppearance(appearanceData, 0);
            SetAllMustRefresh();
        }

        /// <summary>
        /// Must run after an appearance change before Draw can show it, since Draw uses only the
        /// textures that RefreshTextures has already loaded.
        /// </summary>
        public void Update()
        {
            RefreshTextures();
        }

        /// <summary>
        /// Fills the box with dark blue, then draws each non-null layer on a 62 by 68 base grid.
        /// xStretch scales the grid to the width and yScale scales it to the height times yStretch;
        /// width 124, height 136 and yStretch 1 give 2 and 2.
        /// </summary>
        public void Draw(IUIDisplayBatch batch, Point position, int width, int height, float yStretch)
        {
            DrawRectFilled(batch, new Rectangle(position.X, position.Y, width, height), new Color(0, 0, 48));

            float xStretch = width / 62f;
            float yScale = yStretch * height / 68f;

            // When yStretch is not 1, clips drawing to the box and lifts the image by half the
            // vertical overflow so it stays centred; height 68 with yStretch 1.5 gives (int)34 / 2
            // = 17 pixels up.
            if (yStretch != 1f)
            {
                batch.SetScissorRect(new Rectangle(position.X, position.Y, width, height));
                position.Y -= (int)(height * (yStretch - 1f)) / 2;
            }

            // Layers are drawn back to front in the order below, so hair covers the nose and eyes
            // and the beard goes on top; the fixed offsets are in base-grid units.
            IBelriraTexture texture;
            if ((texture = _Textures[TEXTURE_HALO_INDEX]) != null)
            {
                batch.DrawUI(texture, new Vector3(position.X, position.Y, 0f), new Vector2(texture.LocalWidth * xStretch, texture.LocalHeight * yScale));
            }
            if ((texture = _Textures[TEXTURE_FACE_INDEX]) != null)
            {
                batch.DrawUI(texture, new Vector3(position.X, position.Y, 0f), new Vector2(texture.LocalWidth * xStretch, texture.LocalHeight * yScale));
            }
            if ((texture = _Textures[TEXTURE_CLOTHING_INDEX]) != null)
            {
                batch.DrawUI(texture, new Vector3(position.X, position.Y + 35 * yScale, 0f), new Vector2(texture.LocalWidth * xStretch, texture.LocalHeight * yScale));
            }
            if ((texture = _Textures[TEXTURE_EYE_INDEX]) != null)
            {
                batch.DrawUI(texture, new Vector3(position.X + 23 * xStretch, position.Y + 26 * yScale, 0f), new Vector2(texture.LocalWidth * xStretch, texture.LocalHeight * yScale));
            }
            if ((texture = _Textures[TEXTURE_NOSE_INDEX]) != null)
            {
                batch.DrawUI(texture, new Vector3(position.X + 26 * xStretch, position.Y + 25 * yScale, 0f), new Vector2(texture.LocalWidth * xStretch, texture.LocalHeight * yScale));
            }
            if ((texture = _Textures[TEXTURE_HAIR_INDEX]) != null)
            {
                batch.DrawUI(texture, new Vector3(position.X, position.Y, 0f), new Vector2(texture.LocalWidth * xStretch, texture.LocalHeight * yScale));
            }
            // The beard is hidden for a female with a hair value in FemaleHairsTheHideBeards or a
            // male with one in MaleHairsTheHideBeards; every other combination draws it.
            if ((texture = _Textures[TEXTURE_BEARD_INDEX]) != null)
            {
                if (_Gender != GENDER_FEMALE || !FemaleHairsTheHideBeards.Contains(_Hair))
                {
                    if (_Gender != GENDER_MALE || !MaleHairsTheHideBeards.Contains(_Hair))
                    {
                        batch.DrawUI(texture, new Vector3(position.X + 15 * xStretch, position.Y + 28 * yScale, 0f), new Vector2(texture.LocalWidth * xStretch, texture.LocalHeight * yScale));
                    }
                }
            }

            // Clears the clip set above so later UI drawing is not cut to this box.
            if (yStretch != 1f)
            {
                batch.SetScissorRect(null);
            }
        }

        /// <summary>
        /// Stretches the opaque one-pixel texture over the rectangle and tints it with the given
        /// colour.
        /// </summary>
        private void DrawRectFilled(IUIDisplayBatch batch, Rectangle rect, Color color)
        {
            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(rect.X, rect.Y, 0f), new Vector2(rect.Width, rect.Height), null, color);
        }

        /// <summary>
        /// Holds the loaded layer for each slot, null when the part is 0 or its file was never
        /// loaded; the parallel flags mark the slots that RefreshTextures must reload.
        /// </summary>
        private readonly IBelriraTexture[] _Textures = new IBelriraTexture[7];
        private readonly bool[] _MustRefreshTextures = new bool[7];

        private YserbiusAssetProvider _Assets;

        /// <summary>
        /// Passes the value through _Assets.Limit with the gender count and maps anything still at
        /// 2 or above to female. A change refreshes every slot, because each file index depends on
        /// the gender block.
        /// </summary>
        internal ushort Gender
        {
            get { return _Gender; }
            set
            {
                value = _Assets.Limit(value, NUM_GENDERS);
                if (value >= NUM_GENDERS)
                    value = GENDER_FEMALE;
                if (_Gender != value)
                {
                    _Gender = value;
                    SetAllMustRefresh();
                }
            }
        } private ushort _Gender;
        /// <summary>
        /// Each part setter passes the value through _Assets.Limit with that part's count and flags
        /// only its own slot, and only when the stored value changes, so reassigning the same value
        /// causes no reload.
        /// </summary>
        internal ushort Face
        {
            get { return _Face; }
            set
            {
                value = _Assets.Limit(value, _Assets.NUM_FACES);
                if (_Face != value)
                {
                    _Face = value;
                    _MustRefreshTextures[TEXTURE_FACE_INDEX] = true;
                }
            }
        } private ushort _Face;
        internal ushort Hair
        {
            get { return _Hair; }
            set
            {
                value = _Assets.Limit(value, _Assets.NUM_HAIRS);
                if (_Hair != value)
                {
                    _Hair = value;
                    _MustRefreshTextures[TEXTURE_HAIR_INDEX] = true;
                }
            }
        } private ushort _Hair;
        internal ushort Clothing
        {
            get { return _Clothing; }
            set
            {
                value = _Assets.Limit(value, _Assets.NUM_CLOTHINGS);
                if (_Clothing != value)
                {
                    _Clothing = value;
                    _MustRefreshTextures[TEXTURE_CLOTHING_INDEX] = true;
                }
            }
        } private ushort _Clothing;
        internal ushort Nose
        {
            get { return _Nose; }
            set
            {
                value = _Assets.Limit(value, _Assets.NUM_NOSES);
                if (_Nose != value)
                {
                    _Nose = value;
                    _MustRefreshTextures[TEXTURE_NOSE_INDEX] = true;
                }
            }
        } private ushort _Nose;
        internal ushort Eyes
        {
            get { return _Eyes; }
            set
            {
                value = _Assets.Limit(value, _Assets.NUM_EYES);
                if (_Eyes != value)
                {
                    _Eyes = value;
                    _MustRefreshTextures[TEXTURE_EYE_INDEX] = true;
                }
            }
        } private ushort _Eyes;
        internal ushort Beard
        {
            get { return _Beard; }
            set
            {
                value = _Assets.Limit(value, _Assets.NUM_BEARDS);
                if (_Beard != value)
                {
                    _Beard = value;
                    _MustRefreshTextures[TEXTURE_BEARD_INDEX] = true;
                }
            }
        } private ushort _Beard;
        /// <summary>
        /// Limited against a count of 1; any stored value other than 0 loads the single shared halo
        /// texture.
        /// </summary>
        internal ushort Halo
        {
            get { return _Halo; }
            set
            {
                value = _Assets.Limit(value, 1);
                if (_Halo != value)
                {
                    _Halo = value;
                    _MustRefreshTextures[TEXTURE_HALO_INDEX] = true;
                }
            }
        } private ushort _Halo;

        /// <summary>
        /// Flags all seven slots; used when the gender or the whole appearance changes.
        /// </summary>
        private void SetAllMustRefresh()
        {
            for (int i = 0; i < _MustRefreshTextures.Length; i++)
                _MustRefreshTextures[i] = true;
        }

        /// <summary>
        /// Reloads only the flagged slots, clearing each flag first. For every part except the
        /// face, 0 means none and gives null, while a value n maps to block + part offset + n - 1;
        /// female hair 3 loads FEMALE_OFFSET + HAIR_OFFSET + 2. The face has no empty value and
        /// uses its value as it is.
        /// </summary>
        private void RefreshTextures()
        {
            int offset = _Gender == GENDER_MALE ? MALE_OFFSET : FEMALE_OFFSET;

            if (_MustRefreshTextures[TEXTURE_FACE_INDEX])
            {
                _MustRefreshTextures[TEXTURE_FACE_INDEX] = false;
                _Textures[TEXTURE_FACE_INDEX] = BelriraTexture.FromFile(MakeFacePath(offset + FACE_OFFSET + _Face));
            }
            if (_MustRefreshTextures[TEXTURE_CLOTHING_INDEX])
            {
                _MustRefreshTextures[TEXTURE_CLOTHING_INDEX] = false;
                _Textures[TEXTURE_CLOTHING_INDEX] = _Clothing == 0 ? null : BelriraTexture.FromFile(MakeFacePath(offset + CLOTHING_OFFSET + _Clothing - 1));
            }
            if (_MustRefreshTextures[TEXTURE_NOSE_INDEX])
            {
                _MustRefreshTextures[TEXTURE_NOSE_INDEX] = false;
                _Textures[TEXTURE_NOSE_INDEX] = _Nose == 0 ? null : BelriraTexture.FromFile(MakeFacePath(offset + NOSE_OFFSET + _Nose - 1));
            }
            if (_MustRefreshTextures[TEXTURE_EYE_INDEX])
            {
                _MustRefreshTextures[TEXTURE_EYE_INDEX] = false;
                _Textures[TEXTURE_EYE_INDEX] = _Eyes == 0 ? null : BelriraTexture.FromFile(MakeFacePath(offset + EYE_OFFSET + _Eyes - 1));
            }
            if (_MustRefreshTextures[TEXTURE_BEARD_INDEX])
            {
                _MustRefreshTextures[TEXTURE_BEARD_INDEX] = false;
                _Textures[TEXTURE_BEARD_INDEX] = _Beard == 0 ? null : BelriraTexture.FromFile(MakeFacePath(offset + BEARD_OFFSET + _Beard - 1));
            }
            if (_MustRefreshTextures[TEXTURE_HAIR_INDEX])
            {
                _MustRefreshTextures[TEXTURE_HAIR_INDEX] = false;
                _Textures[TEXTURE_HAIR_INDEX] = _Hair == 0 ? null : BelriraTexture.FromFile(MakeFacePath(offset + HAIR_OFFSET + _Hair - 1));
            }
            // The halo ignores the gender block; any nonzero halo loads index BEGIN_OFFSET +
            // HALO_OFFSET.
            if (_MustRefreshTextures[TEXTURE_HALO_INDEX])
            {
                _MustRefreshTextures[TEXTURE_HALO_INDEX] = false;
                _Textures[TEXTURE_HALO_INDEX] = _Halo == 0 ? null : BelriraTexture.FromFile(MakeFacePath(BEGIN_OFFSET + HALO_OFFSET));
            }
        }

        /// <summary>
        /// Builds the relative texture path with the index zero-padded to four digits, so 7 becomes
        /// face-0007.png.
        /// </summary>
        private string MakeFacePath(int index)
        {
            return $@"Yserbius\Textures\Faces\face-{index:D4}.png";
        }

        /// <summary>
        /// Unpacks the array by position and treats any absent entry as 0, so an empty array gives
        /// gender input 0, the first face and no other parts.
        /// </summary>
        private void SetAppearance(ushort[] data, ushort halo)
        {
            ushort cGender = (ushort)(data.Length < 1 ? 0 : data[0]);
            ushort cFace = (ushort)(data.Length < 2 ? 0 : data[1]);// Ys legacy game uses face instead of skin
            ushort cHair = (ushort)(data.Length < 3 ? 0 : data[2]);
            ushort cClothing = (ushort)(data.Length < 4 ? 0 : data[3]);
            ushort cNose = (ushort)(data.Length < 5 ? 0 : data[4]);
            ushort cEyes = (ushort)(data.Length < 6 ? 0 : data[5]);
            ushort cBeard = (ushort)(data.Length < 7 ? 0 : data[6]);

            SetAppearance(cGender, cFace, cHair, cClothing, cNose, cEyes, cBeard, halo);
            SetAllMustRefresh();
        }
        /// <summary>
        /// Gender input 0 is stored as the female value 1 and any other input as male 0. Assigning
        /// through the properties applies each limit and dirty flag.
        /// </summary>
        private void SetAppearance(ushort gender, ushort face, ushort hair, ushort clothing, ushort nose, ushort eyes, ushort beard, ushort halo)
        {
            Gender = gender == GENDER_MALE ? GENDER_FEMALE : GENDER_MALE;
            Face = face;
            Clothing = clothing;
            Hair = hair;
            Nose = nose;
            Eyes = eyes;
            Beard = beard;
            Halo = halo;
        }
    }
}
