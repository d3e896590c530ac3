/*
 * Reads an XML manifest into nested objects: the root holds engine and screen settings plus
 * episodes, each episode holds chapters, and each chapter lists assets by path and hash. On first
 * use the root also builds one flat list of the assets from every chapter. It answers path lookups
 * by scanning that list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuavoTo {
	[XmlType("asset")]
	public class AssetManifest
	{
		[XmlAttribute("hash")] public string Hash;
		[XmlAttribute("path")] public string Path;
	}
	
	[XmlType("chapter")]
	public class ChapterManifest
	{
		[XmlAttribute("id")] public int ChapterId;
		[XmlAttribute("name")] public string Name;
		[XmlAttribute("hash")] public string Hash;
		[XmlAttribute("path")] public string Path;
		[XmlAttribute("canvas")] public string Canvas;
		
		[XmlArray("assets")] public List<AssetManifest> Assets;
	}
	
	[XmlType("episode")]
	public class EpisodeManifest
	{
		[XmlAttribute("id")] public int EpisodeId;
		[XmlAttribute("name")] public string Name;
		
		[XmlArray("chapters")] public List<ChapterManifest> Chapters;
	}
	
	[XmlType("manifest")]
	public class QuavoToManifest
	{
		[XmlAttribute("name")] public string Name;
		[XmlAttribute("package")] public string PackageName;
		[XmlAttribute("version")] public string Version;
		[XmlAttribute("lang")] public string Lang;
		
		[XmlElement("engine")] public EngineManifest Engine;
		[XmlElement("landscape")] public ResolutionManifest Landscape;
		[XmlElement("portrait")] public ResolutionManifest Portrait;
		[XmlArray("episodes")] public List<EpisodeManifest> Episodes;
		
		/// <summary>
		/// Filled lazily on the first GetAssets call and never rebuilt, so edits to Episodes after
		/// that call do not show up here.
		/// </summary>
		private List<AssetManifest> m_assets;
		public List<AssetManifest> GetAssets() {
			if (m_assets == null) {
				// Keying by path lists an asset once even when several chapters name it, and the
				// later entry wins; two chapters listing the same path with hashes X then Y leave
				// only Y.
				Dictionary<string, AssetManifest> assets = new Dictionary<string, AssetManifest>();
				// Episodes, every Chapters list and every Assets list must be non-null here, or
				// the loop throws.
				foreach (var episode in Episodes) {
					foreach (var chapter in episode.Chapters) {
						foreach (var asset in chapter.Assets) {
							// Assets with a null or empty path never enter the list.
							if (string.IsNullOrEmpty(asset.Path) == false) {
								assets[asset.Path] = asset;
							}
						}
					}
				}
				m_assets = new List<AssetManifest>(assets.Values);
			}
			return m_assets;
		}
		
		/// <summary>
		/// Uses an exact, case-sensitive path match and returns an empty string rather than null
		/// when nothing matches.
		/// </summary>
		public string GetHash(string assetKey) {
			List<AssetManifest> assets = GetAssets();
			foreach (var asset in assets) {
				if (string.Equals(asset.Path, assetKey)) {
					return asset.Hash;
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// Matches the same way as GetHash but returns the whole entry, or null when no path
		/// matches.
		/// </summary>
		public AssetManifest GetAsset(string assetKey) {
			List<AssetManifest> assets = GetAssets();
			foreach (var asset in assets) {
				if (string.Equals(asset.Path, assetKey)) {
					return asset;
				}
			}
			return null;
		}
	}
	
	[XmlType("engine")]
	public class EngineManifest
	{
		[XmlAttribute("version")] public string Version;
	}
	
	[XmlType("resolution")]
	public class ResolutionManifest
	{
		[XmlAttribute("w")] public float width;
		[XmlAttribute("h")] public float height;
		[XmlAttribute("available")] public bool available;
	}
}
