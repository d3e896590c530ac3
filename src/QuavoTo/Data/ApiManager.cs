using System;
using System.Collections;
using System.Linq;
using MsgPack;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// The client of the game server: each request posts its batch in msgpack to NetworkManager.ServerUrl + "api",
	/// hands the reply to the parser that reads it, then calls onSuccess; a failed call, an error status or a reply
	/// the parser rejects calls onError instead.
	/// </summary>
	public class ApiManager : SingletonMonoBehaviour<ApiManager>
	{
		public void Request(ApiRequest request, Action<MessagePackObject> unpack, Action onSuccess, Action onError)
		{
			StartCoroutine(_Request(Packing.Pack(new MessagePackObject(request.packed)), unpack, onSuccess, onError));
		}

		private IEnumerator _Request(byte[] body, Action<MessagePackObject> unpack, Action onSuccess, Action onError)
		{
			using (WWW www = new WWW(NetworkManager.ServerUrl + "api", body, null))
			{
				while (!www.isDone)
				{
					yield return null;
				}

				bool ok = string.IsNullOrEmpty(www.error);
				if (ok)
				{
					try
					{
						unpack(Unpacking.UnpackObject(www.bytes));
					}
					catch (Exception e)
					{
						Debug.LogWarning("API reply rejected: " + e.Message);
						ok = false;
					}
				}
				else
				{
					Debug.LogWarning("API call failed: " + www.error);
				}

				Action callback = ok ? onSuccess : onError;
				if (callback != null)
				{
					callback();
				}
			}
		}

		/// <summary>Recommendations with the login bonus, the dramas, the user's status and the languages.</summary>
		public void RequestLogin(Action onSuccess, Action onError)
		{
			ApiRequest request = new ApiRequest().Add("010001").Add("020004").Add("050001").Add("070001");
			Request(request, LoginResponse.Unpack, onSuccess, onError);
		}

		public void RequestLanguageList(Action onSuccess, Action onError)
		{
			Request(new ApiRequest().Add("070001"), obj => MasterDataManager.Instance.ResponseLanguageList(obj.AsDictionary()["070001"]), onSuccess, onError);
		}

		public void RequestLanguageSelect(int languageId, Action onSuccess, Action onError)
		{
			ApiRequest request = new ApiRequest()
				.Add("070002", new MessagePackObjectDictionary { { "language_id", languageId } })
				.Add("050001");
			Request(request, UserStatusResponse.Unpack, onSuccess, onError);
		}

		public void RequestI18nMaster(int languageId, Action onSuccess, Action onError)
		{
			ApiRequest request = new ApiRequest().Add("070003", new MessagePackObjectDictionary { { "language_id", languageId } });
			Request(request, obj => MasterDataManager.Instance.ResponseI18nMaster(obj.AsDictionary()["070003"], languageId), onSuccess, onError);
		}

		public void RequestUserStatus(Action onSuccess, Action onError)
		{
			Request(new ApiRequest().Add("050001"), UserStatusResponse.Unpack, onSuccess, onError);
		}

		public void RequestShopProduct(Action onSuccess, Action onError = null)
		{
			ApiRequest request = new ApiRequest().Add("060001").Add("060002");
			Request(request, obj =>
			{
				ShopProductResponse response = ShopProductResponse.Unpack(obj);
				MasterDataManager.Instance.ShopProductResponseData = response;
				// The store lists the products by their skus.
				if (response.ProductList != null)
				{
					PurchaseManager.Instance.Initialize(response.ProductList.Select(p => p.Sku));
				}
			}, onSuccess, onError);
		}

		public void RequestDramaSearch(string word, Action onSuccess, Action onError)
		{
			ApiRequest request = new ApiRequest().Add("020005", new MessagePackObjectDictionary { { "word", word } });
			Request(request, obj => MasterDataManager.Instance.DramaSearchResponseData = DramaSearchResponse.Unpack(obj), onSuccess, onError);
		}

		/// <summary>Deletes the story save of that drama, episode and slot, on the server and here.</summary>
		public void RequestUserStoryReset(UserSaveData saveData, Action onSuccess, Action onError)
		{
			ApiRequest request = new ApiRequest().Add("050005", new MessagePackObjectDictionary {
				{ "drama_id", saveData.DramaId }, { "episode_id", saveData.EpisodeId }, { "save_slot", saveData.SaveSlot } });
			Request(request, obj =>
			{
				UserStoryResetResponse.Unpack(obj);
				GameManager.DeleteSaveData(saveData.DramaId, saveData.EpisodeId, saveData.SaveSlot);
			}, onSuccess, onError);
		}

		public void RequestDebugAssetGrant(UserAsset.UserAssetType type, int amount, Action onSuccess, Action onError)
		{
			ApiRequest request = new ApiRequest()
				.Add("990001", new MessagePackObjectDictionary { { "asset", type.ToString().ToLower() }, { "amount", amount } })
				.Add("050001");
			Request(request, UserStatusResponse.Unpack, onSuccess, onError);
		}

		/// <summary>Clears the user's story saves, nickname and language on the server.</summary>
		public void RequestDebugInit(Action onSuccess, Action onError)
		{
			Request(new ApiRequest().Add("990002"), obj => obj.AsDictionary(), onSuccess, onError);
		}

		/// <summary>Sets the user's rubies, tickets and points back to their starting amounts.</summary>
		public void RequestDebugAssetInit(Action onSuccess, Action onError)
		{
			Request(new ApiRequest().Add("990003").Add("050001"), UserStatusResponse.Unpack, onSuccess, onError);
		}
	}
}
