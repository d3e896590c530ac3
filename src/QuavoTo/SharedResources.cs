using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QuavoTo
{

	/// <summary>
	/// Two tiers: m_resources holds strong references bounded by the LRU list, and m_tracked holds
	/// weak references so an evicted object still alive elsewhere is reused instead of reloaded.
	/// </summary>
	public abstract class SharedResources<T>
	{
		// data

		// all shared resources
		protected static List<WeakReference> m_allSharedResources = new List<WeakReference>();

		protected Dictionary<string, T> m_resources = new Dictionary<string, T>();			// resource lists
		protected Dictionary<string, WeakReference> m_tracked = new Dictionary<string, WeakReference>();		// weak reference
		protected LinkedList<string> m_lru = new LinkedList<string>();						// keep order of accessed

		public SharedResources()
		{
			// delet weak ref
			foreach (var data in m_allSharedResources.Where(w => !w.IsAlive).ToList())
			{
				m_allSharedResources.Remove(data);
			}

			/// add this data
			var dataThis = new WeakReference(this);
			// A new WeakReference never equals an existing one, so this check is always true.
			if (!m_allSharedResources.Contains(dataThis))
				m_allSharedResources.Add(new WeakReference(this));
		}

		public T Load(string name)
		{
			if (string.IsNullOrEmpty(name))
				return default(T);

			// search the resource cache first
			T res;
			if (m_resources.TryGetValue(name, out res))
			{
				// A cache hit moves the name to the back of the LRU list, the most recently used
				// end.
				m_lru.Remove(name);
				m_lru.AddLast(name);
				return res;
			}

			// remove resources loaded before
			UnloadLeastUsed();

			// remove tracked resource when it is destroyed
			foreach (var data in m_tracked.Where(d => !d.Value.IsAlive || ((T)d.Value.Target).Equals(null)).ToList())
			{
				m_tracked.Remove(data.Key);
			}

			// find resource or load
			WeakReference r;
			if (m_tracked.TryGetValue(name, out r))
			{
				res = (T)r.Target;
			}
			else
			{
				// A failed load still caches and tracks the default value under this name.
				ResourceLoad(name, ref res);
			}
			if (r == null)
			{
				m_tracked.Add(name, new WeakReference(res));
			}
			m_resources.Add(name, res);

			// record usage
			m_lru.AddLast(name);

			return res;
		}

		public void Remove(string name, bool removeWeak = false)
		{
			if (m_lru.Contains(name))
			{
				m_lru.Remove(name);
				m_resources.Remove(name);
			}

			if (removeWeak)
			{
				if (Enumerable.Contains(m_tracked.Keys, name))
				{
					m_tracked.Remove(name);
				}
			}
		}

		public void ReloadResource(string name)
		{
			WeakReference r;
			if (m_tracked.TryGetValue(name, out r))
			{
				if (!r.IsAlive)
				{
					// remove tracked resource if r is already destroyed
					m_tracked.Remove(name);
				}
				else
				{
					T res = (T)r.Target;
					// Reloads into the existing object when the loader reuses it, then points the
					// weak reference and a cached entry at the result.
					ResourceLoad(name, ref res);
					PropertyInfo p = r.GetType().GetProperty("Target");
					p.SetValue(r, res, null);
					if (m_resources.ContainsKey(name))
						m_resources[name] = res;

					UnloadLeastUsed();
				}
			}
		}

		public static void ReloadResourceAll(string name)
		{
			foreach (var w in m_allSharedResources)
			{
				if (w.IsAlive)
				{
					((SharedResources<T>)w.Target).ReloadResource(name);
				}
			}
		}

		protected void UnloadLeastUsed()
		{
			while (IsCacheFull() && m_lru.Count > 0)
			{
				// Evicts from the front of the list, the least recently used end.
				m_resources.Remove(m_lru.First.Value);
				m_lru.RemoveFirst();
			}
		}

		public void Clear()
		{
			m_resources.Clear();
			m_lru.Clear();
		}

		public static void ClearAll()
		{
			foreach (var w in m_allSharedResources)
			{
				if (w.IsAlive)
				{
					((SharedResources<T>)w.Target).Clear();
				}
			}
		}

		public static bool CheckMagic(byte[] data, string magic)
		{
			// Compares each magic character as one byte, so only ASCII magic strings match.
			if (data.Length < magic.Length)
				return false;

			for (int i = 0; i < magic.Length; ++i)
			{
				if (data[i] != Convert.ToByte(magic[i]))
					return false;
			}

			return true;
		}

		protected abstract bool IsCacheFull();

		protected abstract bool ResourceLoad(string name, ref T res);
	}

}
