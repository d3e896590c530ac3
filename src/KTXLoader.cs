/*
 * Parses a KTX byte array into a Unity Texture2D. IsKTXTexture matches the 12-byte KTX identifier,
 * and Load checks it again before reading the 64-byte header. Load maps the OpenGL internal format
 * to a TextureFormat and gathers every mip level's image bytes into one buffer. It then compacts
 * padded RGB rows and uploads the result, returning null for an unsupported format, byte order or
 * sizes that do not fit the data.
 */
using System;
using System.IO;
using UnityEngine;

internal class KTXLoader {
    /// <summary>
    /// OpenGL internal format codes this loader recognizes, each mapped to one Unity TextureFormat
    /// in Load.
    /// </summary>
    private enum GLFormat {
        GL_RGB                                  = 0x1907,
        GL_RGBA                                 = 0x1908,
        GL_RGB565                               = 0x8D62,
        GL_RGBA4                                = 0x8056,
        GL_COMPRESSED_RGBA_S3TC_DXT1_EXT        = 0x83F1,
        GL_COMPRESSED_RGBA_S3TC_DXT5_EXT        = 0x83F3,
        GL_ETC1_RGB8_OES                        = 0x8D64,
        GL_COMPRESSED_RGB8_ETC2                 = 0x9274,
        GL_COMPRESSED_RGB8_PUNCHTHROUGH_ALPHA1_ETC2 = 0x9276,
        GL_COMPRESSED_RGBA8_ETC2_EAC            = 0x9278,
        GL_COMPRESSED_RGB_PVRTC_4BPPV1_IMG      = 0x8C00,
        GL_COMPRESSED_RGB_PVRTC_2BPPV1_IMG      = 0x8C01,
        GL_COMPRESSED_RGBA_PVRTC_4BPPV1_IMG     = 0x8C02,
        GL_COMPRESSED_RGBA_PVRTC_2BPPV1_IMG     = 0x8C03,
    }

    public static bool IsKTXTexture(byte[] data) {
        byte[] magicCode = new byte[] { 0xAB, 0x4B, 0x54, 0x58, 0x20, 0x31, 0x31, 0xBB, 0x0D, 0x0A, 0x1A, 0x0A };
        if (data.Length < magicCode.Length)
            return false;

        for (int i = 0; i < magicCode.Length; i++) {
            if (data[i]!= magicCode[i]) {
                return false;
            }
        }
        return true;
    }

    public static Texture2D Load(byte[] data) {
        if (!IsKTXTexture(data))
            return null;
        // 64 bytes is the 12-byte identifier plus thirteen 32-bit header fields.
        if (data.Length < 64)
            return null;

        using (var reader = new BinaryReader(new MemoryStream(data))) {
            reader.ReadBytes(12); //skip magic code

            // BinaryReader always reads little-endian, so this matches only files written
            // little-endian; other byte orders are rejected rather than swapped.
            var endian = reader.ReadUInt32();
            if (endian != 0x04030201) {
                return null;
            }

            //skip not required fields
            reader.ReadUInt32(); //type
            reader.ReadUInt32(); //type size
            reader.ReadUInt32(); //format
            var internalFormat = reader.ReadUInt32();
            reader.ReadUInt32(); //internal fmt base
            var width = reader.ReadInt32();
            var height = reader.ReadInt32();
            if (width <= 0 || height <= 0) {
                return null;
            }
            reader.ReadUInt32(); //depth
            reader.ReadUInt32(); //array elements
            reader.ReadUInt32(); //face count
            var mipmapCount = reader.ReadUInt32();
            // Length of the key/value metadata block, which is skipped without parsing.
            var keyValueBytes = reader.ReadInt32();

            if (keyValueBytes > 0) {
                reader.ReadBytes(keyValueBytes); // skipping key value pairs
            }

            TextureFormat format = TextureFormat.RGB24;

            // Codes not listed here fall to the inner switch, which returns null for any code it
            // does not know either.
            switch ((GLFormat)internalFormat) {
            case GLFormat.GL_COMPRESSED_RGB8_ETC2:
                format = TextureFormat.ETC2_RGB;
                break;

            case GLFormat.GL_COMPRESSED_RGB8_PUNCHTHROUGH_ALPHA1_ETC2:
                format = TextureFormat.ETC2_RGBA1;
                break;

            case GLFormat.GL_COMPRESSED_RGBA8_ETC2_EAC:
                format = TextureFormat.ETC2_RGBA8;
                break;

            case GLFormat.GL_COMPRESSED_RGB_PVRTC_2BPPV1_IMG:
                format = TextureFormat.PVRTC_RGB2;
                break;

            case GLFormat.GL_COMPRESSED_RGBA_PVRTC_2BPPV1_IMG:
                format = TextureFormat.PVRTC_RGBA2;
                break;

            case GLFormat.GL_COMPRESSED_RGB_PVRTC_4BPPV1_IMG:
                format = TextureFormat.PVRTC_RGB4;
                break;

            case GLFormat.GL_COMPRESSED_RGBA_PVRTC_4BPPV1_IMG:
                format = TextureFormat.PVRTC_RGBA4;
                break;

            default:
                switch ((GLFormat)internalFormat) {
                case GLFormat.GL_RGB:
                    format = TextureFormat.RGB24;
                    break;

                case GLFormat.GL_RGBA:
                    format = TextureFormat.RGBA32;
                    break;

                case GLFormat.GL_RGB565:
                    format = TextureFormat.RGB565;
                    break;

                case GLFormat.GL_COMPRESSED_RGBA_S3TC_DXT1_EXT:
                    format = TextureFormat.DXT1;
                    break;

                case GLFormat.GL_COMPRESSED_RGBA_S3TC_DXT5_EXT:
                    format = TextureFormat.DXT5;
                    break;

                case GLFormat.GL_ETC1_RGB8_OES:
                    format = TextureFormat.ETC_RGB4;
                    break;

                case GLFormat.GL_RGBA4:
                    format = TextureFormat.RGBA4444;
                    break;

                default:
                    return null;

                }
                break;
            }

            // Bytes left for image data: everything after the header and metadata, minus one
            // 4-byte imageSize field per mip level.
            var remaining = reader.BaseStream.Length - reader.BaseStream.Position - ((long)mipmapCount * 4);
            if (remaining < 0) {
                return null;
            }
            var pixelDataLength = (int)remaining;
            var pixels = new byte[pixelDataLength];
            var offset = 0;
            // Each level is prefixed with its byte size, and the levels are packed back to back
            // from index 0; unused trailing bytes stay zero.
            for (var i = 0; i < mipmapCount; i++) {
                int imageSize = reader.ReadInt32();
                // Rejects negative sizes and any level larger than the space left in the buffer.
                if (imageSize < 0 || imageSize > pixels.Length - offset) {
                    return null;
                }
                reader.Read(pixels, offset, imageSize);
                offset += imageSize;
            }

            //stride fix for rgb24
            if (internalFormat == (int)GLFormat.GL_RGB){
                if ((long)width * 3 > pixels.Length) {
                    return null;
                }
                int line = width * 3;
                int sourceStride = (line + 3) / 4 * 4;

                //nothing to do when lines are already 4-byte aligned
                if(line != sourceStride){
                    if ((long)sourceStride * (height - 1) + line > pixels.Length) {
                        return null;
                    }
                    // Moves each row down to close the padding. Row 0 is already in place, and
                    // copying in increasing order means a destination never overlaps a source row
                    // not yet copied. Only base-level rows are moved.
                    for (int y = 1; y < height; y++)
                    {
                        Buffer.BlockCopy(pixels, sourceStride * y, pixels, line * y, line);
                    }
                }
            }

            // The mip flag depends only on the header count; the buffer holds every level read
            // above.
            var tex = new Texture2D(width, height, format, mipmapCount > 1);
            tex.LoadRawTextureData(pixels);
            tex.wrapMode = TextureWrapMode.Clamp;
            // Passing true as the second argument uploads to the GPU and drops the CPU-side copy,
            // so scripts can no longer read the pixels.
            tex.Apply(false, true);

            return tex;
        }
    }
}
