/*
 * Turns one character's plist hashtable into an ImportCharacterMasterData. Scalar fields are
 * copied, and nested tables are expanded into expression, style, image and position lists.
 * LoadFromPlistHash matches each key by value and ignores keys it does not know. GetCharacterKey
 * later derives a key from the nickname when none was given. ImportExpressionData and
 * ImportStyleData keep their ids as the string keys of their tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OtomeBuilder
{
    [Serializable]
    public class ImportCharacterMasterData
    {
        [SerializeField]
        public int Id;

        [SerializeField]
        public string NickName;

        [SerializeField]
        public string CharacterKey;

        [SerializeField]
        public bool IsMySelf;
        // 選択肢主人公か？
        [SerializeField]
        public List<ImportExpressionData> Expressions;
        [SerializeField]
        public List<ImportStyleData> Styles;
        [SerializeField]
        public List<ImportCharacterImageData> ImageList;
        [SerializeField]
        public List<ImportCharacterPositionData> PositionList;

        /// <summary>
        /// CharacterKeyが空欄だった場合、名前からKeyを推測。
        /// </summary>
        /// <returns></returns>
        public string GetCharacterKey()
        {
            if (string.IsNullOrEmpty(this.CharacterKey))
            {
                string key = NickName.Trim();
                key = key.Replace(" ", "_");
                key = key.Replace("　", "_");
                return key;
            }

            return CharacterKey;
        }


        /// <summary>
        /// Values are unboxed with exact casts, so each must already be boxed as the target type:
        /// an int stored where a float is read, or a long where an int is read, throws
        /// InvalidCastException. Keys that are absent leave their fields at default values.
        /// </summary>
        public static ImportCharacterMasterData LoadFromPlistHash(Hashtable ht)
        {
            var data = new ImportCharacterMasterData();

            // All four lists are created before the loop, so they are empty rather than null when
            // the table lacks the matching key.
            data.ImageList = new List<ImportCharacterImageData>();
            data.PositionList = new List<ImportCharacterPositionData>();
            data.Expressions = new List<ImportExpressionData>();
            data.Styles = new List<ImportStyleData>();
            foreach (var key in ht.Keys)
            {
                if (Equals(key, "characterId")) { data.Id = (int)ht[key]; }
                else if (Equals(key, "characterImages")) {
                    var imageList = (ArrayList)ht[key];
                    // Each element of the ArrayList is cast to Hashtable, so any other element
                    // type throws; images keep the array's order.
                    foreach (Hashtable imageHash in imageList)
                    {
                        var imageData = new ImportCharacterImageData();
                        foreach (var imageKey in imageHash.Keys)
                        {
                            if (Equals(imageKey, "expression")) imageData.expression_id = (int)imageHash[imageKey];
                            else if (Equals(imageKey, "imagePath")) imageData.image = (string)imageHash[imageKey];
                            else if (Equals(imageKey, "style")) imageData.style_id = (int)imageHash[imageKey];
                            else if (Equals(imageKey, "x")) imageData.x = (float)imageHash[imageKey];
                            else if (Equals(imageKey, "y")) imageData.y = (float)imageHash[imageKey];
                            else if (Equals(imageKey, "scale")) imageData.scale = (float)imageHash[imageKey];
                            else if (Equals(imageKey, "layer")) imageData.layer = (int)imageHash[imageKey];
                        }
                        data.ImageList.Add(imageData);
                    }
                        
                }
                else if (Equals(key, "expressions"))
                {
                    var expressions = (Hashtable)ht[key];
                    // Hashtable enumeration order is unspecified, so expressions, styles and
                    // positions are added in no guaranteed order.
                    foreach (var expkey in expressions.Keys)
                    {
                        var expression = new ImportExpressionData();
                        expression.ExpressionId = (string)expkey;
                        expression.Name = (string)expressions[expkey];

                        data.Expressions.Add(expression);
                    }
                }//Expressions
                else if (Equals(key, "myself")) { data.IsMySelf = (bool)ht[key]; }
                else if (Equals(key, "nickName")) { data.NickName = (string)ht[key]; }
                else if (Equals(key, "characterKey")) { data.CharacterKey = (string)ht[key]; }
                else if (Equals(key, "positions"))
                {
                    var positions = (Hashtable)ht[key];
                    foreach (var posKey in positions.Keys)
                    {
                        var position = new ImportCharacterPositionData();
                        // The position id comes from the table key, which must be numeric text:
                        // "3" gives 3, while a non-numeric key makes int.Parse throw
                        // FormatException.
                        position.position_id = int.Parse((string)posKey);

                        var posDetail = (Hashtable)positions[posKey];
                        foreach (var posDetailKey in posDetail.Keys)
                        {
                            if (Equals(posDetailKey, "scale")) position.scale = (float)posDetail[posDetailKey];
                            else if (Equals(posDetailKey, "x")) position.x = (float)posDetail[posDetailKey];
                            else if (Equals(posDetailKey, "y")) position.y = (float)posDetail[posDetailKey];
                            else if (Equals(posDetailKey, "scale-pt")) position.scale_pt = (float)posDetail[posDetailKey];
                            else if (Equals(posDetailKey, "x-pt")) position.x_pt = (float)posDetail[posDetailKey];
                            else if (Equals(posDetailKey, "y-pt")) position.y_pt = (float)posDetail[posDetailKey];
                            else if (Equals(posDetailKey, "name")) position.name = (string)posDetail[posDetailKey];
                        }
                        data.PositionList.Add(position);
                    }
                }//Positions
                else if (Equals(key, "styles"))
                {
                    var styles = (Hashtable)ht[key];
                    foreach (var stylekey in styles.Keys)
                    {
                        var style = new ImportStyleData();
                        style.StyleId = (string)stylekey;
                        style.Name = (string)styles[stylekey];

                        data.Styles.Add(style);
                    }
                }
            }

            return data;
        }
    }

    /// <summary>
    /// Expression and style ids stay as the string keys of their tables, while image entries carry
    /// int ids.
    /// </summary>
    [Serializable]
    public class ImportExpressionData
    {
        public string ExpressionId;
        public string Name;
    }

    [Serializable]
    public class ImportStyleData
    {
        public string StyleId;
        public string Name;
    }
}
