/*
 * Turns a MessagePack array of maps into a list of manifest entries, one per element and in the
 * same order. Each map's string keys are matched to fields. Unknown keys are skipped, and absent
 * keys leave their field at 0 or null.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo{
	[System.Serializable]
	public class ManifestData {
		public int drama_id;
		public string url;
		public string hash;
		public string encryption_key;
		public string version;
		public int serial;
		
		public static List<ManifestData> Unpack(MessagePackObject obj){
			List<ManifestData> manifest_list = new List<ManifestData> ();
			// An empty array gives an empty list. Every element must itself be a map, because
			// AsDictionary is called on each one.
			foreach(MessagePackObject da in obj.AsList()){
				ManifestData manifest_data = new ManifestData ();
				MessagePackObjectDictionary dic_da = da.AsDictionary();
				foreach(KeyValuePair<MessagePackObject,MessagePackObject> data in dic_da){
					string key = data.Key.AsString();
					MessagePackObject value = data.Value;
					if(string.Equals("url",key)){
						manifest_data.url = value.AsString();
					}else if(string.Equals("hash",key)){
						manifest_data.hash = value.AsString();
					}else if(string.Equals("version",key)){
						manifest_data.version = value.AsString();
					}else if(string.Equals("key",key)){
						// The map key "key" fills encryption_key. No field is named key.
						manifest_data.encryption_key = value.AsString();
					}else if(string.Equals("serial",key)){
						// serial and drama_id are read as integers. The other four fields are kept
						// as strings without parsing.
						manifest_data.serial = value.AsInt32();
					}else if(string.Equals("drama_id",key)){
						manifest_data.drama_id = value.AsInt32();
					}
				}
				manifest_list.Add(manifest_data);
			}
			return manifest_list;
		}
	}
}
