using System;
using UnityEngine;

/// <summary>
/// Builds a Texture2D from TGA bytes: true-colour (16, 24, 32 bits) and grey images, raw or run-length encoded.
/// </summary>
internal class TGALoader {

    // TGA has no magic: the header fields must hold a supported image type and depth.
    public static bool IsTGATexture(byte[] data) {
        if (data.Length < 18 || data[1] != 0)
            return false;
        int type = data[2] & ~8;
        int bpp = data[16];
        if (type == 2)
            return bpp == 16 || bpp == 24 || bpp == 32;
        return type == 3 && bpp == 8;
    }

    /// <summary>
    /// TGA holds one level, so mipmapBias has nothing to drop.
    /// </summary>
    public static Texture2D Load(byte[] data, int mipmapBias = -1) {
        if (!IsTGATexture(data))
            return null;

        int width = BitConverter.ToUInt16(data, 12);
        int height = BitConverter.ToUInt16(data, 14);
        if (width == 0 || height == 0)
            return null;
        int pixelSize = data[16] / 8;
        bool rle = (data[2] & 8) != 0;
        bool topDown = (data[17] & 0x20) != 0;
        int pos = 18 + data[0];

        var pixels = new Color32[width * height];
        int count = 0;
        try {
            while (count < pixels.Length) {
                int run = 1;
                bool repeat = false;
                if (rle) {
                    int packet = data[pos++];
                    run = (packet & 0x7f) + 1;
                    repeat = (packet & 0x80) != 0;
                }
                for (int i = 0; i < run && count < pixels.Length; i++) {
                    var c = ReadPixel(data, pos, pixelSize);
                    if (!repeat)
                        pos += pixelSize;
                    int x = count % width, y = count / width;
                    // rows are stored bottom up unless the descriptor says top down
                    pixels[(topDown ? height - 1 - y : y) * width + x] = c;
                    count++;
                }
                if (repeat)
                    pos += pixelSize;
            }
        }
        catch (IndexOutOfRangeException) {
            return null;
        }

        var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
        tex.SetPixels32(pixels);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.Apply(false, true);
        return tex;
    }

    private static Color32 ReadPixel(byte[] data, int pos, int pixelSize) {
        switch (pixelSize) {
        case 1:
            return new Color32(data[pos], data[pos], data[pos], 255);
        case 2:
            int v = data[pos] | (data[pos + 1] << 8);
            return new Color32((byte)(((v >> 10) & 31) * 255 / 31), (byte)(((v >> 5) & 31) * 255 / 31), (byte)((v & 31) * 255 / 31), 255);
        case 3:
            return new Color32(data[pos + 2], data[pos + 1], data[pos], 255);
        default:
            return new Color32(data[pos + 2], data[pos + 1], data[pos], data[pos + 3]);
        }
    }
}
