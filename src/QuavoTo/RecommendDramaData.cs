/*
 * Builds a recommendation entry from a map with "title" and "dmd" keys. The "dmd" value is
 * unpacked as a full drama record, which is handed to the shared MasterDataManager instance, and
 * only its drama id is kept here.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo {
	public class RecommendDramaData
	{
	    public string Title{ get; set; }
	    public int DramaId{ get; set; }

	    public static RecommendDramaData Unpack (MessagePackObject obj)
	    {
	        RecommendDramaData drama_data = new RecommendDramaData ();
	        MessagePackObjectDictionary MsgData= obj.AsDictionary();
	        foreach(KeyValuePair<MessagePackObject,MessagePackObject> Data in MsgData){
	            string key = Data.Key.AsString();
	            MessagePackObject value = Data.Value;
	            if(System.String.Equals("title",key)){
	                drama_data.Title = value.AsString();
	            }else if(System.String.Equals("dmd",key)){
					DramaMasterData masterData = DramaMasterData.Unpack(value);
					// Unpack therefore changes the manager's state as a side effect. If "dmd" is
					// absent, nothing is registered and DramaId stays 0.
					MasterDataManager.Instance.SetDramaMasterData(masterData);
					drama_data.DramaId = masterData.DramaId;
				}
	        }
	        return drama_data;
	    }
	}
}
