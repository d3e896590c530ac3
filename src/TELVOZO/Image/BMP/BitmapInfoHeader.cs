/*
 * Holds a BMP info header as a plain struct. width and height keep their signs from the file, and
 * absWidth and absHeight give the pixel counts.
 */
using UnityEngine;

namespace TELVOZO.Image.BMP
{
    public struct BitmapInfoHeader
    {
        public uint size;
        public int width;
        /// <summary>
        /// In BMP, a negative height means the rows are stored from top to bottom.
        /// </summary>
        public int height;
        public ushort nColorPlanes;
        public ushort nBitsPerPixel;
        public BMPComressionMode compressionMethod;
        public uint rawImageSize;
        public int xPPM;
        public int yPPM;
        public uint nPaletteColors;
        public uint nImportantColors;
        public int absWidth
        {
            get
            {
                return Mathf.Abs(width);
            }
        }
        public int absHeight
        {
            get
            {
                return Mathf.Abs(height);
            }
        }
    }
}
