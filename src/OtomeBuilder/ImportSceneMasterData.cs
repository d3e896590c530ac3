/*
 * Turns one scene's plist hashtable into an ImportSceneMasterData. Scalar keys are copied into
 * fields, and character_list is expanded into ImportCharacterStatus entries. GetContext then
 * renders the scene text with its line breaks replaced by a literal marker.
 */
using System.Collections;
using System.Collections.Generic;
using System;

namespace OtomeBuilder
{
	/// <summary>
	/// シーン固有のデータ
	/// </summary>
	[Serializable]
	public class ImportSceneMasterData
	{
		public bool EditorMode;

		public int SceneTypeId;
		public int StoryId;
		public int PageId;
		public int TicketNum;

		public int SpeakerId;
		public string Context;

		public string Background;
		public int BackgroundId;
		public int BackgroundShaderId;
		public string Bgm;
		public int Ruby;
		public string BillingId;
		public int BgmId;
		public string Se;                       // シーンSE
		public int SeId;    // シーンSEのID
		public int Point;                       // ロビー画面に表示する主人公好感度値

		public int TransitionId;


		public string RulePath;
		public int OriginalBackgroundId;
		public string RuleOriginalPath;
		// エフェクト
		public int EffectId;
		public float Duration;


		public List<ImportCharacterStatus> CharacterList;

		/// <summary>
		/// Replaces only Environment.NewLine, which is "\r\n" on Windows and "\n" elsewhere, so on
		/// Windows a lone "\n" survives; elsewhere "A\nB" becomes "A¥nB". Throws when Context is
		/// null, as it is when the plist had no "context" key.
		/// </summary>
		public string GetContext()
		{
			return Context.Replace(Environment.NewLine, "¥n");
		}

		/// <summary>
		/// Hashtableからシーンデータを作成
		/// </summary>
		public static ImportSceneMasterData LoadFromPlistHash(Hashtable ht)
		{
			var data = new ImportSceneMasterData();

			data.EditorMode = true;

			// Created up front so that a scene without character_list still gets an empty list.
			data.CharacterList = new List<ImportCharacterStatus>();

			// Unknown keys are skipped. StoryId, TicketNum, BackgroundId, BgmId, SeId and
			// OriginalBackgroundId have no key here and stay 0. Each value must be boxed as the
			// exact cast type, or unboxing throws InvalidCastException.
			foreach (var key in ht.Keys)
			{
				if (Equals(key, "background")) { data.Background = (string)ht[key]; }
				else if (Equals(key, "background_shader_id")) { data.BackgroundShaderId = (int)ht[key]; }
				else if (Equals(key, "bgm")) { data.Bgm = (string)ht[key]; }
				else if (Equals(key, "context")) { data.Context = (string)ht[key]; }
				else if (Equals(key, "duration")) { data.Duration = (float)ht[key]; }
				else if (Equals(key, "effectId")) { data.EffectId = (int)ht[key]; }
				else if (Equals(key, "page")) { data.PageId = (int)ht[key]; }
				else if (Equals(key, "ruby")) { data.Ruby = (int)ht[key]; }
				else if (Equals(key, "point")) { data.Point = (int)ht[key]; }
				else if (Equals(key, "rule_file")) { data.RulePath = (string)ht[key]; }
				else if (Equals(key, "billing_id")) { data.BillingId = (string)ht[key]; }
				else if (Equals(key, "rule_original_file")) { data.RuleOriginalPath = (string)ht[key]; }
				else if (Equals(key, "scene_type")) { data.SceneTypeId = (int)ht[key]; }
				else if (Equals(key, "se")) { data.Se = (string)ht[key]; }
				else if (Equals(key, "speaker")) { data.SpeakerId = (int)ht[key]; }
                else if (Equals(key, "transitionId")) { data.TransitionId = (int)ht[key]; }
				else if (Equals(key, "character_list"))
				{
					var list = (ArrayList)ht[key];
					// Each element must be a Hashtable; characters keep the array's order.
					foreach (Hashtable charHash in list)
					{
						var charStatus = new ImportCharacterStatus();
						foreach (var charkey in charHash.Keys)
						{
							// Keys differ from field names: "id" fills character_id, "pos" fills
							// position_id, "style" fills character_style_id and "expression" fills
							// expression_id.
							if (charkey.Equals("animation_id")) charStatus.animation_id = (int)charHash[charkey];
							else if (charkey.Equals("duration")) charStatus.duration = (float)charHash[charkey];
							else if (charkey.Equals("expression")) charStatus.expression_id = (int)charHash[charkey];
							else if (charkey.Equals("id")) charStatus.character_id = (int)charHash[charkey];
							else if (charkey.Equals("pos")) charStatus.position_id = (int)charHash[charkey];
							else if (charkey.Equals("shader_id")) charStatus.shader_id = (int)charHash[charkey];
							else if (charkey.Equals("style")) charStatus.character_style_id = (int)charHash[charkey];
						}
						data.CharacterList.Add(charStatus);
					}
				}
			}

			return data;
		}



	}
}
