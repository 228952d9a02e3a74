/*
 * A part of a BelriraGeometryMesh drawn on its own: a run of the mesh's index list (start and
 * count), its render flags and the indexes of its textures in the object's texture list
 * (TextureIndex0 127 draws with the plain pixel). Read and written in this field order.
 */
namespace BELRIRA.Assets.Geometry
{
	class BelriraGeometrySubmesh
	{
		internal readonly int IndexStart;
		internal readonly int IndexCount;
		internal readonly BelriraRenderFlags RenderFlags;
		internal readonly int TextureIndex0;
		internal readonly int TextureIndex1;

		internal BelriraGeometrySubmesh(int indexStart, int indexCount, BelriraRenderFlags renderFlags, int textureIndex0, int textureIndex1)
		{
			IndexStart = indexStart;
			IndexCount = indexCount;
			RenderFlags = renderFlags;
			TextureIndex0 = textureIndex0;
			TextureIndex1 = textureIndex1;
		}
	}
}
