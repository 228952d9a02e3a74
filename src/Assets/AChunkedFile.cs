/*
 * Parses a stream of chunks, each an 8-byte header (4-byte identifier, 4-byte size) followed by
 * its payload, by dispatching every chunk to a method of the concrete subclass. Subclasses mark
 * handlers with ChunkHandlerAttribute and give them a void (IReader, int, int) signature. ReadFile
 * finds these by reflection, caches them per subclass type and checks that each handler consumes
 * exactly its chunk. A reader passed to the constructor is held in _Reader until Close, which the
 * finalizer also calls.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BELRIRA.Assets
{
	internal abstract class AChunkedFile
	{
		// caches methods marked as chunk handler for each file type
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _FileChunkHandlers = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		protected IReader _Reader;
		internal bool IsOpen => _Reader != null;

		protected AChunkedFile(IReader keepReaderOpen = null)
		{
			if (keepReaderOpen != null)
			{
				_Reader = keepReaderOpen;
			}
		}

		~AChunkedFile()
		{
			Close();
		}

		internal void Close()
		{
			if (_Reader != null)
			{
				_Reader.Dispose();
				_Reader = null;
			}
		}

		/// <summary>
		/// After a handler returns, stops early once the position reaches start + maxSize;
		/// otherwise reads until the reader's end.
		/// </summary>
		protected void ReadFile(IReader reader, int? maxSize = null, bool keepOpen = false)
		{
			long start = reader.Position;
			long length = reader.Length;

			while (reader.Position < length)
			{
				long chunkStart = reader.Position;

				if (!TryReadChunkHeader(reader, out string type, out int size))
				{
					throw new Exception($"{GetType()}: could not read chunk identifier at position {chunkStart}.");
				}

				// Keyed by the concrete subclass, so two subclasses can map the same identifier to
				// different handlers.
				if (!_FileChunkHandlers.TryGetValue(GetType(), out var methodDic))
				{
					methodDic = new Dictionary<string, MethodInfo>();
					_FileChunkHandlers[GetType()] = methodDic;
				}

				// Only a lookup that finds exactly one handler is cached; zero or several matches
				// throw each time they are met.
				if (!methodDic.TryGetValue(type, out var chunkMethod))
				{
					IEnumerable<MethodInfo> chunkMethods = GetChunkHandlerForIdentifier(type);
					if (chunkMethods.Count() == 0)
					{
						throw new Exception($"{GetType()}: no reader for chunk type '{type}' at {chunkStart}.");
					}
					else if (chunkMethods.Count() > 1)
					{
						throw new Exception($"{GetType()}: multiple reader for chunk type '{type}' at {chunkStart}.");
					}

					chunkMethod = chunkMethods.First();
					methodDic[type] = chunkMethod;
				}

				// Handlers receive the position just after the header and the payload size taken
				// from the header.
				chunkMethod.Invoke(this, new object[] { reader, (int)reader.Position, size });

				if (maxSize != null && reader.Position >= start + maxSize.Value)
				{
					break;
				}

				// The handler must leave the reader exactly at chunkStart + 8 + size, e.g. 128 for
				// a chunk at 100 of size 20; the maxSize break above skips this check.
				if (reader.Position < chunkStart + size + 8)
				{
					throw new Exception($"{GetType()}: remaining unhandled data for chunk type '{type}' at {reader.Position}.");
				}

				if (reader.Position > chunkStart + size + 8)
				{
					throw new Exception($"{GetType()}: exceeded data for chunk type '{type}' at {reader.Position}.");
				}
			}

			if (!keepOpen)
			{
				Close();
			}
		}

		internal delegate void ChunkHandlerMethod(IReader reader, int start, int size);

		/// <summary>
		/// Keeps methods whose return and parameter types equal ChunkHandlerMethod's and whose
		/// first ChunkHandlerAttribute carries this identifier.
		/// </summary>
		private IEnumerable<MethodInfo> GetChunkHandlerForIdentifier(string identifier)
		{
			return GetType()
				.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(d => IsMethodCompatibleWithDelegate<ChunkHandlerMethod>(d))
				.Where(d => d.GetCustomAttributes(typeof(ChunkHandlerAttribute), true).Length > 0
					&& ((ChunkHandlerAttribute)d.GetCustomAttributes(typeof(ChunkHandlerAttribute), true).FirstOrDefault()).Identifier == identifier);
		}

		/// <summary>
		/// Fails when fewer than 8 bytes remain; identifier bytes are reversed before ASCII
		/// decoding, so stored D, C, B, A yield "ABCD".
		/// </summary>
		private bool TryReadChunkHeader(IReader reader, out string identifier, out int size)
		{
			identifier = null;
			size = 0;

			if (reader.Length < reader.Position + 8)
			{
				return false;
			}

			var bytes = reader.ReadBytes(4);
			Array.Reverse(bytes);
			identifier = Encoding.ASCII.GetString(bytes);
			size = reader.ReadInt();

			return true;
		}

		private bool IsMethodCompatibleWithDelegate<T>(MethodInfo method) where T : class
		{
			var invoke = typeof(T).GetMethod("Invoke");
			var delParams = invoke.GetParameters().Select(x => x.ParameterType);
			var methodParams = method.GetParameters().Select(x => x.ParameterType);
			return invoke.ReturnType == method.ReturnType && delParams.SequenceEqual(methodParams);
		}

		protected static List<string> ReadAsciiPrefixList(IReader reader)
		{
			int count = reader.Read7BitInt();
			var list = new List<string>();
			for (int i = 0; i < count; i++)
			{
				list.Add(reader.ReadAsciiPrefix());
			}
			return list;
		}

		protected static Vector3 ReadVector3(IReader reader)
		{
			return new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
		}

		protected static Color ReadColor(IReader reader)
		{
			return new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
		}
	}
}
