/*
 * Parses a DDS byte array into a Unity Texture2D. IsDDSTexture checks only the four-byte magic.
 * Load reads the fixed 128-byte header, maps the pixel-format flags and channel masks to a
 * TextureFormat, and can skip leading mip levels. It then fixes byte order and alpha for
 * uncompressed data and uploads the remaining bytes. Load returns null when the header or pixel
 * format is not one it handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal class DDSLoader  {

    /// <summary>
    /// Header flag bit saying the mip-map count field is valid; without it the count is treated as
    /// 1.
    /// </summary>
    private const uint DDSD_MIPMAPCOUNT_BIT = 0x00020000;

    /// <summary>
    /// Pixel-format flag bits tested against ddpfFlags to choose the texture format.
    /// </summary>
    private const uint DDPF_ALPHAPIXELS = 0x00000001;
    private const uint DDPF_ALPHA       = 0x00000002;
    private const uint DDPF_FOURCC      = 0x00000004;
    private const uint DDPF_RGB         = 0x00000040;
    private const uint DDPF_YUV         = 0x00000200;
    private const uint DDPF_LUMINANCE   = 0x00020000;
    private const uint DDPF_NORMAL      = 0x80000000;

    /// <summary>
    /// Checks only the first four bytes against the ASCII "DDS " magic; Load validates the rest of
    /// the header.
    /// </summary>
    public static bool IsDDSTexture(byte[] data) {
        byte[] magicCode = new byte[] { Convert.ToByte('D'), Convert.ToByte('D'), Convert.ToByte('S'), Convert.ToByte(' ') };
        if (data.Length < magicCode.Length)
            return false;

        for (int i = 0; i < magicCode.Length; i++) {
            if (data[i]!= magicCode[i]) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A mipmapBias of N skips up to N leading mip levels but never the last one; zero or below
    /// loads from the top level.
    /// </summary>
    public static Texture2D Load(byte[] data, int mipmapBias = -1) {
        // 128 bytes is the 4-byte magic plus the 124-byte header, so shorter data cannot hold a
        // full header.
        if (data.Length < 128) return null;

        using (var reader = new BinaryReader(new MemoryStream(data))) {

            var magic = reader.ReadBytes(4);
            if (!fourCCEquals(magic, "DDS ")) return null; // this is not a dds! 
            var size = reader.ReadUInt32();
            if (size != 124) return null;
            var flags = reader.ReadUInt32();
            var height = (int)reader.ReadUInt32();
            var width = (int)reader.ReadUInt32();
            if (width <= 0 || height <= 0) return null;
            var pitchOrLinearSize = (int)reader.ReadUInt32();
            var depth = (int)reader.ReadUInt32();
            var mipmapCount = (int)reader.ReadUInt32();
            // When the flag is absent the stored count is ignored, so a single-level texture is
            // created.
            if ((flags & DDSD_MIPMAPCOUNT_BIT) == 0){
                mipmapCount = 1;
            }
            // dwReserved1[11]
            for (int i = 0; i < 11; i++)
            {
               reader.ReadUInt32();
            }

            /* DDS_PIXELFORMAT */
            var dwSize = reader.ReadUInt32();
            var ddpfFlags = reader.ReadUInt32();
            var fourCC = reader.ReadBytes(4);
            var rgbBitCount = reader.ReadUInt32();
            // Bytes per uncompressed pixel, e.g. 32 bits gives 4 and 24 gives 3.
            var pixelSize = (int)rgbBitCount/8;
            var rBitMask = reader.ReadUInt32();
            var gBitMask = reader.ReadUInt32();
            var bBitMask = reader.ReadUInt32();
            var aBitMask = reader.ReadUInt32();
            /* END of DDS_PIXELFORMAT */

            var ddsCaps1 = (int)reader.ReadUInt32();
            var ddsCaps2 = (int)reader.ReadUInt32();
            var ddsCaps3 = (int)reader.ReadUInt32();
            var ddsCaps4 = (int)reader.ReadUInt32();
            reader.ReadUInt32(); // dwReserved2
            /* END OF DDS_HEADER */

            bool isNormal = ((ddpfFlags & DDPF_NORMAL) != 0);
            var hasAlpha = ((ddpfFlags & DDPF_ALPHA) != 0);
            var hasFourCC = ((ddpfFlags & DDPF_FOURCC) != 0);
            var hasRGB = ((ddpfFlags & DDPF_RGB) != 0);
            var hasAlphaPixels = ((ddpfFlags & DDPF_ALPHAPIXELS) != 0);
            var hasLuminance = ((ddpfFlags & DDPF_LUMINANCE) != 0);
            // Channel mask patterns identifying byte order: isRGBA8 has red in the low byte and
            // isBGRA8 has blue there, which later triggers a byte swap.
            var isRGBA8 = rBitMask == 0xff && gBitMask == 0xff00 && bBitMask == 0xff0000;
            var isBGRA8 = rBitMask == 0xff0000 && gBitMask == 0xff00 && bBitMask == 0xff;
            var isRGB565 = rBitMask == 0xf800 && gBitMask == 0x07E0 && bBitMask == 0x001F;
            var isARGB4 = aBitMask == 0xf000 && rBitMask == 0xf00 && gBitMask == 0x0f0 && bBitMask == 0x00f;
            var isRGBA4 = aBitMask == 0x000f && rBitMask == 0xf000 && gBitMask == 0xf00 && bBitMask == 0x0f0;

            TextureFormat format = TextureFormat.ARGB32;
            bool compressed = false;
            // Any FourCC marks the data compressed; DXT1 and DXT5 replace the ARGB32 default
            // format.
            if (hasFourCC) {
                compressed = true;

                if (fourCCEquals(fourCC, "DXT1"))
                {
                    format = TextureFormat.DXT1;
                }
                else if (fourCCEquals(fourCC, "DXT5"))
                {
                    format = TextureFormat.DXT5;
                }
            }
            else if (hasRGB) {
                // Four-byte pixels or an alpha flag give RGBA32, otherwise RGB24; the two 4-bit
                // layouts are accepted only with the alpha-pixels flag.
                if (isRGBA8 || isBGRA8)
                    format = hasAlphaPixels || pixelSize == 4 ? TextureFormat.RGBA32 : TextureFormat.RGB24;
                else if (isRGB565)
                    format = TextureFormat.RGB565;
                else if (hasAlphaPixels && isARGB4)
                    format = TextureFormat.ARGB4444;
                else if (hasAlphaPixels && isRGBA4)
                    format = TextureFormat.RGBA4444;
                else
                    return null;
            }
            else if (!hasRGB && (hasAlpha != hasLuminance)) {
                format = TextureFormat.Alpha8;
            }
            else {
                return null;
            }

            int pixelOffset = 128;

            //mipmapBias default value is -1, but since bias 0 also does nothing, clamp it as 0
            int kBias = mipmapBias <= 0 ? 0 : mipmapBias;
            // DXT1 stores each 4x4 texel block in 8 bytes, the other formats in 16.
            int blockSize = format == TextureFormat.DXT1 ? 8 : 16;
            // Each pass skips one level. For a 256x256 DXT1 with bias 2 and five mips, it adds
            // 64*64*8 = 32768 and then 32*32*8 = 8192, so pixels start at 41088 and the size
            // becomes 64x64. The Min with mipmapCount - 1 keeps at least one level.
            for (int i = System.Math.Min(kBias, mipmapCount - 1); i > 0; --i) {
                long levelSize = compressed ? (((long)width + 3) / 4) * (((long)height + 3) / 4) * blockSize : (long)width * height * pixelSize;
                // Returns null if a level would run past the end of the data, before the offset is
                // cast to int.
                if (levelSize < 0 || levelSize > reader.BaseStream.Length - pixelOffset) return null;
                pixelOffset  += (int)levelSize;
                if (width > 1) width /= 2;
                if (height > 1) height /= 2;
            }

            // Everything after the offset is read, including any smaller mip levels that follow.
            var length = reader.BaseStream.Length - pixelOffset;
            reader.BaseStream.Seek(pixelOffset, SeekOrigin.Begin);
            var pixels = reader.ReadBytes((int)length);

            if (!compressed){
                // 32-bit pixels without an alpha flag keep their fourth byte, made opaque.
                if (!hasAlphaPixels && pixelSize == 4)
                    for (int i = 3; i < pixels.Length; i += 4) pixels[i] = 255;
                // Swaps the first and third byte of each pixel so blue-first data matches the
                // red-first order of the chosen format; pixels under three bytes cannot hold both.
                if (isBGRA8){
                    if (pixelSize < 3) return null;
                    for (uint i = 0; i + 2 < pixels.Length; i += (uint)pixelSize) {
                        var tmp = pixels[i];
                        pixels[i] = pixels[i + 2];
                        pixels[i + 2] = tmp;
                    }
                }
            }

            // The current limit is saved so it can be restored once the texture has been uploaded.
            var cache = QualitySettings.masterTextureLimit;
            //turn the texture limiter off while loading if it would leave compressed blocks misaligned
            if(compressed && cache > 0 && ( width >> cache) % 4 != 0 && (height >> cache) %4 != 0) {
                QualitySettings.masterTextureLimit = 0;
            }

            // Width and height here are those of the first kept level after any bias skipping.
            var tex = new Texture2D(width, height, format, mipmapCount > 1);
            tex.LoadRawTextureData(pixels);
            tex.wrapMode = TextureWrapMode.Clamp;
            // Passing true as the second argument uploads to the GPU and drops the CPU-side copy,
            // so scripts can no longer read the pixels.
            tex.Apply(false, true);
            if(QualitySettings.masterTextureLimit != cache) {
                QualitySettings.masterTextureLimit = cache;
            }

            return tex;
        }
    }

    /// <summary>
    /// Compares the first four bytes with the first four characters; both must have at least four
    /// elements.
    /// </summary>
    private static bool fourCCEquals(IList<byte> bytes, string s) {
        return bytes[0] == s[0] && bytes[1] == s[1] && bytes[2] == s[2] && bytes[3] == s[3];
    }
}
