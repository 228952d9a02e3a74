/*
 * Base node for packaged 3D objects: it reads the common header (identifier, version 3, flags,
 * name, child IDs and optional effect, position, texture and bounds sections) and holds the shared
 * render, bounds and collision fields. Loading has two phases. The constructor keeps child IDs and
 * texture paths as strings. ResolveChildren or ResolvePartsFromDirectory later turns them into
 * objects and textures and clears the string arrays, so each is resolved only once. Children can
 * also be attached with AddChild and enumerated with GetChildren.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Core;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;

namespace BELRIRA.Assets.Geometry
{
	public class BelriraObject
	{
		internal const uint BelriraObjectFlagGroupModelParent = 0x01; //This is a 3d model, we dont actually render it
		internal const uint BelriraObjectFlagIsExterior = 0x02;       //Exterior models dont always render
		internal const uint BelriraObjectFlagIsInterior = 0x04;       //Interior models dont always render
		internal const uint BelriraObjectFlagAlwaysDraw = 0x08;

		/// <summary>
		/// Raw flag bits from the header; the constants above are tested against these bits.
		/// </summary>
		internal uint Flags;
		internal string Name;

		internal BelriraObjectPosition Position;
		internal IBelriraTexture[] Textures;
		internal string Effect;

		internal BoundingBox BoundsBox; //Maximum extents of this object and its children
		/// <summary>
		/// Derived from BoundsBox when the file has a bounds section.
		/// </summary>
		internal BoundingSphere BoundsSphere;

		internal BoundingBox CollisionBox;
		/// <summary>
		/// Encloses CollisionBox; CollisionIndices index into CollisionVertices.
		/// </summary>
		internal BoundingSphere CollisionSphere;
		internal Vector3[] CollisionVertices;
		internal short[] CollisionIndices;

		private List<BelriraObject> _Children;

		/// <summary>
		/// Names read from the file, kept until a resolve call replaces them and then set back to
		/// null.
		/// </summary>
		private string[] _ChildrenIDs;
		private string[] _TexturePaths;

		internal static BelriraObject Load(string path)
		{
			BelriraObject file = new BelriraObject(CoreBusServices.Get<LPKFileSystem>().GetFileReader(path));
			file.ResolveChildren(null);

			return file;
		}

		/// <summary>
		/// Reads only the identifier, version and flags and checks neither the identifier nor the
		/// version; returns false only when no reader could be opened.
		/// </summary>
		internal static bool TryGetHeader(string path, out uint flags)
		{
			IReader file = CoreBusServices.Get<LPKFileSystem>().GetFileReader(path);
			if (file == null)
			{
				flags = 0;
				return false;
			}

			file.ReadInt(); //4
			file.Read7BitInt(); //version
			flags = file.ReadUInt(); //flags

			return true;
		}

		internal virtual string FileIdentifier
		{
			get { return "XPTo"; }
		}

		internal bool	IsRendered					= true;
		internal bool	IsShadowReceiver			= true;
		internal bool	IsDecalHeightDependent		= true;

		/// <summary>
		/// Every optional section is preceded by a bool, and the sections must be read in this
		/// order: effect, position, texture paths, bounds.
		/// </summary>
		internal BelriraObject(IReader reader)
		{
			if (!reader.ReadFourBytes(FileIdentifier))
				throw new Exception(String.Format("BelriraObject: File is not {0}", GetType()));

			int vers = reader.Read7BitInt();
			if (vers != 3)
				throw new Exception(String.Format("BelriraObject: Unhandled version {0}", vers));

			Flags = reader.ReadUInt();
			Name = reader.ReadAsciiPrefix();

			int childCount = reader.Read7BitInt();
			// With no children, _ChildrenIDs stays null, which both resolve methods treat as
			// nothing to do.
			if (childCount > 0)
			{
				_ChildrenIDs = new string[childCount];
				for (int i = 0; i < childCount; ++i)
					_ChildrenIDs[i] = reader.ReadAsciiPrefix();
			}

			if (reader.ReadBool())
				Effect = reader.ReadAsciiPrefix();

			if (reader.ReadBool())
				Position = new BelriraObjectPosition(reader);

			if (reader.ReadBool())
			{
				_TexturePaths = new string[reader.Read7BitInt()];
				for (int i = 0; i < _TexturePaths.Length; ++i)
					_TexturePaths[i] = reader.ReadAsciiPrefix();
			}

			if (reader.ReadBool())
			{
				BoundsBox = new BoundingBox(ReadVector3(reader), ReadVector3(reader));
				BoundsSphere = BoundingSphere.CreateFromBoundingBox(BoundsBox);
			}
		}

		internal BelriraObject(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Returns the child as its own type so the call can be chained.
		/// </summary>
		internal T AddChild<T>(T child) where T : BelriraObject
		{
			if (_Children == null)
				_Children = new List<BelriraObject>();

			_Children.Add(child);

			return child;
		}

		internal IEnumerable<BelriraObject> GetChildren()
		{
			if (_Children != null)
				foreach (BelriraObject x in _Children)
					yield return x;
		}

		/// <summary>
		/// A null list skips child resolution and keeps _ChildrenIDs, so ResolvePartsFromDirectory
		/// can still use them. Texture loading and the default effect happen in either case.
		/// Resolved children replace any list built through AddChild.
		/// </summary>
		internal void ResolveChildren(BelriraObjectList list)
		{
			if (list != null && _ChildrenIDs != null)
			{
				_Children = new List<BelriraObject>(_ChildrenIDs.Length);
				for (int i = 0; i < _ChildrenIDs.Length; ++i)
					_Children.Add(list.FindObject(_ChildrenIDs[i]));

				_ChildrenIDs = null;
			}

			if (_TexturePaths != null)
			{
				Textures = new IBelriraTexture[_TexturePaths.Length];
				for (int i = 0; i < Textures.Length; ++i)
					Textures[i] = String.IsNullOrEmpty(_TexturePaths[i]) ? null : BelriraTexture.FromFile(_TexturePaths[i]);

				_TexturePaths = null;
			}

			// Objects with no effect section default to the "model" effect.
			if (Effect == null)
				Effect = "model";
		}

		/// <summary>
		/// A child that getModel cannot supply throws, naming its ID; textures and the effect are
		/// left untouched.
		/// </summary>
		internal void ResolvePartsFromDirectory(Func<string, BelriraObject> getModel)
		{
			if (_ChildrenIDs != null)
			{
				_Children = new List<BelriraObject>(_ChildrenIDs.Length);
				for (int i = 0; i < _ChildrenIDs.Length; ++i)
				{
					var model = getModel(_ChildrenIDs[i]);
					if (model == null)
						throw new Exception("BelriraObject.ResolvePartsFromDirectory: could not load " + _ChildrenIDs[i]);
					_Children.Add(model);
				}

				_ChildrenIDs = null;
			}
		}

		public override String ToString()
		{
			return Name;
		}

		internal static Vector2 ReadVector2(IReader reader)
		{
			return new Vector2(reader.ReadFloat(), reader.ReadFloat());
		}

		internal static Vector3 ReadVector3(IReader reader)
		{
			return new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
		}

		/// <summary>
		/// Four bytes in red, green, blue, alpha order.
		/// </summary>
		internal static Color ReadColor(IReader reader)
		{
			return new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
		}
	}
}
