/*
 * Value record of one character's state in a scene, compared by all seven of its fields.
 */
using System;

namespace OtomeBuilder
{
	/// <summary>
	/// キャラクターデータ
	/// </summary>
	[Serializable]
	public class ImportCharacterStatus
	{
		public int character_id;
		public int animation_id;
		public int expression_id;
		public int shader_id;
		public int character_style_id;
		public int position_id;

		public float duration;

		/// <summary>
		/// Equal only for the exact same runtime type with every field matching; duration uses
		/// exact float equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			var b = (ImportCharacterStatus)obj;
			return this.character_id == b.character_id &&
				this.animation_id == b.animation_id &&
				this.expression_id == b.expression_id &&
				this.shader_id == b.shader_id &&
				this.character_style_id == b.character_style_id &&
				this.position_id == b.position_id &&
				this.duration == b.duration ;
		}

		/// <summary>
		/// XOR of the fields agrees with Equals, but swapped values collide: character_id 1 with
		/// expression_id 2 hashes like 2 with 1.
		/// </summary>
		public override int GetHashCode()
		{
			return  this.character_id ^
				this.animation_id ^
				this.expression_id ^
				this.shader_id ^
				this.character_style_id ^
				this.position_id ^
				this.duration.GetHashCode();
		}
	}
}
