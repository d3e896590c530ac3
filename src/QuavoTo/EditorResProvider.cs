/*
 * Loads asset bytes in the editor by prefixing a name with m_urlPrefix and fetching it over HTTP
 * with WWW or from the local file system through FileIOManager. If the first attempt fails, it
 * retries once with the extension changed to ".gadp". When the bytes open as an AssetPack, the
 * packed data and its header are returned; otherwise the raw bytes come back with an empty header.
 * LoadDataImplementation records each header by name, so GetMeta only answers for names already
 * loaded through it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuavoTo
{

	public class EditorResProvider : ResourcesProvider, ResourceMeta.Provider
	{
		/// <summary>
		/// Prepended to every requested name; a null prefix leaves the name unchanged because C#
		/// string concatenation treats null as empty.
		/// </summary>
		public static string m_urlPrefix;

		protected Dictionary<string, AssetPack.Header> m_headers = new Dictionary<string, AssetPack.Header>();	//< witr meta upon loading asset pack

		public static byte[] LoadAssetFromURL(string url)
		{
			AssetPack.Header h;

			return LoadAssetFromURL(url, out h);
		}

		public static byte[] LoadAssetFromURL(string url, out AssetPack.Header header)
		{
			url = m_urlPrefix + url;

			System.IO.MemoryStream memoryStream = null;

			// Each branch ends in a break or a return, so the loop body runs only once.
			while (true)
			{
				if (url.StartsWith("http"))
				{
					var www = new WWW(url);
					while (!www.isDone)
						;

					// The retry happens only when the request failed and FixAssetExtension
					// actually changed the extension.
					if (!string.IsNullOrEmpty(www.error)
						&& FixAssetExtension(ref url))
					{
						www = new WWW(url);

						while (!www.isDone)
							;
					}

					if (!string.IsNullOrEmpty(www.error))
					{
						Debug.Log("LoadAssetFromURL error: " + www.error);
						header = null;
						return null;
					}

					memoryStream = new System.IO.MemoryStream(www.bytes);
					break;
				}
				else
				{
					// Relative names are resolved against the process's current directory before
					// the existence checks.
					url = System.IO.Path.GetFullPath(url);

					if (!FileIOManager.Instance.Exists(url))
					{
						// For example, "chars/a.png" that is missing is retried as "chars/a.gadp";
						// a name with no extension or already ending in ".gadp" is not retried.
						if (!FixAssetExtension(ref url) || !FileIOManager.Instance.Exists(url))
						{
							header = null;
							return null;
						}
					}

					memoryStream = new System.IO.MemoryStream(FileIOManager.Instance.FileReadAllBytes(url));
					break;
				}
			}

			var assetPack = new AssetPack();
			// Non-pack data gets a new, non-null Header, so GetMeta still has to check hdr.meta.
			if (!assetPack.Open(new System.IO.BinaryReader(memoryStream)))
			{
				header = new AssetPack.Header();
				return memoryStream.ToArray();
			}

			header = assetPack.ReadHeader();
			byte[] data = assetPack.ReadData();

			assetPack.Close();

			return data;
		}

		public static string GetURLPrefix()
		{
			return m_urlPrefix;
		}

		/// <summary>
		/// The comparison ignores case, so ".GADP" also counts as already fixed and returns false.
		/// </summary>
		private static bool FixAssetExtension(ref string str)
		{
			var ext = System.IO.Path.GetExtension(str).ToLower();

			if (!string.IsNullOrEmpty(ext) && ext != ".gadp")
			{
				str = System.IO.Path.ChangeExtension(str, ".gadp");
				return true;
			}

			return false;
		}

		protected override byte[] LoadDataImplementation(string name)
		{
			AssetPack.Header hdr;
			var data = LoadAssetFromURL(name, out hdr);

			// Overwrites any earlier header for this name, including with null when the load
			// failed.
			m_headers[name] = hdr;

			return data;
		}

		public ResourceMeta GetMeta(string name)
		{
			AssetPack.Header hdr;

			if (m_headers.TryGetValue(name, out hdr) && hdr != null && hdr.meta != null)
				return new ResourceMeta(hdr.meta);

			return null;
		}
	}

}
