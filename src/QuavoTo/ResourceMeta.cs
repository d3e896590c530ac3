/*
 * Wraps a string-to-string metadata dictionary, such as the one stored in an asset pack header,
 * and reads typed values from it. If a key is missing, each getter returns its default. One static
 * Provider, registered through SetProvider, answers the static GetMeta lookup by resource name.
 */
using System.Collections.Generic;

namespace QuavoTo
{

	public class ResourceMeta
	{
		private static Provider m_provider;

		public interface Provider
		{
			ResourceMeta GetMeta(string name);
		}

		public ResourceMeta(Dictionary<string, string> meta)
		{
			this.meta = meta;
		}

		public static ResourceMeta GetMeta(string name)
		{
			// Returns null until a provider has been registered.
			return m_provider != null ? m_provider.GetMeta(name) : null;
		}

		public Dictionary<string, string> meta { get; private set; }

		public bool Has(string name)
		{
			return GetValue(name) != null;
		}

		public string GetString(string name, string defaultValue = "")
		{
			var value = GetValue(name);
			return value != null ? value : defaultValue;
		}

		public float GetFloat(string name, float defaultValue = 0.0f)
		{
			var value = GetValue(name);
			// Floats use the invariant culture, so "1.5" parses the same in every locale;
			// int.Parse uses the current culture, and all three typed getters throw on malformed
			// text.
			return value != null ? float.Parse(value, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
		}

		public int GetInt(string name, int defaultValue = 0)
		{
			var value = GetValue(name);
			return value != null ? int.Parse(value) : defaultValue;
		}

		public bool GetBool(string name, bool defaultValue = false)
		{
			var value = GetValue(name);
			// bool.Parse accepts "true" and "false" in any letter case.
			return value != null ? bool.Parse(value) : defaultValue;
		}

		public static void SetProvider(Provider provider)
		{
			m_provider = provider;
		}

		private string GetValue(string name)
		{
			string v;

			// A null dictionary is treated as having no keys.
			if (meta != null && meta.TryGetValue(name, out v))
				return v;

			return null;
		}
	}

}
