using UnityEngine;

namespace TELVOZO.Image.BMP
{
    /// <summary>
    /// A decoded BMP: its info header and its pixels, bottom row first.
    /// </summary>
    public class BMPImage
    {
        public BitmapInfoHeader info;
        public Color32[] imageData;

        public Texture2D ToTexture2D()
        {
            var tex = new Texture2D(info.absWidth, info.absHeight, TextureFormat.RGBA32, false);
            tex.SetPixels32(imageData);
            tex.Apply();
            return tex;
        }
    }
}
