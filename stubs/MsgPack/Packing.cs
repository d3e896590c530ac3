// Stand-in for MsgPack.Cli's packing and unpacking of MessagePackObject; the wire format is handed on to the MessagePack package.
using System;
using System.Buffers;
using System.Collections.Generic;
using MessagePack;

namespace MsgPack
{
	public static class Packing
	{
		public static byte[] Pack(MessagePackObject obj)
		{
			var buffer = new ArrayBufferWriter<byte>();
			var writer = new MessagePackWriter(buffer);
			Write(ref writer, obj);
			writer.Flush();
			return buffer.WrittenSpan.ToArray();
		}

		static void Write(ref MessagePackWriter writer, MessagePackObject obj)
		{
			switch (obj.Value)
			{
				case null: writer.WriteNil(); break;
				case bool b: writer.Write(b); break;
				case long l: writer.Write(l); break;
				case ulong u: writer.Write(u); break;
				case double d: writer.Write(d); break;
				case string s: writer.Write(s); break;
				case byte[] bytes: writer.Write(bytes); break;
				case IList<MessagePackObject> list:
					writer.WriteArrayHeader(list.Count);
					foreach (var item in list)
						Write(ref writer, item);
					break;
				case MessagePackObjectDictionary map:
					writer.WriteMapHeader(map.Count);
					foreach (var pair in map)
					{
						Write(ref writer, pair.Key);
						Write(ref writer, pair.Value);
					}
					break;
			}
		}
	}

	public static class Unpacking
	{
		/// <summary>The one object the data holds; throws on malformed or trailing data.</summary>
		public static MessagePackObject UnpackObject(byte[] data)
		{
			var reader = new MessagePackReader(new ReadOnlyMemory<byte>(data));
			var obj = Read(ref reader);
			// Trailing bytes throw in this stub. MsgPack.Cli's byte-array UnpackObject reads the
			// first object and reports how many bytes it used.
			if (!reader.End)
				throw new FormatException("Extra bytes after the MessagePack object.");
			return obj;
		}

		static MessagePackObject Read(ref MessagePackReader reader)
		{
			switch (reader.NextMessagePackType)
			{
				case MessagePackType.Nil:
					reader.ReadNil();
					return MessagePackObject.Nil;
				case MessagePackType.Boolean:
					return reader.ReadBoolean();
				case MessagePackType.Integer:
					return reader.NextCode == MessagePackCode.UInt64 ? new MessagePackObject(reader.ReadUInt64()) : reader.ReadInt64();
				case MessagePackType.Float:
					return reader.ReadDouble();
				case MessagePackType.String:
					return reader.ReadString();
				case MessagePackType.Binary:
					return reader.ReadBytes()?.ToArray();
				case MessagePackType.Array:
					int count = reader.ReadArrayHeader();
					var list = new List<MessagePackObject>(count);
					for (int i = 0; i < count; i++)
						list.Add(Read(ref reader));
					return new MessagePackObject(list);
				case MessagePackType.Map:
					int pairs = reader.ReadMapHeader();
					var map = new MessagePackObjectDictionary();
					for (int i = 0; i < pairs; i++)
					{
						var key = Read(ref reader);
						map[key] = Read(ref reader);
					}
					return new MessagePackObject(map);
				// Extension types end here with a FormatException, whereas MsgPack.Cli reads them
				// as MessagePackExtendedTypeObject values.
				default:
					throw new FormatException("Unsupported MessagePack type " + reader.NextMessagePackType + ".");
			}
		}
	}
}
