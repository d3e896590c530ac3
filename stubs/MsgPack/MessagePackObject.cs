// Stand-in for MsgPack.Cli's object model: MessagePackObject (a value type whose default is nil) and its readers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MsgPack
{
	public struct MessagePackObject : IEquatable<MessagePackObject>
	{
		public static readonly MessagePackObject Nil = default;

		// null (nil), bool, long, ulong (above long.MaxValue), double, string, byte[], IList<MessagePackObject>,
		// MessagePackObjectDictionary.
		readonly object m_value;

		MessagePackObject(object value) { m_value = value; }
		public MessagePackObject(string value) : this((object)value) { }
		public MessagePackObject(bool value) : this((object)value) { }
		public MessagePackObject(long value) : this((object)value) { }
		public MessagePackObject(ulong value) : this(value <= long.MaxValue ? (object)(long)value : value) { }
		public MessagePackObject(double value) : this((object)value) { }
		public MessagePackObject(byte[] value) : this((object)value) { }
		public MessagePackObject(IList<MessagePackObject> value) : this((object)value) { }
		public MessagePackObject(MessagePackObjectDictionary value) : this((object)value) { }

		public static implicit operator MessagePackObject(string value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(bool value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(int value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(long value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(double value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(byte[] value) => new MessagePackObject(value);

		public bool IsNil => m_value == null;
		internal object Value => m_value;

		public MessagePackObjectDictionary AsDictionary() => IsNil ? null : As<MessagePackObjectDictionary>("map");
		public IList<MessagePackObject> AsList() => IsNil ? null : As<IList<MessagePackObject>>("array");

		public string AsString()
		{
			if (IsNil || m_value is string)
				return (string)m_value;
			return Encoding.UTF8.GetString(As<byte[]>("string"));
		}

		public bool AsBoolean() => As<bool>("boolean");

		public int AsInt32()
		{
			try
			{
				switch (m_value)
				{
					case long l: return checked((int)l);
					case double d: return checked((int)d);
				}
			}
			catch (OverflowException)
			{
			}
			throw Mismatch("Int32");
		}

		T As<T>(string kind) => m_value is T t ? t : throw Mismatch(kind);

		InvalidOperationException Mismatch(string kind)
		{
			return new InvalidOperationException("Do not convert " + (m_value == null ? "nil" : m_value.GetType().Name) + " MessagePackObject to " + kind + ".");
		}

		public override string ToString()
		{
			switch (m_value)
			{
				case null: return "null";
				case bool b: return b ? "true" : "false";
				case double d: return d.ToString(CultureInfo.InvariantCulture);
				case byte[] bytes: return BitConverter.ToString(bytes);
				case IList<MessagePackObject> list: return "[" + string.Join(", ", list) + "]";
				case MessagePackObjectDictionary map: return "{" + string.Join(", ", map.Select(p => p.Key + " : " + p.Value)) + "}";
				default: return Convert.ToString(m_value, CultureInfo.InvariantCulture);
			}
		}

		public bool Equals(MessagePackObject other)
		{
			object a = m_value, b = other.m_value;
			if (a == null || b == null)
				return a == b;
			if (a is string || a is byte[])
				return (b is string || b is byte[]) && AsString() == other.AsString();
			if (a is IList<MessagePackObject> la)
				return b is IList<MessagePackObject> lb && la.SequenceEqual(lb);
			if (a is MessagePackObjectDictionary ma)
				return b is MessagePackObjectDictionary mb && ma.Count == mb.Count
					&& ma.All(p => mb.TryGetValue(p.Key, out var v) && p.Value.Equals(v));
			if (a is double || b is double)
				return IsNumber(a) && IsNumber(b) && Convert.ToDouble(a) == Convert.ToDouble(b);
			return a.Equals(b);
		}

		static bool IsNumber(object o) => o is long || o is ulong || o is double;

		public override bool Equals(object obj) => obj is MessagePackObject other && Equals(other);

		public override int GetHashCode()
		{
			switch (m_value)
			{
				case null: return 0;
				case byte[] _: return AsString().GetHashCode();
				case long l: return ((double)l).GetHashCode();
				case ulong u: return ((double)u).GetHashCode();
				case IList<MessagePackObject> list: return list.Count;
				case MessagePackObjectDictionary map: return map.Count;
				default: return m_value.GetHashCode();
			}
		}

		public static bool operator ==(MessagePackObject left, MessagePackObject right) => left.Equals(right);
		public static bool operator !=(MessagePackObject left, MessagePackObject right) => !left.Equals(right);
	}
}

namespace MsgPack.Serialization
{
	// The code only names this namespace in `using`; an empty declaration does not cross the assembly, this holder does.
	internal static class NamespaceHolder
	{
	}
}
