using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MsgPack;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// The server's master data as the replies fill it: dramas, recommendations, languages, texts of the user's
	/// language (kept in a local cache per language), shop products and local products.
	/// </summary>
	public class MasterDataManager : SingletonMonoBehaviour<MasterDataManager>
	{
		private Dictionary<int, DramaMasterData> m_dramas = new Dictionary<int, DramaMasterData>();
		private Dictionary<string, string> m_i18n = new Dictionary<string, string>();

		public List<RecommendDramaData> RecommendDramaList { get; private set; } = new List<RecommendDramaData>();
		public List<LanguageMasterData> LanguageList { get; private set; } = new List<LanguageMasterData>();
		public ShopProductResponse ShopProductResponseData { get; set; } = new ShopProductResponse();
		public DramaSearchResponse DramaSearchResponseData { get; set; }
		public Dictionary<int, LocalProductMasterData> LocalProducts { get; private set; } = new Dictionary<int, LocalProductMasterData>();

		/// <summary>The text of the key in the user's language, formatted with the arguments; the key itself when it has none.</summary>
		public string I18N(string key, params object[] args)
		{
			string text;
			if (!m_i18n.TryGetValue(key, out text))
			{
				return key;
			}
			return args.Length > 0 ? string.Format(text, args) : text;
		}

		public DramaMasterData GetDramaMasterData(int dramaId)
		{
			DramaMasterData drama;
			return m_dramas.TryGetValue(dramaId, out drama) ? drama : null;
		}

		public DramaMasterData GetDramaMasterData(string packageName)
		{
			return m_dramas.Values.FirstOrDefault(d => d.PackageName == packageName);
		}

		public EpisodeMasterData GetEpisodeMasterData(int episodeId)
		{
			return m_dramas.Values.SelectMany(d => d.EpisodeList).FirstOrDefault(e => e.EpisodeId == episodeId);
		}

		/// <summary>Registers the drama, replacing an earlier one of the same id.</summary>
		public void SetDramaMasterData(DramaMasterData drama)
		{
			m_dramas[drama.DramaId] = drama;
		}

		/// <summary>010001: {recommend: [RecommendDramaData map, ...], ...}. Each recommendation registers its drama.</summary>
		public void ResponseRecommendDramaList(MessagePackObject obj)
		{
			RecommendDramaList = new List<RecommendDramaData>();
			MessagePackObject list;
			if (obj.AsDictionary().TryGetValue("recommend", out list))
			{
				foreach (MessagePackObject item in list.AsList())
				{
					RecommendDramaList.Add(RecommendDramaData.Unpack(item));
				}
			}
		}

		/// <summary>020004: [DramaMasterData map, ...], merged into the dramas already known.</summary>
		public void ResponseDramaList(MessagePackObject obj)
		{
			foreach (MessagePackObject item in obj.AsList())
			{
				SetDramaMasterData(DramaMasterData.Unpack(item));
			}
		}

		/// <summary>070001: [LanguageMasterData map, ...].</summary>
		public void ResponseLanguageList(MessagePackObject obj)
		{
			LanguageList = obj.AsList().Select(LanguageMasterData.Unpack).ToList();
		}

		/// <summary>070003: [[key, text], ...] of one language; they become the current texts and its local cache.</summary>
		public void ResponseI18nMaster(MessagePackObject obj, int languageId)
		{
			List<I18nMasterData> texts = obj.AsList().Select(I18nMasterData.Unpack).ToList();
			SetI18n(texts);
			try
			{
				using (var stream = new MemoryStream())
				using (var writer = new BinaryWriter(stream))
				{
					writer.Write(GetLanguageVersion(languageId));
					writer.Write(texts.Count);
					texts.ForEach(t => t.Write(writer));
					writer.Flush();
					FileIOManager.Instance.Write(GetI18nCachePath(languageId), stream.ToArray());
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("I18n cache not written: " + e.Message);
			}
		}

		/// <summary>
		/// Loads the texts of the language from its local cache; false when there is none, it is unreadable, or it
		/// was written for another version of the language than LanguageList names.
		/// </summary>
		public bool LoadLocalI18n(int languageId)
		{
			byte[] bytes = FileIOManager.Instance.FileReadAllBytes(GetI18nCachePath(languageId));
			if (bytes == null)
			{
				return false;
			}
			try
			{
				using (var reader = new BinaryReader(new MemoryStream(bytes)))
				{
					if (reader.ReadString() != GetLanguageVersion(languageId))
					{
						return false;
					}
					var texts = new List<I18nMasterData>();
					for (int count = reader.ReadInt32(); count > 0; count--)
					{
						var text = new I18nMasterData();
						text.Read(reader);
						texts.Add(text);
					}
					SetI18n(texts);
					return true;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("I18n cache not read: " + e.Message);
				return false;
			}
		}

		private void SetI18n(List<I18nMasterData> texts)
		{
			m_i18n = new Dictionary<string, string>();
			texts.ForEach(t => m_i18n[t.I18nKey] = t.I18nValue);
		}

		private string GetLanguageVersion(int languageId)
		{
			LanguageMasterData language = LanguageList.FirstOrDefault(l => l.LanguageId == languageId);
			return language != null && language.Version != null ? language.Version : string.Empty;
		}

		private static string GetI18nCachePath(int languageId)
		{
			return FileUtil.CombinePath(Application.persistentDataPath, "i18n", languageId + ".bytes");
		}
	}
}
