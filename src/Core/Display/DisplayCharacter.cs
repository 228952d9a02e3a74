using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI.Text;


namespace BELRIRA.Core.Display
{
	/// <summary>
	/// A character.
	/// </summary>
	internal struct DisplayCharacter
	{
		#region Fields

		internal readonly char Char;
		internal readonly BelriraTexture Texture;
		internal readonly Vector3 Position;
		internal readonly Vector2 Size;
		internal readonly Vector4 UV;
		internal readonly Color Hue;
		internal readonly float DataZ;

		#endregion

		/// <summary>
		/// Clips the rendered characters to the source rectangle and offsets them
		/// into the destination rectangle. Characters without a texture or wholly
		/// outside the source rectangle are skipped.
		/// </summary>
		/// <param name="text">A RenderedTextChar array.</param>
		/// <param name="dest">A destination rectangle.</param>
		/// <param name="src">A source rectangle.</param>
		/// <returns>The drawable characters.</returns>
		internal static IEnumerable<DisplayCharacter> GetDrawableChars(RenderedTextChar[] text, RectangleF dest, RectangleF src)
		{
			for (int i = 0; i < text.Length; i++)
			{
				RenderedTextChar ch = text[i];

				if (ch.Texture == null)
				{
					continue;
				}

				float drawX = ch.Position.X - src.X;
				float drawY = ch.Position.Y - src.Y;
				Vector3 inPosition = new Vector3(drawX + dest.X, drawY + dest.Y, 0);
				Vector2 inSize = ch.Size;
				Vector4 inUV = ch.UV;

				if (drawY < 0)
				{
					if (drawY <= -inSize.Y)
					{
						continue;
					}
					inPosition.Y -= drawY;
					inSize.Y += drawY;
					inUV.Y -= drawY / ch.Texture.Height;
				}

				if (drawY + ch.Size.Y > src.Height)
				{
					if (drawY >= src.Height)
					{
						continue;
					}
					float negativeChange = drawY + ch.Size.Y - src.Height;
					inSize.Y -= negativeChange;
					inUV.W -= negativeChange / ch.Texture.Height;
				}

				if (drawX < 0)
				{
					if (drawX <= -inSize.X)
					{
						continue;
					}
					inPosition.X -= drawX;
					inSize.X += drawX;
					inUV.X -= drawX / ch.Texture.Width;
				}

				if (drawX + ch.Size.X > src.Width)
				{
					if (drawX >= src.Width)
					{
						continue;
					}

					float negativeChange = drawX + ch.Size.X - src.Width;
					inSize.X -= negativeChange;
					inUV.Z -= negativeChange / ch.Texture.Width;
				}

				yield return new DisplayCharacter(ch.Char, ch.Texture, inPosition, inSize, inUV, ch.Hue, ch.Data.Z);
			}
		}

		/// <summary>
		/// Creates a DisplayCharacter.
		/// </summary>
		/// <param name="ch">A char.</param>
		/// <param name="texture">A texture.</param>
		/// <param name="position">A Vector3</param>
		/// <param name="size">A Vector2</param>
		/// <param name="uv">A Vector4</param>
		/// <param name="hue">A Color</param>
		/// <param name="z">A z-index</param>
		internal DisplayCharacter(char ch, BelriraTexture texture, Vector3 position, Vector2 size, Vector4 uv, Color hue, float z)
		{
			Char = ch;
			Texture = texture;
			Position = position;
			Size = size;
			UV = uv;
			Hue = hue;
			DataZ = z;
		}

		public override string ToString()
		{
			return $"{Char}";
		}
	}
}
