/*
 * Reads and writes a single-payload pack format: a 16-byte preamble (magic, version, platform,
 * file type, header length, header encryption type and key), then a header block that may be
 * XOR-masked, then the payload. Open checks the preamble and keeps the reader. ReadHeader decodes
 * the header and its entry table and caches them, and ReadData uses that table to load, inflate
 * and reassemble the payload. The static Write produces the same layout in one pass, and both
 * sides use the same string, CRC-32 and masking helpers. On failure the readers call Close to
 * clear state, then set error and return false or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using DWORD = System.UInt32;
using System.Text;
using Ionic.Zlib;

namespace QuavoTo {
    public class AssetPack {
        public enum TargetPlatform : int {
            NOT_SET = 0,
            UNIVERSAL = 1        
        };

        public enum FileType : int {
            UNKNOWN = 0
        };

        public enum CompressionType : int {
            RAW = 0,
            DEFLATE = 1
        };

        public enum EncryptionType : int {
            UNENCRYPTED = 0,
            SIMPLE_XOR = 1
        };

        public class Header {
            /// <summary>
            /// One payload piece. ReadHeader makes packedOffset an absolute stream position;
            /// unpackedOffset is the running sum of the earlier entries' unpackedSize, and gives
            /// where the piece lands in the rebuilt output.
            /// </summary>
            internal struct DataEntry {
                public uint packedOffset;
                public uint unpackedOffset;
                public uint packedSize;
                public uint unpackedSize;
                public uint crc32;
            };

            public string name { get; internal set; }
            public uint dataSize { get; internal set; }
            public uint dataCRC32 { get; internal set; }
            public CompressionType dataCompression { get; internal set; }
            public EncryptionType dataEncryption { get; internal set; }

            private Dictionary<string, string> m_meta = null;
            /// <summary>
            /// Parsed from m_metaData on first access and reused after that. It stays null when no
            /// meta bytes have been read.
            /// </summary>
            public Dictionary<string, string> meta
            {
                get
                {
                    ParseMeta();
                    return m_meta;
                }
            }

            internal byte[] m_metaData;
            internal DataEntry[] m_dataEntries;

            /// <summary>
            /// Write stores a CRC of zero when calculateCRC32 is false, so any data passes in that
            /// case. Otherwise the whole buffer is hashed.
            /// </summary>
            public bool CheckCRC32(byte[] data) {
                if (dataCRC32 == 0) return true;
                return GetCRC32(data, 0, (uint)data.Length) == dataCRC32;
            }

            /// <summary>
            /// The meta block is a 16-bit pair count followed by length-prefixed UTF-8 keys and
            /// values. A repeated key makes Dictionary.Add throw ArgumentException, and nothing
            /// here catches it.
            /// </summary>
            void ParseMeta() {
                if (m_meta != null || m_metaData == null) return;

                m_meta = new Dictionary<string, string>();

                var r = new BinaryReader(
                            new MemoryStream(m_metaData));

                uint numEntries = r.ReadUInt16();
                for (uint j = 0; j < numEntries; j++) {
                    string key = ReadString(r);
                    string val = ReadString(r);
                    m_meta.Add(key, val);
                }
            }
        };

        public string error { get; private set; }
        public int version { get; private set; }
        public TargetPlatform targetPlatform { get; private set; }
        public FileType fileType { get; private set; }

        /// <summary>
        /// Holds the four ASCII bytes "GADP" as a 32-bit value. Open compares it with the first
        /// four bytes of the stream.
        /// </summary>
        static readonly DWORD m_magic = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("GADP"), 0);
        BinaryReader m_reader = null;
        Header m_header = null;

        public AssetPack() {}

        public bool Open(byte[] data) {
            return Open(new BinaryReader(new MemoryStream(data)));
        }

        /// <summary>
        /// Close runs first, so a reused instance drops any earlier reader and cached header. Only
        /// the 8-byte preamble is read here; the header is left for ReadHeader. Each error is set
        /// after Close, because Close clears error.
        /// </summary>
        public bool Open(BinaryReader r) {
            Close();

            m_reader = r;
            if (m_reader == null) {
                Close();
                error = "invalid reader";
                return false;
            }

            try {
                UInt32 magic = r.ReadUInt32();
                if (magic != m_magic) {
                    Close();
                    error = "not a gadp pack";
                    return false;
                }

                version = r.ReadUInt16();
                // Only versions 0 and 1 are accepted.
                if (version > 1) {
                    Close();
                    error = "incompatible version";
                    return false;
                }

                targetPlatform = (TargetPlatform)r.ReadByte();
                fileType = (FileType)r.ReadByte();
            }
            catch (IOException e) {
                Close();
                error = e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The result stays cached in m_header until Close, so repeated calls, including the one
        /// from ReadData, parse only once. It seeks to absolute positions, so it does not depend on
        /// where Open left the stream.
        /// </summary>
        public Header ReadHeader() {
            if (m_header != null) return m_header;
            if (m_reader == null) {
                error = "invalid reader";
                return null;
            }

            m_header = new Header();

            try {
                
                // Bytes 8 to 15 hold the header length (int32), the encryption type, the key, and
                // two padding bytes that Write emits.
                m_reader.BaseStream.Seek(8, SeekOrigin.Begin);
                int packedHeaderSize = m_reader.ReadInt32();
                EncryptionType headerEncryptionType = (EncryptionType)m_reader.ReadByte();
                byte headerEncryptionKey = m_reader.ReadByte();
                // The 16L makes the sum a long, so a large size cannot wrap. A header that would
                // run past the end of the stream is rejected before ReadBytes.
                if (packedHeaderSize < 0 || 16L + packedHeaderSize > m_reader.BaseStream.Length) {
                    Close();
                    error = "invalid header size";
                    return null;
                }
                m_reader.BaseStream.Seek(16, SeekOrigin.Begin);

                var packedHeaderData = m_reader.ReadBytes(packedHeaderSize);

                switch (headerEncryptionType) {
                    case EncryptionType.UNENCRYPTED:
                        break;
                    case EncryptionType.SIMPLE_XOR:
                        // XOR masking is its own inverse, so the routine Write used to mask the
                        // header also unmasks it here.
                        XOREncryption(headerEncryptionKey, packedHeaderData);
                        break;
                    default:
                        Close();
                        error = "unsupported header encryption";
                        return null;
                }

                var r = new BinaryReader(
                            new MemoryStream(
                                packedHeaderData));

                m_header.name = ReadString(r);
                m_header.dataSize = r.ReadUInt32();
                m_header.dataCRC32 = r.ReadUInt32();
                m_header.dataCompression = (CompressionType)r.ReadByte();
                m_header.dataEncryption = (EncryptionType)r.ReadByte();
                ushort dataEntriesCount = r.ReadUInt16();

                m_header.m_dataEntries = new Header.DataEntry[dataEntriesCount];

                // Stored offsets are relative to the payload, which starts right after the header.
                // For example, a header length of 40 puts the payload at 56, so a stored offset of
                // 0 becomes 56.
                uint dataOffset = (uint)(16 + packedHeaderSize);
                uint j = 0, poff = 0;
                for (; j < dataEntriesCount; j++) {
                    m_header.m_dataEntries[j].packedOffset = r.ReadUInt32() + dataOffset;
                    m_header.m_dataEntries[j].unpackedOffset = poff;
                    m_header.m_dataEntries[j].packedSize = r.ReadUInt32();
                    m_header.m_dataEntries[j].unpackedSize = r.ReadUInt32();
                    m_header.m_dataEntries[j].crc32 = r.ReadUInt32();
                    poff += m_header.m_dataEntries[j].unpackedSize;
                }

                // The bytes between the end of the entry table and the end of the header form the
                // meta block, which is parsed later on demand.
                m_header.m_metaData = r.ReadBytes(
                                (int)(packedHeaderSize - r.BaseStream.Position));
            }
            catch (IOException e) {
                Close();
                error = e.Message;
                return null;
            }

            return m_header;
        }

        /// <summary>
        /// Before reading anything, every entry is checked against the stream length. When there is
        /// more than one entry, each is also checked against dataSize. With one entry, its bytes
        /// are returned as read or inflated. With several, each is inflated and copied into a
        /// dataSize buffer at its unpackedOffset.
        /// </summary>
        public byte [] ReadData () {
            var header = ReadHeader();
            if (header == null) return null;

            bool multiplexData = header.m_dataEntries.Length > 1;

            long streamLength = m_reader.BaseStream.Length;
            ulong unpackedTotal = 0;
            foreach (var entry in header.m_dataEntries) {
                // The casts to ulong keep offset plus size from wrapping.
                if ((ulong)entry.packedOffset + entry.packedSize > (ulong)streamLength ||
                    (multiplexData && (ulong)entry.unpackedOffset + entry.unpackedSize > header.dataSize)) {
                    Close();
                    error = "invalid data entry";
                    return null;
                }
                unpackedTotal += entry.unpackedSize;
            }
            // Together the entries must cover at least dataSize bytes. For example, entries of 4,
            // 4 and 2 give 10, which passes for dataSize 10 but fails for 12.
            if (multiplexData && header.dataSize > unpackedTotal) {
                Close();
                error = "invalid data size";
                return null;
            }

            var outputData = multiplexData ? new byte[header.dataSize] : null;

            try {
                foreach (var entry in header.m_dataEntries) {
                    m_reader.BaseStream.Seek(entry.packedOffset, SeekOrigin.Begin);
                    byte[] entryData = m_reader.ReadBytes((int)entry.packedSize);

                    switch (header.dataCompression) {
                        case CompressionType.RAW:
                            break;
                        case CompressionType.DEFLATE:
                            // A compression value other than the two listed falls through and
                            // leaves the bytes as read.
                            entryData = ZlibStream.UncompressBuffer(entryData);
                            break;
                    }

                    if (multiplexData) {
                        // Only the first unpackedSize bytes of each entry are copied. A shorter
                        // result is rejected so that BlockCopy does not read past its end.
                        if (entryData.Length < entry.unpackedSize) {
                            Close();
                            error = "invalid data entry";
                            return null;
                        }
                        Buffer.BlockCopy(
                            entryData, 0,
                            outputData, (int)entry.unpackedOffset,
                            (int)entry.unpackedSize);
                    }
                    else {
                        return entryData;
                    }
                }

                return outputData;
            }
            catch (Exception e) when (e is IOException || e is ZlibException) {
                Close();
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Clears the reader, the cached header, version and error, while targetPlatform and
        /// fileType keep their last values. Closing the BinaryReader also closes its stream.
        /// </summary>
        public void Close() {
            if (m_reader != null) m_reader.Close();
            m_reader = null;
            m_header = null;
            version = 0;
            error = null;
        }

        /// <summary>
        /// The header is built in a memory buffer first, because the preamble needs its length;
        /// then the preamble, header and payload go to writer. The writer is closed after a full
        /// write or an IOException. Returns false for DEFLATE with more than one piece or for an
        /// unknown compression type. IOException is the only exception caught.
        /// </summary>
        public static bool Write(BinaryWriter writer, string name, byte [] data, Dictionary<string, string> meta = null,
                                CompressionType compressionType = CompressionType.DEFLATE,
                                EncryptionType headerEncryptionType = EncryptionType.SIMPLE_XOR,
                                EncryptionType dataEncryptionType = EncryptionType.UNENCRYPTED,
                                uint dataSplitSize = 0,
                                bool calculateCRC32 = false,
                                TargetPlatform targetPlatform = TargetPlatform.NOT_SET,
                                FileType fileType = FileType.UNKNOWN) {

            try {
                uint rawSize = (uint)data.Length;
                uint rawCRC32 = calculateCRC32 ? GetCRC32(data, 0, (uint)data.Length) : 0;

                var w = new MemoryStream();
                var mw = new BinaryWriter(w);

                WriteString(mw, name);
                mw.Write(rawSize);
                mw.Write(rawCRC32);

                mw.Write((byte)compressionType);
                mw.Write((byte)dataEncryptionType);

                // Ceiling division: rawSize 10 with dataSplitSize 4 gives 9 / 4 + 1 = 3 pieces. Empty
                // data is one empty piece.
                uint dataPieces = dataSplitSize > 0 && rawSize > 0 ? (rawSize - 1) / dataSplitSize + 1 : 1;
                mw.Write((ushort)dataPieces);

                // poff is the raw offset of the current piece and is written as that piece's
                // stored offset.
                uint j = 0, poff = 0;
                for (; j < dataPieces; j++) {
                    mw.Write(poff);
                    var size = rawSize;
                    // For example, rawSize 10 with split 4 gives sizes 4, 4 and 2 at offsets 0, 4
                    // and 8; the last piece takes the remainder.
                    if (dataSplitSize > 0) size = j + 1 >= dataPieces ? rawSize - poff : dataSplitSize;
                    var crc32 = calculateCRC32 ? GetCRC32(data, poff, size) : 0;

                    switch (compressionType) {
                        case CompressionType.RAW:
                            mw.Write(size);
                            break;
                        case CompressionType.DEFLATE:
                            // Deflate is applied only to a single piece. data is replaced by its
                            // compressed form, whose length becomes packedSize, and that buffer is
                            // what is written as the payload at the end.
                            if (dataPieces > 1) return false;
                            data = ZlibStream.CompressBuffer(data);
                            mw.Write(data.Length);
                            break;
                        default:
                            return false;
                    }

                    mw.Write(size);
                    mw.Write(crc32);
                    poff += size;
                }

                if (meta != null) {
                    mw.Write((ushort) meta.Count);
                    foreach (var kvp in meta) {
                        WriteString(mw, kvp.Key);
                        WriteString(mw, kvp.Value);
                    }
                } else {
                    mw.Write((ushort) 0);
                }

                // The key falls in 0..254 and is stored in the preamble so the reader can rebuild
                // the same mask.
                byte headerEncryptionKey = (byte)(m_random.Next() % 255);

                var md = w.ToArray();
                switch (headerEncryptionType) {
                    case EncryptionType.UNENCRYPTED:
                        break;
                    case EncryptionType.SIMPLE_XOR:
                        XOREncryption(headerEncryptionKey, md);
                        break;
                }
                
                // This must match what Open and ReadHeader read: magic, version 1, platform and
                // file type (8 bytes), then header length, encryption type, key and two zero bytes
                // (16 in total). w.Length is the header size, which masking does not change.
                writer.Write("GADP".ToCharArray());
                writer.Write((ushort)1);
                writer.Write((byte)targetPlatform);
                writer.Write((byte)fileType);
                writer.Write((uint)w.Length);
                writer.Write((byte)headerEncryptionType);
                writer.Write(headerEncryptionKey);
                writer.Write(new byte[2]);

                writer.Write(md);
                writer.Write(data);
                writer.Close();
            }
            catch (IOException) {
                writer.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// A string is stored as a 16-bit byte count followed by its UTF-8 bytes; ReadString
        /// reverses this.
        /// </summary>
        static void WriteString(BinaryWriter bw, string s) {
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);
            bw.Write((ushort)bytes.Length);
            bw.Write(bytes);
        }

        static string ReadString(BinaryReader br) {
            ushort size = br.ReadUInt16();
            var bytes = br.ReadBytes(size);
            return Encoding.UTF8.GetString(bytes);
        }

        static uint [] CRC32Table = null;

        /// <summary>
        /// Computes the standard reflected CRC-32 with polynomial 0xEDB88320, as zlib does. The
        /// table is built once, on first use. For the bytes of "123456789" the result is
        /// 0xCBF43926. Callers must keep offset plus size within data.
        /// </summary>
        public static uint GetCRC32(byte[] data, uint offset, uint size) {
            if (CRC32Table == null) {
                CRC32Table = new uint[256];
                for (var n = 0; n < 256; n++) {
                    var c = (uint)n;
                    uint k;
                    for (k = 0; k < 8; k++) {
                        if ((c & 1) != 0) {
                            c = 0xedb88320 ^ (c >> 1);
                        }
                        else {
                            c = c >> 1;
                        }
                    }
                    CRC32Table[n] = c;
                }
            }

            var crc = ~(uint)0;

            for (uint n = offset; n < (offset + size); n++) {
                crc = CRC32Table[(crc ^ data[n]) & 0xff] ^ (crc >> 8);
            }

            return ~crc;
        }

        static private UInt64 MSWS(UInt64 x, UInt64 w) {
            x *= x; x += w = w + 0xb5ad4eceda1ce2a9; return x >> 32 | x << 32;
        }

        static private System.Random m_random = new System.Random();

        /// <summary>
        /// Builds a 68-byte mask from the seed through MSWS and XORs it over data in place, so byte
        /// j uses mask[j % 68]. The mask depends only on the seed, so applying this twice with the
        /// same seed restores the input.
        /// </summary>
        static void XOREncryption(byte seed, byte [] data) {
            var mask = new byte[4 * 17];
            ulong x = seed;
            ulong w = 39;
            x = MSWS(x, w);
            for (int j = 0; j < 17; j++) {
                x = MSWS(x, w);
                var bytes = BitConverter.GetBytes((uint)x);
                for (int m = 0; m < 4; m++) mask[j * 4 + m] = bytes[m];
            }

            for (uint j=0; j<data.Length; j++) {
                data[j] = (byte)(data[j] ^ mask[j % mask.Length]);
            }
        }

    };
}
