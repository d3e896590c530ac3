/*
 * LoadBMP reads the file header and the 40-byte info header into a BitmapInfoHeader. It then picks
 * the channel masks, reads a palette for images of 8 bits or fewer per pixel, and decodes each
 * padded row into Color32 values for a BMPImage. A bad signature, a short header, an unsupported
 * mode or bit depth, or truncated data each return null. ForceAlphaReadWhenPossible must be set
 * before the call.
 */
using System;
using System.IO;
using UnityEngine;

namespace TELVOZO.Image.BMP
{
    /// <summary>
    /// Reads uncompressed BMP files: palettes of 1, 4 and 8 bits, 16, 24 and 32 bits, with or without bit fields.
    /// </summary>
    public class BMPLoader
    {
        // The fourth byte of 32-bit BI_RGB pixels is read as alpha, unless it is zero everywhere.
        public bool ForceAlphaReadWhenPossible = false;

        public BMPImage LoadBMP(byte[] data)
        {
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data)))
                {
                    // The file must begin with the two-byte BMP signature; any other value returns
                    // null before anything else is read.
                    if (reader.ReadUInt16() != 0x4D42)
                        return null;
                    reader.ReadUInt32(); // file size
                    reader.ReadUInt32(); // reserved
                    uint offset = reader.ReadUInt32();

                    var img = new BMPImage();
                    var h = new BitmapInfoHeader();
                    h.size = reader.ReadUInt32();
                    // The fields read next need the full 40-byte layout, so a shorter info header
                    // is refused.
                    if (h.size < 40)
                        return null;
                    h.width = reader.ReadInt32();
                    h.height = reader.ReadInt32();
                    h.nColorPlanes = reader.ReadUInt16();
                    h.nBitsPerPixel = reader.ReadUInt16();
                    h.compressionMethod = (BMPComressionMode)reader.ReadInt32();
                    h.rawImageSize = reader.ReadUInt32();
                    h.xPPM = reader.ReadInt32();
                    h.yPPM = reader.ReadInt32();
                    h.nPaletteColors = reader.ReadUInt32();
                    h.nImportantColors = reader.ReadUInt32();
                    img.info = h;

                    uint rMask = 0, gMask = 0, bMask = 0, aMask = 0;
                    bool fields = h.compressionMethod == BMPComressionMode.BI_BITFIELDS || h.compressionMethod == BMPComressionMode.BI_ALPHABITFIELDS;
                    if (fields)
                    {
                        // masks follow the 40-byte header, inside it for the larger versions
                        rMask = reader.ReadUInt32();
                        gMask = reader.ReadUInt32();
                        bMask = reader.ReadUInt32();
                        // A header longer than 52 bytes, or the BI_ALPHABITFIELDS mode, also
                        // carries an alpha mask. Without one, aMask stays zero and the masked path
                        // gives alpha 255.
                        if (h.size > 52 || h.compressionMethod == BMPComressionMode.BI_ALPHABITFIELDS)
                            aMask = reader.ReadUInt32();
                    }
                    else if (h.compressionMethod != BMPComressionMode.BI_RGB)
                    {
                        Debug.LogWarning("BMP compression not supported: " + h.compressionMethod);
                        return null;
                    }
                    else if (h.nBitsPerPixel == 16)
                    {
                        // 16-bit BI_RGB pixels use five bits per channel: red in bits 10–14, green
                        // in 5–9 and blue in 0–4.
                        rMask = 0x7C00; gMask = 0x03E0; bMask = 0x001F;
                    }

                    Color32[] palette = null;
                    if (h.nBitsPerPixel <= 8)
                    {
                        // The palette starts right after the 14-byte file header and the info
                        // header, whatever the header's size.
                        reader.BaseStream.Seek(14 + h.size, SeekOrigin.Begin);
                        // A count of zero means the full palette, so 4 bits per pixel gives 1 << 4
                        // = 16 entries.
                        int count = h.nPaletteColors != 0 ? (int)h.nPaletteColors : 1 << h.nBitsPerPixel;
                        palette = new Color32[count];
                        for (int i = 0; i < count; i++)
                        {
                            var c = reader.ReadBytes(4);
                            // Entries are stored as blue, green, red and one more byte that is
                            // skipped, so alpha is always 255.
                            palette[i] = new Color32(c[2], c[1], c[0], 255);
                        }
                    }

                    int w = h.absWidth, ht = h.absHeight, bpp = h.nBitsPerPixel;
                    // Rows are padded to 4 bytes: 3 pixels at 24 bits gives (72 + 31) / 32 * 4 =
                    // 12 bytes, 9 of them data.
                    int stride = ((w * bpp + 31) / 32) * 4;
                    reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                    var pixels = new Color32[w * ht];
                    bool alphaSeen = false;
                    for (int y = 0; y < ht; y++)
                    {
                        var row = reader.ReadBytes(stride);
                        if (row.Length < stride)
                            return null;
                        // rows are stored bottom up unless the height is negative
                        int dst = (h.height > 0 ? y : ht - 1 - y) * w;
                        for (int x = 0; x < w; x++)
                        {
                            Color32 c;
                            if (palette != null)
                            {
                                int bit = x * bpp;
                                // Pixels are packed high bits first. At 4 bits, x = 0 takes row[0]
                                // >> 4 and x = 1 takes row[0] & 15.
                                int index = (row[bit >> 3] >> (8 - bpp - (bit & 7))) & ((1 << bpp) - 1);
                                c = index < palette.Length ? palette[index] : new Color32(0, 0, 0, 255);
                            }
                            else if (bpp == 24 || (bpp == 32 && !fields))
                            {
                                int p = x * bpp / 8;
                                // The fourth byte is read only for 32 bits with the flag on;
                                // otherwise it is ignored and alpha is 255.
                                byte a = bpp == 32 && ForceAlphaReadWhenPossible ? row[p + 3] : (byte)255;
                                alphaSeen |= a != 0;
                                c = new Color32(row[p + 2], row[p + 1], row[p], a);
                            }
                            else if (bpp == 16 || bpp == 32)
                            {
                                uint v = bpp == 16 ? BitConverter.ToUInt16(row, x * 2) : BitConverter.ToUInt32(row, x * 4);
                                c = new Color32(Channel(v, rMask), Channel(v, gMask), Channel(v, bMask), aMask != 0 ? Channel(v, aMask) : (byte)255);
                            }
                            else
                            {
                                // Bit depths that are not 8 or below, 16, 24 or 32, such as 48,
                                // return null.
                                return null;
                            }
                            pixels[dst + x] = c;
                        }
                    }
                    // When alpha was read but was zero in every pixel, the image is made fully
                    // opaque instead of invisible.
                    if (bpp == 32 && !fields && ForceAlphaReadWhenPossible && !alphaSeen)
                    {
                        for (int i = 0; i < pixels.Length; i++)
                            pixels[i].a = 255;
                    }
                    img.imageData = pixels;
                    return img;
                }
            }
            catch (Exception e) when (e is EndOfStreamException || e is IndexOutOfRangeException)
            {
                // Reading past the end, or indexing a short array returned by ReadBytes, ends here
                // with null.
                return null;
            }
        }

        private static byte Channel(uint value, uint mask)
        {
            if (mask == 0)
                return 0;
            int shift = 0;
            while (((mask >> shift) & 1) == 0)
                shift++;
            uint max = mask >> shift;
            // The field is scaled to 0–255. With mask 0x03E0 the shift is 5 and max is 31, so a
            // field of 16 gives 16 * 255 / 31 = 131.
            return (byte)(((value & mask) >> shift) * 255 / max);
        }
    }
}
