using System;
using System.Collections.Generic;
using System.Linq;
using MsgPack;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;

namespace RuntimeEngine
{
	/// <summary>The store app's first screen: the banner slider of the first drama group, and the login bonus notice.</summary>
	public class TopScreen : GNUIWindow
	{
		[SerializeField] private ScrollSlider Slider;

		public override void Init()
		{
			base.Init();
			List<DramaGroupData> groups = null;
			ApiManager.Instance.Request(new ApiRequest().Add("020003"), obj => groups = obj.AsDictionary()["020003"].AsList().Select(DramaGroupData.Unpack).ToList(), () =>
			{
				if (this != null && groups.Count > 0)
					Slider.LoadBanners(groups[0]);
			}, null);
			var bonus = UserDataManager.Instance.LoginBonus;
			if (bonus.Count > 0)
			{
				string message = string.Join("\n", bonus.Select(b => b.Key + " +" + b.Value));
				UIManager.ShowModal(ModalName.MODAL_RUBY_PRIZE, new Dictionary<string, object> { { "message", message }, { "cbOk", new Action(bonus.Clear) } }, null, true);
			}
		}
	}

	/// <summary>The search results: one row a drama of the last search reply; a row opens the drama's page.</summary>
	public class SearchScreen : GNUIWindow
	{
		[SerializeField] private Transform Content;

		public void ClearAndLoadResult()
		{
			UIUtil.DestroyAllChildren(Content.gameObject);
			foreach (var drama in MasterDataManager.Instance.DramaSearchResponseData.DramaList)
			{
				var row = PrefabManager.LoadPrefab("Items/SearchResultItem", Content);
				row.GetComponentInChildren<Text>().text = drama.title;
				row.GetComponent<Button>().onClick.AddListener(() => UIManager.OpenDramaPage(drama.DramaId));
			}
		}
	}

	/// <summary>
	/// A drama's page (Data "DramaId": the drama from the product page reply 020001) or an episode's (Data
	/// "EpisodeMasterData"); the drama's settings open from it.
	/// </summary>
	public class ProductScreen : GNUIWindow
	{
		[SerializeField] private Text Title;
		[SerializeField] private Text Comment;
		private DramaMasterData m_drama;

		public override void Init()
		{
			base.Init();
			if (Data.ContainsKey("EpisodeMasterData"))
			{
				Title.text = ((EpisodeMasterData)Data["EpisodeMasterData"]).Title;
				return;
			}
			Title.text = Comment.text = string.Empty;
			ProductPageResponse response = null;
			var request = new ApiRequest().Add("020001", new MessagePackObjectDictionary { { "drama_id", (int)Data["DramaId"] } });
			ApiManager.Instance.Request(request, obj => response = ProductPageResponse.Unpack(obj), () =>
			{
				m_drama = response.drama;
				Title.text = m_drama.Title;
				Comment.text = m_drama.Comment;
			}, null);
		}

		public void OnSetting()
		{
			if (m_drama != null)
				UIManager.ShowModal(ModalName.MODAL_PRODUCT_SETTING, new Dictionary<string, object> { { "DramaMasterData", m_drama } }, null, true);
		}
	}

	/// <summary>Shows an image downloaded by address on its object's Image.</summary>
	public class RawImageDownloader : MonoBehaviour
	{
		public void LoadImage(string url)
		{
			if (string.IsNullOrEmpty(url))
				return;
			DownloadManager.Instance.DownloadTexture(url, new Dictionary<string, object>(), texture =>
			{
				if (this == null)
					return;
				texture.name = System.IO.Path.GetFileName(url);
				GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			});
		}
	}

	public static class UIUtil
	{
		public static void DestroyAllChildren(GameObject parent)
		{
			parent.transform.DestroyChildren();
		}
	}

	/// <summary>A named group of dramas for a page: a map {name, banners: [{drama_id, episode_id}, ...]}.</summary>
	public class DramaGroupData
	{
		public string Name;
		public List<Dictionary<string, int>> BannerList = new List<Dictionary<string, int>>();

		public static DramaGroupData Unpack(MessagePackObject obj)
		{
			var data = obj.AsDictionary();
			return new DramaGroupData
			{
				Name = data["name"].AsString(),
				BannerList = data["banners"].AsList().Select(b => b.AsDictionary().ToDictionary(e => e.Key.AsString(), e => e.Value.AsInt32())).ToList(),
			};
		}
	}

	/// <summary>A click on a drama's or episode's thumbnail: which one, where it sat, and in which group.</summary>
	public class UserClickBehavior : AnalyticsData
	{
		public enum THTYPE
		{
			BANNER,
		}

		public int did;
		public int eid;
		public int thtype;
		public string group;
		public int order;
	}
}
