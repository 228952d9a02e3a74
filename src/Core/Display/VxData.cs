using BELRIRA.Assets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display
{
	/// <summary>
	/// This is the Vertex structure passed to the Shader, containing
	/// the data to tell the Shader what to draw (and how to draw it).
	/// 
	/// Has these fields in sequential order, as described in VertexDeclaration;
	/// 	position	(VertexElementUsage.Position, 0)
	/// 	uv			(VertexElementUsage.TextureCoordinate, 0)
	/// 	data		(VertexElementUsage.TextureCoordinate, 1)
	/// 	normal		(VertexElementUsage.Normal, 0)
	/// 	hue			(VertexElementUsage.Color, 0)
	/// 
	/// Important metric: struct is size of 52 bytes. (sizeof(Vector3) + sizeof(Vector2) + sizeof(Vector4) + sizeof(Vector3) + sizeof(Color) = 12 + 8 + 16 + 12 + 4 = 52)
	/// </summary>
	public struct VxData : IVertexType
	{
		internal Vector3 Position;
		internal Vector2 UV;
		internal Vector4 Data;
		internal Vector3 Normal;
		internal Color Hue;

		VertexDeclaration IVertexType.VertexDeclaration => VertexDeclaration;
		internal static int SizeInBytes => 52;
		
		/// <summary>
		/// Matches the order of the struct's fields.
		/// 
		/// Field       - Format    - Usage         - Index
		/// Position    - Vector3   - Position      - 0
		/// UV          - Vector2   - TexCoord      - 0
		/// Data        - Vector4   - TexCoord      - 1
		/// Normal      - Vector3   - Normal        - 0
		/// Hue         - Color     - Color         - 0
		/// </summary>
		internal static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			// Position          Vector3
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),

			// Texture Coordinate  Vector2
			new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),

			// Data  Vector4
			new VertexElement(20, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),

			// Normal            Vector3
			new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),

			// Color             4 * Byte
			new VertexElement(48, VertexElementFormat.Color, VertexElementUsage.Color, 0)
		);

		internal static VxData[] CreateBillboard(Vector3 position,
			BelriraTexture texture, float xoffset = 0f, float yoffset = 0f, float width = 0f, float height = 0f, Color? hue = null)
		{
			if (width == 0f)
			{
				width = texture.LocalWidth;
			}
			if (height == 0f)
			{
				height = texture.LocalHeight;
			}
			if (hue == null)
			{
				hue = Color.White;
			}
			
			float x1 = width * -0.5f; // left
			float y1 = height - yoffset; // top
			float x2 = width * 0.5f; // right
			float y2 = -yoffset; // bottom

			// NOTE: a billboard is not a PreTransformedQuad because we need to work on it each frame.
			VxData[] billboard = {
				new VxData(position, new Vector2(texture.LocalUV.X, texture.LocalUV.Y), hue.Value, Vector3.Zero, new Vector4(x1, y1, 0f, 2f)), // Top Left
				new VxData(position, new Vector2(texture.LocalUV.Z, texture.LocalUV.Y), hue.Value, Vector3.Zero, new Vector4(x2, y1, 0f, 2f)), // Top Right
				new VxData(position, new Vector2(texture.LocalUV.X, texture.LocalUV.W), hue.Value, Vector3.Zero, new Vector4(x1, y2, 0f, 2f)), // Bottom Left
				new VxData(position, new Vector2(texture.LocalUV.Z, texture.LocalUV.W), hue.Value, Vector3.Zero, new Vector4(x2, y2, 0f, 2f)), // Bottom Right
			};
			return billboard;
		}

		/// <summary>
		/// Returns a free-floating copy of this vertices array.
		/// </summary>
		internal static VxData[] Copy(VxData[] vs)
		{
			VxData[] vs_copy = new VxData[vs.Length];
			for (int i = 0; i < vs.Length; i++)
			{
				vs_copy[i] = vs[i];
			}

			return vs_copy;
		}

		internal static void SetBillboardPosition(VxData[] v, Vector3 position)
		{
			ref VxData top_left = ref v[0];
			ref VxData top_right = ref v[1];
			ref VxData bottom_left = ref v[2];
			ref VxData bottom_right = ref v[3];
			top_left.Position = top_right.Position = bottom_left.Position = bottom_right.Position = position;
		}

		internal static void SetBillboardSizeData(VxData[] vs, BelriraTexture texture, float xoffset = 0f, float yoffset = 0f, float width = 0f, float height = 0f)
		{
			if (width == 0f)
			{
				width = texture.LocalWidth;
			}
			if (height == 0f)
			{
				height = texture.LocalHeight;
			}
			float x1 = width * -0.5f;
			float y1 = height - yoffset;
			float x2 = width * 0.5f;
			float y2 = -yoffset;

			vs[0].UV = new Vector2(texture.LocalUV.X, texture.LocalUV.Y); //Top Left
			vs[0].Data.X = x1;
			vs[0].Data.Y = y1;

			vs[1].UV = new Vector2(texture.LocalUV.Z, texture.LocalUV.Y); //Top Right
			vs[1].Data.X = x2;
			vs[1].Data.Y = y1;

			vs[2].UV = new Vector2(texture.LocalUV.X, texture.LocalUV.W); //Bottom Left
			vs[2].Data.X = x1;
			vs[2].Data.Y = y2;

			vs[3].UV = new Vector2(texture.LocalUV.Z, texture.LocalUV.W); //Bottom Right
			vs[3].Data.X = x2;
			vs[3].Data.Y = y2;
		}

		internal VxData(Vector3 position, Vector2 uv, Color hue, Vector3 normal, Vector4 data)
		{
			Position = position;
			UV = uv;
			Data = data;
			Normal = normal;
			Hue = hue;
		}

		public override string ToString()
		{
			return $"p={Position.X:0},{Position.Y:0},{Position.Z:0.0} uv={UV.X:0.00},{UV.Y:0.00}";
		}
	}
}
