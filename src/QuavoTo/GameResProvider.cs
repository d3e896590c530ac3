/*
 * Maps a resource name to a file through the running engine's manifest, which gives a hash-based
 * drama asset path that DebugManager may swap for an override path. If there is no manifest entry,
 * the name itself is used as the path. The bytes are unpacked as an AssetPack when possible, and
 * the header is stored so GetMeta can build a ResourceMeta later; non-pack bytes are returned as
 * they are.
 */
using System.Collections.Generic;

namespace QuavoTo
{

	internal class GameResProvider : ResourcesProvider, ResourceMeta.Provider
	{
		private Dictionary<string, AssetPack.Header> m_headers = new Dictionary<string, AssetPack.Header>();

		protected override byte[] LoadDataImplementation(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			string path;

			// With no engine, or no manifest entry, the name is read directly as a file path.
			var asset = (GameManager.Instance.Engine == null) ? null : GameManager.Instance.Engine.Manifest.GetAsset(name);
			if (asset != null)
			{
				path = GameManager.ToDramaAssetPath(asset.Hash);
				if (string.IsNullOrEmpty(path))
					return null;
				// The hashed file must exist even when an override path replaces it afterwards.
				if (!FileIOManager.Instance.Exists(path))
					return null;

				if (DebugManager.Instance.IsOverridable(GameManager.Instance.LoadedDramaData.PackageName, asset.Path))
					path = DebugManager.Instance.getOverridablePath(GameManager.Instance.LoadedDramaData.PackageName, asset.Path);
			} else {
				path = name;
			}

			if(!FileIOManager.Instance.Exists(path))
				return null;

			var data = FileIOManager.Instance.FileReadAllBytes(path);
			if (data == null)
				return null;

			var assetPack = new AssetPack();
			// Raw files add no header entry, so any header kept from an earlier load of the same
			// name stays in m_headers.
			if (!assetPack.Open(data))
				return data;

			m_headers[name] = assetPack.ReadHeader();

			return assetPack.ReadData();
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
