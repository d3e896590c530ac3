/*
 * Builds a language record from a MessagePack map by matching the string keys "id", "title",
 * "version" and "iso" to properties. Any other key is ignored, and a missing key leaves its
 * property at its default: 0 for the id, null for the strings.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo {
    public class LanguageMasterData
    {
        
        public string Title{ get; set; }
        public int LanguageId{ get; set; }
        public string Version{ get; set; }
        public string isoName{ get; set; }
        public static LanguageMasterData Unpack(MessagePackObject obj){
            LanguageMasterData languageData = new LanguageMasterData();
            MessagePackObjectDictionary info = obj.AsDictionary();
            // Each key is compared exactly and case-sensitively, so "ID" or "Iso" would be
            // skipped. Because each key sets only its own property, the order of entries in the
            // map has no effect on the result.
            foreach(KeyValuePair<MessagePackObject,MessagePackObject> data in info ){
                string key = data.Key.AsString();
                if(string.Equals(key,"id")){
                    languageData.LanguageId = data.Value.AsInt32();
                }else if(string.Equals(key,"title")){
                    languageData.Title = data.Value.AsString();
                }else if(string.Equals(key,"version")){
                    languageData.Version = data.Value.AsString();
                }else if(string.Equals(key,"iso")){
                    // The "iso" key fills isoName, while "version" stays a string and is not
                    // parsed.
                    languageData.isoName = data.Value.AsString();
                }
            }
            return languageData;
        }

    }
}
