/*
 * Holds one named position; position_id comes from the key of a positions entry, the other fields
 * from its inner table, with "x-pt", "y-pt" and "scale-pt" filling the _pt fields.
 */
using System;
using UnityEngine;

namespace OtomeBuilder
{
	/// <summary>
	/// キャラクターの位置。
	/// エクスポートしない値
	/// name は登録情報の名前からくる
	/// </summary>
	[Serializable]
	public class ImportCharacterPositionData
	{
		[SerializeField]
		public string name;

		[SerializeField]
		public int position_id;

		[SerializeField]
		public float x;

		[SerializeField]
		public float y;

		[SerializeField]
		public float scale;

		[SerializeField]
		public float x_pt;

		[SerializeField]
		public float y_pt;

		[SerializeField]
		public float scale_pt;
	}
}
