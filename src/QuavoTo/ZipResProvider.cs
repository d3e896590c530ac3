/*
 * Serves resources from one zip archive, opened from a path or a stream with entry names read as
 * UTF-8. A name is found by scanning entries for the first case-insensitive match. The entry is
 * extracted into memory and unpacked when it opens as an AssetPack; otherwise its raw bytes are
 * returned.
 */
using System.IO;
using System.Text;
using Ionic.Zip;

namespace QuavoTo
{

	internal class ZipResProvider : ResourcesProvider
	{
		private ZipFile m_zip;

		public ZipResProvider(string path)
		{
			m_zip = ZipFile.Read(path, new ReadOptions { Encoding = Encoding.UTF8 });
		}

		public ZipResProvider(Stream data)
		{
			m_zip = ZipFile.Read(data, new ReadOptions { Encoding = Encoding.UTF8 });
		}

		protected override byte[] LoadDataImplementation(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			if (m_zip != null)
			{
				foreach (ZipEntry e in m_zip)
				{
					if (!e.FileName.Equals(name, System.StringComparison.OrdinalIgnoreCase))
						continue;
					// The buffer is sized to the entry's uncompressed size, and the MemoryStream
					// writes into that fixed array.
					byte[] bin = new byte[e.UncompressedSize];
					var s = new MemoryStream(bin);
					e.Extract(s);

					var assetPack = new AssetPack();
					if (!assetPack.Open(bin))
						return bin;

					return assetPack.ReadData();
				}
			}

			return null;
		}

		/// <summary>
		/// Reports whether an archive was read.
		/// </summary>
		public bool IsValid() { return m_zip != null; }
	}

}
