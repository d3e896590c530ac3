/*
 * Attaches archived manifest entries from a reply to the drama master data already held by
 * MasterDataManager. Unpack returns nothing; its only effect is appending to each matching drama's
 * ManifestList.
 */
using System;

using MsgPack;
using MsgPack.Serialization;
using System.Collections.Generic;

namespace QuavoTo
{
	/// <summary>
	/// アーカイブマニフェスト
	/// </summary>
	public class ArchivedManifestResponse : ApiResponse
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public ArchivedManifestResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static void Unpack(MessagePackObject obj)
		{
			var data = obj.AsDictionary();

			foreach (var d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// アーカイブマニフェスト一覧
					case "020007":
						List<ManifestData> manifestDatas = ManifestData.Unpack(value);
						foreach (ManifestData manifestData in manifestDatas)
						{
							// Entries whose drama_id has no loaded master record are dropped. A
							// second Unpack of the same reply appends the entries again, since
							// nothing clears the list.
							DramaMasterData dramaMaster = MasterDataManager.Instance.GetDramaMasterData(manifestData.drama_id);
							if (dramaMaster != null)
							{
								dramaMaster.ManifestList.Add(manifestData);
							}
						}
						break;
				}
			}
		}
	}
}
