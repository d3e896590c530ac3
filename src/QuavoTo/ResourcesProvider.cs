/*
 * Holds one global provider that LoadData forwards to; the base implementation returns null, and
 * subclasses supply the real loading. LoadText decodes the loaded bytes, using a leading
 * byte-order mark to choose the encoding.
 */
using UnityEngine;
using System.Text;

namespace QuavoTo
{
	public class ResourcesProvider
	{
		public static ResourcesProvider provider { get; set; }

		protected virtual byte[] LoadDataImplementation(string name) { return null; }

		public static byte[] LoadData(string name)
		{
			if (provider == null || string.IsNullOrEmpty(name))
				return null;

			return provider.LoadDataImplementation(name);
		}

		public static string LoadText(string name)
		{
			var data = LoadData(name);
			if (data == null) return null;

			// A UTF-8 mark (EF BB BF) or a big-endian UTF-16 mark (FE FF) is stripped before
			// decoding; any other bytes, including a leading FF, are decoded whole as UTF-8.
			if (data.Length > 0 && (data[0] == 0xEF || data[0] == 0xFE || data[0] == 0xFF))
			{
				int bomlen = 0;
				Encoding cs = null;
				if (data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
				{
					bomlen = 3;
					cs = Encoding.UTF8;
				}
				else if (data[0] == 0xFE && data[1] == 0xFF)
				{
					bomlen = 2;
					cs = Encoding.BigEndianUnicode;
				}

				if (cs != null)
				{
					var buf = new byte[data.Length - bomlen];
					System.Buffer.BlockCopy(data, bomlen, buf, 0, buf.Length);
					return cs.GetString(buf);
				}
			}

			return Encoding.UTF8.GetString(data);
		}
	}

}
