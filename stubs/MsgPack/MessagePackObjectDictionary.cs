// Stand-in for MsgPack.Cli's MessagePackObjectDictionary: a map that enumerates in wire (insertion) order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MsgPack
{
	public class MessagePackObjectDictionary : IDictionary<MessagePackObject, MessagePackObject>
	{
		readonly Dictionary<MessagePackObject, MessagePackObject> m_map = new Dictionary<MessagePackObject, MessagePackObject>();
		readonly List<MessagePackObject> m_order = new List<MessagePackObject>();

		public MessagePackObject this[MessagePackObject key]
		{
			get => m_map[key];
			set
			{
				if (!m_map.ContainsKey(key))
					m_order.Add(key);
				m_map[key] = value;
			}
		}

		public ICollection<MessagePackObject> Keys => m_order.ToList();
		public ICollection<MessagePackObject> Values => m_order.Select(k => m_map[k]).ToList();
		public int Count => m_order.Count;
		public bool IsReadOnly => false;

		public void Add(MessagePackObject key, MessagePackObject value)
		{
			m_map.Add(key, value);
			m_order.Add(key);
		}

		public void Add(KeyValuePair<MessagePackObject, MessagePackObject> item) => Add(item.Key, item.Value);
		public bool ContainsKey(MessagePackObject key) => m_map.ContainsKey(key);
		public bool TryGetValue(MessagePackObject key, out MessagePackObject value) => m_map.TryGetValue(key, out value);
		public bool Contains(KeyValuePair<MessagePackObject, MessagePackObject> item) => m_map.TryGetValue(item.Key, out var v) && v == item.Value;

		public bool Remove(MessagePackObject key)
		{
			m_order.Remove(key);
			return m_map.Remove(key);
		}

		public bool Remove(KeyValuePair<MessagePackObject, MessagePackObject> item) => Contains(item) && Remove(item.Key);

		public void Clear()
		{
			m_map.Clear();
			m_order.Clear();
		}

		public void CopyTo(KeyValuePair<MessagePackObject, MessagePackObject>[] array, int index)
		{
			foreach (var pair in this)
				array[index++] = pair;
		}

		public IEnumerator<KeyValuePair<MessagePackObject, MessagePackObject>> GetEnumerator()
		{
			return m_order.Select(k => new KeyValuePair<MessagePackObject, MessagePackObject>(k, m_map[k])).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
