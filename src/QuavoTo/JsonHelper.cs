/*
 * Converts objects to and from LitJson trees by reflection: ToJson builds a tree through the
 * recursive ToData and writes it out, and FromJson<T> parses text and rebuilds objects through the
 * recursive FromData. Each recursive call gets the declared type of the slot being filled, which
 * decides whether a "$type" tag is written and which type is built on reading. FindType resolves
 * each tag name once and keeps the result in a static cache shared by all calls. Empty text, or
 * text LitJson rejects with its JsonException, gives null or default(T) instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LitJson;

namespace QuavoTo
{
	/// <summary>
	/// JSON on LitJson for plain data classes: public fields (and read/write properties of classes), lists, arrays,
	/// string-keyed dictionaries, key/value pairs, enums as numbers and nullables. A value whose type differs from the
	/// declared one carries its type name under "$type", so lists of a base type come back with their subclasses.
	/// </summary>
	public static class JsonHelper
	{
		const string TypeKey = "$type";
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static string ToJson(object obj)
		{
			// The object's own type is passed as the declared type, so the root never gets a
			// "$type" tag; a null object becomes the literal text "null".
			JsonData data = ToData(obj, obj == null ? typeof(object) : obj.GetType());
			return data == null ? "null" : data.ToJson();
		}

		public static T FromJson<T>(string json)
		{
			JsonData data = FromJson(json);
			return data == null ? default(T) : (T)FromData(data, typeof(T));
		}

		/// <summary>The parsed tree, or null when the text is not JSON.</summary>
		public static JsonData FromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			try
			{
				return JsonMapper.ToObject(json);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static JsonData ToData(object value, Type declared)
		{
			if (value == null)
				return null;
			if (value is JsonData)
				return (JsonData)value;
			Type type = value.GetType();
			if (value is string || value is char)
				return new JsonData(value.ToString());
			if (value is bool)
				return new JsonData((bool)value);
			// Enums are written as their numbers, not their names; uint goes with the 64-bit group
			// because its values can exceed the int range.
			if (type.IsEnum || value is int || value is short || value is byte || value is sbyte || value is ushort)
				return new JsonData(Convert.ToInt32(value));
			if (value is uint || value is long || value is ulong)
				return new JsonData(Convert.ToInt64(value));
			// The float goes through its round-trip "R" text, so 0.1f is stored as 0.1 instead of
			// its widened double 0.10000000149011612.
			if (value is float)
				return new JsonData(double.Parse(((float)value).ToString("R", Inv), Inv));
			if (value is double || value is decimal)
				return new JsonData(Convert.ToDouble(value));

			JsonData data = new JsonData();
			if (value is IDictionary)
			{
				data.SetJsonType(JsonType.Object);
				// Keys are written with Convert.ToString, so the object's keys are always strings.
				Type valueType = GenericArg(type, typeof(IDictionary<,>), 1);
				foreach (DictionaryEntry e in (IDictionary)value)
					data[Convert.ToString(e.Key, Inv)] = ToData(e.Value, valueType);
				return data;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
			{
				data.SetJsonType(JsonType.Object);
				Type[] args = type.GetGenericArguments();
				data["Key"] = ToData(type.GetProperty("Key").GetValue(value), args[0]);
				data["Value"] = ToData(type.GetProperty("Value").GetValue(value), args[1]);
				return data;
			}
			// Strings were handled above, so only collections reach this branch, and only after
			// the dictionary and KeyValuePair cases.
			if (value is IEnumerable)
			{
				data.SetJsonType(JsonType.Array);
				Type itemType = type.IsArray ? type.GetElementType() : GenericArg(type, typeof(IEnumerable<>), 0);
				foreach (object item in (IEnumerable)value)
					data.Add(ToData(item, itemType));
				return data;
			}

			data.SetJsonType(JsonType.Object);
			// A Derived item in a List<Base> is declared as Base, so its object gets "$type":
			// "Namespace.Derived"; a slot declared as a struct is never tagged.
			if (type != declared && !declared.IsValueType)
				data[TypeKey] = type.FullName;
			foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				data[f.Name] = ToData(f.GetValue(value), f.FieldType);
			// Structs are written by their public fields only, and FromData also skips properties
			// for value types.
			if (!type.IsValueType)
			{
				foreach (PropertyInfo p in Properties(type))
					data[p.Name] = ToData(p.GetValue(value), p.PropertyType);
			}
			return data;
		}

		static object FromData(JsonData data, Type type)
		{
			if (data == null)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type == typeof(JsonData))
				return data;
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				type = underlying;

			// An untyped slot takes the JSON scalar's own type, and objects and arrays stay as
			// JsonData.
			if (type == typeof(object))
				return data.IsString ? (string)data : data.IsBoolean ? (bool)data : data.IsInt ? (int)data
					: data.IsLong ? (long)data : data.IsDouble ? (object)(double)data : data;
			if (type == typeof(string))
				return data.IsString ? (string)data : data.IsObject || data.IsArray ? data.ToJson() : data.ToString();
			if (type == typeof(bool))
				return data.IsBoolean ? (bool)data : bool.Parse(data.ToString());
			if (type.IsEnum)
				return data.IsString ? Enum.Parse(type, (string)data) : Enum.ToObject(type, Number(data));
			if (type.IsPrimitive || type == typeof(decimal))
				return Convert.ChangeType(Number(data), type, Inv);

			if (data.IsObject && data.Keys.Contains(TypeKey))
			{
				// The tag is used only when FindType returns a type assignable to the declared
				// one; otherwise the declared type is built.
				Type tagged = FindType((string)data[TypeKey], type);
				if (tagged != null)
					type = tagged;
			}
			if (type.IsArray)
			{
				Type itemType = type.GetElementType();
				Array array = Array.CreateInstance(itemType, data.Count);
				for (int i = 0; i < data.Count; i++)
					array.SetValue(FromData(data[i], itemType), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
			{
				Type[] args = type.GetGenericArguments();
				return Activator.CreateInstance(type, FromData(Member(data, "Key"), args[0]), FromData(Member(data, "Value"), args[1]));
			}
			if (type.IsAbstract || type.IsInterface)
				return null;

			// Passing true lets Activator.CreateInstance use a non-public parameterless
			// constructor.
			object obj = Activator.CreateInstance(type, true);
			if (obj is IDictionary)
			{
				Type valueType = GenericArg(type, typeof(IDictionary<,>), 1);
				foreach (string key in data.Keys)
					((IDictionary)obj)[key] = FromData(data[key], valueType);
				return obj;
			}
			if (obj is IList)
			{
				Type itemType = GenericArg(type, typeof(IEnumerable<>), 0);
				for (int i = 0; i < data.Count; i++)
					((IList)obj).Add(FromData(data[i], itemType));
				return obj;
			}
			// A scalar given for a class gives a fresh, unfilled instance.
			if (!data.IsObject)
				return obj;
			foreach (string key in data.Keys)
			{
				// Keys that match no public field or writable property, "$type" among them, are
				// skipped.
				FieldInfo f = type.GetField(key, BindingFlags.Public | BindingFlags.Instance);
				if (f != null)
				{
					f.SetValue(obj, FromData(data[key], f.FieldType));
					continue;
				}
				PropertyInfo p = type.IsValueType ? null : type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
				if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
					p.SetValue(obj, FromData(data[key], p.PropertyType));
			}
			return obj;
		}

		static IEnumerable<PropertyInfo> Properties(Type type)
		{
			foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
					yield return p;
			}
		}

		static JsonData Member(JsonData data, string key)
		{
			return data.Keys.Contains(key) ? data[key] : null;
		}

		static object Number(JsonData data)
		{
			if (data.IsInt) return (int)data;
			if (data.IsLong) return (long)data;
			if (data.IsDouble) return (double)data;
			// Used for numbers that arrive as JSON strings, e.g. "12" becomes 12.0.
			return double.Parse(data.ToString(), Inv);
		}

		static Type GenericArg(Type type, Type generic, int index)
		{
			// When no interface matches, as with a non-generic collection, the items are handled
			// as object.
			foreach (Type i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == generic)
					return i.GetGenericArguments()[index];
			}
			return typeof(object);
		}

		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		static Type FindType(string name, Type declared)
		{
			Type type;
			if (s_types.TryGetValue(name, out type))
				return type;
			// The declared type's assembly is searched first, then every loaded assembly in turn.
			type = declared.Assembly.GetType(name);
			if (type == null)
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					if ((type = a.GetType(name)) != null)
						break;
				}
			}
			if (type != null && !declared.IsAssignableFrom(type))
				type = null;
			// A failed lookup is cached as null too, so the same unknown name is never searched
			// for again.
			s_types[name] = type;
			return type;
		}
	}
}
