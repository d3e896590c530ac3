/*
 * Imported resource entry whose path starts empty rather than null, plus width and height.
 */
using System;

namespace OtomeBuilder
{
    [Serializable]
    public class ImportResourceData
    {
        public string path = string.Empty;
        public float width;
        public float height;
    }
}
