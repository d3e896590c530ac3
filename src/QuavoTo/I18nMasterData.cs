/*
 * Holds one key/value text pair. Unpack fills it from a two-element MessagePack list, and Read
 * restores one saved by Write. Write and Read share a leading version integer, and Read throws on
 * any version other than the constant.
 */
using MsgPack;
using System.Collections.Generic;
using System.IO;

namespace QuavoTo{
	[System.Serializable]
	public class I18nMasterData{
		public string I18nKey;
		public string I18nValue;
		private const int Version = 1;

		public static I18nMasterData Unpack(MessagePackObject obj){
			I18nMasterData i18nData = new I18nMasterData();
			IList<MessagePackObject> values = obj.AsList();
			int cnt = 0;
			// Element 0 is the key and element 1 is the value. Both are trimmed of surrounding
			// whitespace before they are stored.
			i18nData.I18nKey = values[cnt].AsString().Trim();
			cnt ++;
			i18nData.I18nValue = values[cnt].AsString().Trim();
			return i18nData;
		}

		internal void Write(BinaryWriter writer){
			writer.Write(Version);
			writer.Write(I18nKey);
			writer.Write(I18nValue);
		}

		internal void Read(BinaryReader reader){
			int version = reader.ReadInt32();
			if(version != Version){
				throw new System.Exception("unkown version");
			}
			I18nKey = reader.ReadString();
			I18nValue = reader.ReadString();
		}
	}
}
