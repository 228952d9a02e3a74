/*
 * Shows one mobile's buffs as a grid of small icons, with a tooltip for the icon under the mouse.
 * Update keeps _Icons matched to the mobile's buff list, empties it while the mobile is dead, and
 * loads each icon file's texture only once. Draw and the mouse hit test both place entry i through
 * GetPositionFromIndex, so what is drawn and what is hit always agree. Icons fill a group row by
 * row, and each further group is shifted by the group offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Buffs;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
	internal class UiBuffIconList : IconInput
	{
		private readonly Int32 _RowsPerGrp;
		private readonly Int32 _ColsPerGrp;
		private readonly Int32 _IconWidth;
		private readonly Int32 _IconHeight;
		private readonly Int32 _IconSpacingX;
		private readonly Int32 _IconSpacingY;
		private readonly Point _OffsetNextGroup;

		private Int32 GrpCount => this._RowsPerGrp * this._ColsPerGrp;

		private readonly IMobile _Mobile;

		private readonly List<ABuff> _Icons = new List<ABuff>();
		private readonly Dictionary<Int32, IBelriraTexture> _IconTextures = new Dictionary<Int32, IBelriraTexture>();
		private Int32 _IconMouseOver = -1;

		public UiBuffIconList(IMobile m, Int32 countRowsPerGroup, Int32 countColumnsPerGroup, Point offsetNextGroup, Int32 iconW = 12, Int32 iconH = 12, Int32 iconSpaceX = 14, Int32 iconSpaceY = 14)
			: base()
		{
			this._IconWidth = iconW;
			this._IconHeight = iconH;
			this._IconSpacingX = iconSpaceX;
			this._IconSpacingY = iconSpaceY;

			// The size covers the first group plus one group placed at the offset. For example,
			// with offset (50, 0), three columns, spacing 14 and icon width 12, Width is 50 + 28 +
			// 12 = 90.
			this.Width = offsetNextGroup.X + (countColumnsPerGroup - 1) * this._IconSpacingX + this._IconWidth;
			this.Height = offsetNextGroup.Y + (countRowsPerGroup - 1) * this._IconSpacingY + this._IconHeight;

			this.Layer = UILayer.OverDefault;
			this._RowsPerGrp = countRowsPerGroup;
			this._ColsPerGrp = countColumnsPerGroup;
			this._OffsetNextGroup = offsetNextGroup;
			this._Mobile = m;
			this._CreateTooltipOnMouseOver = this.CreateMouseOverTooltip;
		}

		internal override void Update(Double totalSeconds, Double frameSeconds)
		{
			// A dead mobile shows no buffs. Otherwise stale entries are dropped when no buff
			// matches them by reference, and the i-- after RemoveAt makes sure the entry that
			// shifts into slot i is checked too.
			if (this._Mobile.IsDead)
				this._Icons.Clear();
			else
			{
				// Clean up old buffs
				for (Int32 i = 0; i < this._Icons.Count; i++)
					if (this._Mobile.Buffs.All().Where(d => d == this._Icons[i]).FirstOrDefault() == null)
						this._Icons.RemoveAt(i--);

				// Add new buffs
				foreach (ABuff b in this._Mobile.Buffs.All())
				{
					if (!this._Icons.Contains(b))
					{
						this._Icons.Add(b);

						// Textures are keyed by icon file and kept for the control's lifetime, so
						// buffs that share a file load it once.
						if (!this._IconTextures.ContainsKey(b.IconFile))
						{
							IBelriraTexture texture = BelriraTexture.FromFile(Legacy.Assets.Icons.MedievaIconFile.GetFullPathFromEnum(b.IconFile));
							this._IconTextures[b.IconFile] = texture;
						}
					}
				}
			}

			base.Update(totalSeconds, frameSeconds);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, Double totalSeconds)
		{
			for (Int32 i = 0; i < this._Icons.Count; i++)
			{
				ABuff buff = this._Icons[i];

				this.GetPositionFromIndex(i, out Int32 px, out Int32 py);

				this.DrawRectFilled(batch, new Rectangle(px, py, this._IconWidth, this._IconHeight), Colors.GreyDark);

				if (this._IconTextures.TryGetValue(buff.IconFile, out IBelriraTexture tex) && tex != null)
				{
					Vector4 source;

					// UInt16.MaxValue marks an icon that uses its whole texture. Each side is
					// inset by an eighth of the icon's size in texture units, so a 12-pixel icon
					// on a 48-pixel texture trims 12 / 48 / 8 = 1/32 from each side.
					if (buff.IconIndex == UInt16.MaxValue)
					{
						// Full Texture
						Single uMin = (Single)this._IconWidth / tex.LocalWidth / 8;
						Single vMin = (Single)this._IconHeight / tex.LocalHeight / 8;

						Single uMax = 1f - uMin;
						Single vMax = 1f - vMin;

						source = new Vector4(uMin, vMin, uMax, vMax);
					}
					else
					{
						// Otherwise IconIndex picks one cell of a sheet, and that cell's UV box is
						// shrunk by 4 texture pixels on every side.
						source = tex.GetSpriteUVsFromIndexedIcon(buff.IconIndex, 32);

						// account for the 4px we want to hide the border
						source.X += 4f / tex.LocalWidth;
						source.Y += 4f / tex.LocalHeight;

						source.Z -= 4f / tex.LocalWidth;
						source.W -= 4f / tex.LocalHeight;
					}

					batch.DrawUI(tex, new Vector3(position.X + px, position.Y + py, 0f), new Vector2(this._IconWidth, this._IconHeight), source);
				}

				this.DrawRect(batch, new Rectangle(px, py, this._IconWidth, this._IconHeight), Colors.EdgeBlack);
			}

			base.Draw(batch, position, totalSeconds);
		}
		protected override void MouseOver(Int32 x, Int32 y)
		{
			Int32 index = this.GetIndexFromMousePosition(x, y);
			// Moving onto another icon, or off every icon (-1), disposes of the old tooltip so
			// that the next one is built for the new index.
			if (index != this._IconMouseOver)
			{
				this.DisposeOfToolTip();
				this._IconMouseOver = index;
			}

			base.MouseOver(x, y);
		}
		private AControl CreateMouseOverTooltip(AControl c, Int32 x, Int32 y)
		{
			Int32 index = this.GetIndexFromMousePosition(x, y);
			if (index != this._IconMouseOver)
			{
				this.DisposeOfToolTip();
				this._IconMouseOver = index;
			}

			// Returning null shows no tooltip over the gaps between icons.
			if (index == -1 || index >= this._Icons.Count)
				return null;

			this.GetPositionFromIndex(index, out Int32 px, out Int32 py);

			ABuff d = this._Icons[index];
			return UiWindowToolTipBuff.Show(d, this.ScreenX + px + this._IconWidth - 1, this.ScreenX + px + 1, this.ScreenY + py);
		}

		protected Int32 GetIndexFromMousePosition(Int32 x, Int32 y)
		{
			for (Int32 i = 0; i < this._Icons.Count; i++)
			{
				this.GetPositionFromIndex(i, out Int32 ix, out Int32 iy);

				if (new Rectangle(ix, iy, this._IconWidth, this._IconHeight).Contains(x, y))
					return i;
			}

			return -1;
		}
		protected void GetPositionFromIndex(Int32 i, out Int32 px, out Int32 py)
		{
			// For example, with three columns, two rows, spacing 14 and group offset (50, 0), i =
			// 7 falls in group 7 / 6 = 1, column 7 % 3 = 1 and row (7 % 6) / 3 = 0. That gives px
			// = 14 + 50 = 64 and py = 0.
			px = ((i % this._ColsPerGrp) * this._IconSpacingX) + (i / this.GrpCount) * this._OffsetNextGroup.X;
			py = (((i % this.GrpCount) / this._ColsPerGrp) * this._IconSpacingY) + (i / this.GrpCount) * this._OffsetNextGroup.Y;
		}
	}
}
