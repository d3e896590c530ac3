/*
 * Reads a shop product from a positional MessagePack list. The first six elements are required:
 * two ids, title, description, sku and price. An optional group of three more follows. cnt walks
 * the list, so each field reads the next position.
 */
using MsgPack;

namespace QuavoTo
{
    public class ShopProductMasterData
    {
        public int ShopProductId{ get; set; }
        public int AssetGroupId{ get; set; }
        public string Title{ get; set; }
        public string Description{ get; set; }
        public string Sku{ get; set; }
        public string Price{ get; set; }
        public int Num{ get; set; }
        public int Bonus{ get; set; }
        public bool DealFlg{ get; set; }

        public static ShopProductMasterData Unpack (MessagePackObject obj){
            ShopProductMasterData shopProductMasterData = new ShopProductMasterData();
            var values = obj.AsList();
            int cnt = 0;
            shopProductMasterData.ShopProductId = values[cnt].AsInt32();
            cnt ++;
            shopProductMasterData.AssetGroupId = values[cnt].AsInt32();
            cnt ++;
            shopProductMasterData.Title = values[cnt].AsString();
            cnt ++;
            shopProductMasterData.Description = values[cnt].AsString();
            cnt ++;
            shopProductMasterData.Sku = values[cnt].AsString();
            cnt ++;
            // Price is kept as the string received. It is not converted to a number.
            shopProductMasterData.Price = values[cnt].AsString();
            cnt ++;
            // The trailing group is read only when the list has more than six elements, so a
            // six-element list leaves Num and Bonus at 0 and DealFlg false. Once the check passes,
            // indices 6, 7 and 8 are all read, so the full form is nine elements.
            if(values.Count>cnt){
                shopProductMasterData.Num = values[cnt].AsInt32();
                cnt ++;
                shopProductMasterData.Bonus = values[cnt].AsInt32();
                cnt ++;
                shopProductMasterData.DealFlg = values[cnt].AsBoolean();
                cnt ++;
            }
            return shopProductMasterData;
        }
        
    }
}
