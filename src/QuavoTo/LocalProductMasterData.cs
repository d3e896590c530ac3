/*
 * Reads a product record from a positional MessagePack list of eight elements: an id, a key
 * string, then six integers for the type, drama, episode, chapter and two counts. Only position
 * gives a field its meaning, so the sender's element order must match these indices.
 */
using UnityEngine;
using MsgPack;

namespace QuavoTo {
    public class LocalProductMasterData
    {
        public int ID{ get; set; }
        public string Key{ get; set; }    
        public int TypeID{ get; set; }
        public int DramaId{ get; set; }
        public int EpisodeId{ get; set; }
        public int ChapterId{ get; set; }
        public int Rubies{ get; set; }
        public int Tickets{ get; set; }
        public static LocalProductMasterData Unpack (MessagePackObject Product)
        {
            LocalProductMasterData product = new LocalProductMasterData();
            // The list is fetched again for each field. Index 7 needs at least eight entries, and
            // any entries after the eighth are ignored.
            product.ID = Product.AsList()[0].AsInt32();
            product.Key = Product.AsList()[1].AsString();    
            product.TypeID = Product.AsList()[2].AsInt32();
            product.DramaId = Product.AsList()[3].AsInt32();
            product.EpisodeId = Product.AsList()[4].AsInt32();
            product.ChapterId = Product.AsList()[5].AsInt32();
            product.Rubies = Product.AsList()[6].AsInt32();
            product.Tickets = Product.AsList()[7].AsInt32();
            return product;
        }
        
    }
}
