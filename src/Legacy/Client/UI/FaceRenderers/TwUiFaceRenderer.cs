/*
 * Draws a layered character portrait for game ID 2 from numbered face images. Each part value
 * (face, clothing, hair, nose, eyes, beard, halo) is limited through the asset provider, and a
 * change flags that part's texture slot. Update then reloads only the flagged slots. Static
 * offsets computed in the constructor split one numbered image sequence into a male block followed
 * by a female block. Inside each block, sub-ranges are laid out per part. Draw scales the layers
 * from a 62x68 layout to the requested size and paints them in a fixed stacking order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI;
using BELRIRA.Assets;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Twinion;

namespace BELRIRA.Legacy.Client.UI.FaceRenderers
{
	internal class TwUiFaceRenderer : UiFaceRenderer.IFaceRenderer
	{
		/// <summary>
		/// Must run before a UiFaceRenderer asks for game ID 2, since that is how CheckFaceRenderer
		/// finds this type.
		/// </summary>
		public static void Initialize()
		{
			UiFaceRenderer.RegisterPlayerType(2, typeof(TwUiFaceRenderer));
		}

		public int GameID => 2;

		private readonly TwinionAssetProvider _Assets;
		/// <summary>
		/// Every instance shares these offsets, and each constructor recomputes them from the asset
		/// counts.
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
		/// These hold hair values as stored in _Hair, where 0 means no hair. Draw checks this list
		/// for _Gender 1 and the next list for _Gender 0, and skips the beard on a match.
		/// </summary>
		private static readonly UInt16[] FemaleHairsThatHideBeards = new UInt16[]
		{
			05, 13, 14
		};

		private static readonly UInt16[] MaleHairsThatHideBeards = new UInt16[]
		{
			06, 13, 14
		};

		private UInt16 _Gender;
		private UInt16 _Face;
		private UInt16 _Clothing;
		private UInt16 _Hair;
		private UInt16 _Nose;
		private UInt16 _Eyes;
		private UInt16 _Beard;
		private UInt16 _Halo;
		/// <summary>
		/// Slots are 0 face, 1 clothing, 2 hair, 3 nose, 4 eyes, 5 beard and 6 halo. The flag at
		/// the same index is set by the matching property and cleared when RefreshTextures reloads
		/// that slot.
		/// </summary>
		private readonly IBelriraTexture[] _Textures = new IBelriraTexture[7];
		private readonly bool[] _MustRefreshTextures = new bool[7];

		public TwUiFaceRenderer()
		{
			this._Assets = CoreBusServices.Get<TwinionAssetProvider>(true);

			BEGIN_OFFSET = 0;
			// NUM_TOTAL sums every part count except halos. Example with halos 1, faces 2,
			// clothings 3, hairs 4, noses 2, eyes 2 and beards 3: NUM_TOTAL is 16, FACE_OFFSET 1,
			// CLOTHING_OFFSET 3, HAIR_OFFSET 6, NOSE_OFFSET 10, EYE_OFFSET 12, BEARD_OFFSET 14 and
			// FEMALE_OFFSET 16.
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

			// Flags every slot so the first Update loads all textures.
			this.SetAllMustRefresh();
		}

		internal UInt16 Gender
		{
			get => this._Gender;
			set
			{
				// After Limit, any value of 2 or more becomes 1, so _Gender is only 0 or 1. A
				// change flags every slot because every part path depends on the gender block.
				value = this._Assets.Limit(value, 2);
				if (value >= 2) value = 1;
				if (this._Gender != value)
				{
					this._Gender = value;
					this.SetAllMustRefresh();
				}
			}
		}

		internal UInt16 Face
		{
			get => this._Face;
			set
			{
				// Setters flag their slot only when the limited value differs, so assigning the
				// same value again causes no reload.
				value = this._Assets.Limit(value, this._Assets.NUM_FACES);

				if (this._Face != value)
				{
					this._Face = value;
					this._MustRefreshTextures[0] = true;
				}
			}
		}

		internal UInt16 Hair
		{
			get => this._Hair;
			set
			{
				value = this._Assets.Limit(value, this._Assets.NUM_HAIRS);

				if (this._Hair != value)
				{
					this._Hair = value;
					this._MustRefreshTextures[2] = true;
				}
			}
		}

		internal UInt16 Clothing
		{
			get => this._Clothing;
			set
			{
				value = this._Assets.Limit(value, this._Assets.NUM_CLOTHINGS);

				if (this._Clothing != value)
				{
					this._Clothing = value;
					this._MustRefreshTextures[1] = true;
				}
			}
		}

		internal UInt16 Nose
		{
			get => this._Nose;
			set
			{
				value = this._Assets.Limit(value, this._Assets.NUM_NOSES);

				if (this._Nose != value)
				{
					this._Nose = value;
					this._MustRefreshTextures[3] = true;
				}
			}
		}

		internal UInt16 Eyes
		{
			get => this._Eyes;
			set
			{
				value = this._Assets.Limit(value, this._Assets.NUM_EYES);

				if (this._Eyes != value)
				{
					this._Eyes = value;
					this._MustRefreshTextures[4] = true;
				}
			}
		}

		internal UInt16 Beard
		{
			get => this._Beard;
			set
			{
				value = this._Assets.Limit(value, this._Assets.NUM_BEARDS);

				if (this._Beard != value)
				{
					this._Beard = value;
					this._MustRefreshTextures[5] = true;
				}
			}
		}

		internal UInt16 Halo
		{
			get => this._Halo;
			set
			{
				// Halo is limited against 1, and RefreshTextures treats any nonzero result as
				// showing the halo.
				value = this._Assets.Limit(value, 1);

				if (this._Halo != value)
				{
					this._Halo = value;
					this._MustRefreshTextures[6] = true;
				}
			}
		}

		private void SetAllMustRefresh()
		{
			for (Int32 i = 0; i < this._MustRefreshTextures.Length; i++)
			{
				this._MustRefreshTextures[i] = true;
			}
		}

		#region IFaceRenderer
		/// <summary>
		/// The player must be a TwPlayer, because the as-cast result is dereferenced directly. All
		/// slots are flagged again so every texture reloads even when no value changed.
		/// </summary>
		public void ChangeAppearance(GenericPlayer player)
		{
			this.SetAppearance((player as TwPlayer).Appearance, (UInt16)player.AppearanceHalo);
			this.SetAllMustRefresh();
		}

		public void ChangeAppearance(params UInt16[] appearanceData)
		{
			// Raw appearance data carries no halo, so the halo is always cleared here.
			this.SetAppearance(appearanceData, 0);
			this.SetAllMustRefresh();
		}

		/// <summary>
		/// Update unit (not necessarily each frame).<para />
		/// Override this yourself.
		/// </summary>
		public void Update()
		{
			this.RefreshTextures();
		}

		/// <summary>
		/// Draws unit (not necessarily each frame).<para />
		/// Override this yourself.
		/// </summary>
		/// <param name="batch">The current display batch.</param>
		/// <param name="position">The render position in screenspace.</param>
		public void Draw(IUIDisplayBatch batch, Point position, Int32 width, Int32 height, Single yStretch)
		{
			// Fills a dark blue background across the whole control rectangle before any layer is
			// drawn.
			this.DrawRectFilled(batch, new Rectangle(position.X, position.Y, width, height), new Color(0, 0, 48));

			// Offsets and texture sizes assume a 62x68 face. These ratios scale them to the
			// requested size, and hratio is also multiplied by yStretch.
			var wratio = (Single)width / 62;
			var hratio = yStretch * height / (Single)68;

			if (yStretch != 1)
			{
				batch.SetScissorRect(new Rectangle(position.X, position.Y, width, height));
				// Example: height 68 and yStretch 1.5 give (Int32)34.0 / 2 = 17. The face moves up
				// 17 pixels, so the scissor trims 17 pixels of overflow above and 17 below.
				position.Y -= (Int32)((Single)height * (yStretch - 1)) / 2;
			}

			// Layers paint in the order halo, face, clothing, eyes, nose, hair, beard, so later
			// layers cover earlier ones. Null slots are skipped.
			if (this._Textures[6] != null) { batch.DrawUI(this._Textures[6], new Vector3(position.X, position.Y, 0), new Vector2(this._Textures[6].LocalWidth * wratio, this._Textures[6].LocalHeight * hratio)); }
			if (this._Textures[0] != null) { batch.DrawUI(this._Textures[0], new Vector3(position.X, position.Y, 0), new Vector2(this._Textures[0].LocalWidth * wratio, this._Textures[0].LocalHeight * hratio)); }
			if (this._Textures[1] != null) { batch.DrawUI(this._Textures[1], new Vector3(position.X, position.Y + 35 * hratio, 0), new Vector2(this._Textures[1].LocalWidth * wratio, this._Textures[1].LocalHeight * hratio)); }
			if (this._Textures[4] != null) { batch.DrawUI(this._Textures[4], new Vector3(position.X + 23 * wratio, position.Y + 26 * hratio, 0), new Vector2(this._Textures[4].LocalWidth * wratio, this._Textures[4].LocalHeight * hratio)); }
			if (this._Textures[3] != null) { batch.DrawUI(this._Textures[3], new Vector3(position.X + 26 * wratio, position.Y + 25 * hratio, 0), new Vector2(this._Textures[3].LocalWidth * wratio, this._Textures[3].LocalHeight * hratio)); }
			if (this._Textures[2] != null) { batch.DrawUI(this._Textures[2], new Vector3(position.X, position.Y, 0), new Vector2(this._Textures[2].LocalWidth * wratio, this._Textures[2].LocalHeight * hratio)); }
			if (this._Textures[5] != null)
			{
				// The beard is skipped when _Gender 1 has hair 5, 13 or 14, or when _Gender 0 has
				// hair 6, 13 or 14.
				if (this._Gender != 1 || !TwUiFaceRenderer.FemaleHairsThatHideBeards.Contains(this._Hair))
				{
					if (this._Gender != 0 || !TwUiFaceRenderer.MaleHairsThatHideBeards.Contains(this._Hair))
					{
						batch.DrawUI(this._Textures[5], new Vector3(position.X + 15 * wratio, position.Y + 28 * hratio, 0), new Vector2(this._Textures[5].LocalWidth * wratio, this._Textures[5].LocalHeight * hratio));
					}
				}
			}

			if (yStretch != 1)
			{
				// Clears the scissor set above so later UI drawing is not clipped.
				batch.SetScissorRect(null);
			}
		}
		#endregion
		
		private void DrawRectFilled(IUIDisplayBatch batch, Rectangle rect, Color color)
		{
			batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(rect.X, rect.Y, 0), new Vector2(rect.Width, rect.Height), hue: color);
		}

		private void RefreshTextures()
		{
			// Picks the male or female block for every part except the halo.
			Int32 offset = (this._Gender == 0) ? TwUiFaceRenderer.MALE_OFFSET : TwUiFaceRenderer.FEMALE_OFFSET;

			if (this._MustRefreshTextures[0])
			{
				this._MustRefreshTextures[0] = false;

				// The face value is used directly, so face 0 is a real image. The other parts
				// treat 0 as none and subtract 1. Example with the counts above, _Gender 1 and
				// face 1: 16 + 1 + 1 = 18.
				this._Textures[0] = BelriraTexture.FromFile(this.MakeFacePath(offset + FACE_OFFSET + this._Face), null, false, false);
			}

			if (this._MustRefreshTextures[1])
			{
				this._MustRefreshTextures[1] = false;

				// Example with _Gender 0 and clothing 3: 0 + 3 + 3 - 1 = 5, the third clothing
				// image.
				this._Textures[1] = (this._Clothing == 0) ? null : BelriraTexture.FromFile(this.MakeFacePath(offset + CLOTHING_OFFSET + this._Clothing - 1), null, false, false);
			}

			if (this._MustRefreshTextures[3])
			{
				this._MustRefreshTextures[3] = false;
				
				this._Textures[3] = (this._Nose == 0) ? null : BelriraTexture.FromFile(this.MakeFacePath(offset + NOSE_OFFSET + this._Nose - 1), null, false, false);
			}

			if (this._MustRefreshTextures[4])
			{
				this._MustRefreshTextures[4] = false;
				
				this._Textures[4] = (this._Eyes == 0) ? null : BelriraTexture.FromFile(this.MakeFacePath(offset + EYE_OFFSET + this._Eyes - 1), null, false, false);
			}

			if (this._MustRefreshTextures[5])
			{
				this._MustRefreshTextures[5] = false;

				this._Textures[5] = (this._Beard == 0) ? null : BelriraTexture.FromFile(this.MakeFacePath(offset + BEARD_OFFSET + this._Beard - 1), null, false, false);
			}

			if (this._MustRefreshTextures[2])
			{
				this._MustRefreshTextures[2] = false;

				this._Textures[2] = (this._Hair == 0) ? null : BelriraTexture.FromFile(this.MakeFacePath(offset + HAIR_OFFSET + this._Hair - 1), null, false, false);
			}

			if (this._MustRefreshTextures[6])
			{
				this._MustRefreshTextures[6] = false;

				// The halo index is BEGIN_OFFSET plus HALO_OFFSET, both set to 0, so both genders
				// use face-0000.png.
				this._Textures[6] = (this._Halo == 0) ? null : BelriraTexture.FromFile(this.MakeFacePath(TwUiFaceRenderer.BEGIN_OFFSET + TwUiFaceRenderer.HALO_OFFSET), null, false, false);
			}
		}

		private String MakeFacePath(Int32 index)
		{
			// D4 zero-pads the index to four digits, so 18 becomes face-0018.png.
			return $@"Twinion\Textures\Faces\face-{index:D4}.png";
		}

		private void SetAppearance(UInt16[] data, UInt16 halo)
		{
			// Array order is gender, face, hair, clothing, nose, eyes, beard. Missing trailing
			// entries default to 0, so an empty array gives face 0 and no other parts.
			var gender = (data.Length < 1) ? (UInt16)0 : data[0];
			var face = (data.Length < 2) ? (UInt16)0 : data[1];
			var hair = (data.Length < 3) ? (UInt16)0 : data[2];
			var clothing = (data.Length < 4) ? (UInt16)0 : data[3];
			var nose = (data.Length < 5) ? (UInt16)0 : data[4];
			var eyes = (data.Length < 6) ? (UInt16)0 : data[5];
			var beard = (data.Length < 7) ? (UInt16)0 : data[6];
			this.SetAppearance(gender, face, hair, clothing, nose, eyes, beard, halo);

			this.SetAllMustRefresh();
		}

		private void SetAppearance(UInt16 gender, UInt16 face, UInt16 hair, UInt16 clothing, UInt16 nose, UInt16 eyes, UInt16 beard, UInt16 halo)
		{
			// Input gender 0 becomes _Gender 1, and any other input becomes _Gender 0. So data[0]
			// of 0 selects the female image block and the female beard-hiding list.
			this.Gender = (Byte)((gender == 0) ? 1 : 0);
			this.Face = face;
			this.Clothing = clothing;
			this.Hair = hair;
			this.Nose = nose;
			this.Eyes = eyes;
			this.Beard = beard;
			this.Halo = halo;
		}
	}
}
