/*
 * Holds one character image entry: its expression and style ids, x and y placement, scale and
 * layer, filled from plist image tables.
 */
using System;
using UnityEngine;

namespace OtomeBuilder
{
	[Serializable]
	public class ImportCharacterImageData
	{
		[SerializeField]
		public string image;
		[SerializeField]
		public int expression_id;
		[SerializeField]
		public int style_id;
		[SerializeField]
		public float x;
		[SerializeField]
		public float y;
		[SerializeField]
		public float scale;
		[SerializeField]
		public int layer;
	}
}
