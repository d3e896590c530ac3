/*
 * Applies a login reply to the global data managers and then starts banner downloads for
 * recommended dramas. Each known key goes to a MasterDataManager or UserDataManager handler as the
 * map yields it. The download pass runs after the loop, so this reply's recommendations and drama
 * master data are both in place first.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// リクエスト
	/// </summary>
	public class LoginResponse : ApiResponse
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public LoginResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static void Unpack(MessagePackObject obj)
		{
			var data = obj.AsDictionary();
			UnityEngine.Debug.Log("<color=orange>Received login keys: " + string.Join(",", data.Select(k => k.Key.ToString()).ToArray()) + "</color>");

			// おすすめドラマリストを取得した上でおすすめドラマの画像を DL しに走らなくてはいけない
			foreach (var d in data)
			{
				string key = d.Key.AsString();
				var value = d.Value;

				switch (key)
				{
					case "010001":
						// おすすめドラマリストの取得
						MasterDataManager.Instance.ResponseRecommendDramaList(value);
						UserDataManager.Instance.ResponseLoginBonus(value);
						break;
					// ドラマのマスタを取得
					case "020004":
						MasterDataManager.Instance.ResponseDramaList(value);
						break;
					// ユーザの状態
					case "050001":
						UserDataManager.Instance.ResponseUserStatusRequest(value);
						break;
					//言語マスタ
					case "070001":
						MasterDataManager.Instance.ResponseLanguageList(value);
						break;
					// ドラマ情報
					case "020001":
						// A single fully unpacked drama is stored here, apart from the drama list
						// handled under "020004".
						MasterDataManager.Instance.SetDramaMasterData(DramaMasterData.Unpack(value));
						break;
				}
			}

			// おすすめドラマのサムネをダウンロードする
			if (0 < MasterDataManager.Instance.RecommendDramaList.Count)
			{
				foreach (RecommendDramaData recommendDramaData in MasterDataManager.Instance.RecommendDramaList)
				{
					// GetUrl is called without a null check, so every recommended drama ID needs
					// master data, either from this reply or from an earlier one.
					DramaMasterData dramaMaster = MasterDataManager.Instance.GetDramaMasterData(recommendDramaData.DramaId);
					string url = dramaMaster.GetUrl(ImageType.banner);

					var download_optional_args = new Dictionary<string, object>();
					// Each download starts with empty options and no callbacks.
					DownloadManager.Instance.DownloadTexture(url, download_optional_args, null, null, null);
				}
			}
		}
	}
}
