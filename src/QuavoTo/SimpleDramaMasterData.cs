/*
 * Builds a short drama summary from a MessagePack map. It matches the keys "drama_id", "title",
 * "comment", "new_flg" and "package_name" to properties. Unknown keys are ignored, and absent ones
 * leave their property at 0 or null.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class SimpleDramaMasterData{
        /// <summary>
        /// Creates an instance with every property at its default until Unpack or a caller sets it.
        /// </summary>
        public SimpleDramaMasterData ()
        {

        }
        public int DramaId{ get; set; }
        public string title{ get; set; }
        public string comment{ get; set; }
        public int NewFlg{ get; set; }        
        public string PackageName{ get; set; }

        public static SimpleDramaMasterData Unpack(MessagePackObject obj){
            SimpleDramaMasterData drama = new SimpleDramaMasterData();
            MessagePackObjectDictionary objDict = obj.AsDictionary();
            // Keys are compared exactly and case-sensitively. Each entry sets at most one
            // property, so map order does not matter.
            foreach(System.Collections.Generic.KeyValuePair<MessagePackObject,MessagePackObject> data in objDict){
                string key = data.Key.AsString();
                MessagePackObject value = data.Value;
                if(System.String.Equals("drama_id",key)){
                    drama.DramaId = value.AsInt32();
                }else if(System.String.Equals("title",key)){
                    drama.title = value.AsString();
                }else if(System.String.Equals("comment",key)){
                    drama.comment = value.AsString();
                }else if(System.String.Equals("new_flg",key)){
                    // new_flg is stored as an int rather than a bool, so any integer the map
                    // carries is kept unchanged.
                    drama.NewFlg = value.AsInt32();
                }else if(System.String.Equals("package_name",key)){
                    drama.PackageName = value.AsString();
                }
            }
            return drama;
        }
    }
}
