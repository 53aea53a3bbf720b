// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Reads zip archives entry by entry (stored or deflated entries, from the central directory) and computes CRC-32.
namespace _3S.CoDeSys.Compression.Zip
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    public class ZipEntry
    {
        public ZipEntry(string stName, long lCrc)
        {
            Name = stName;
            Crc = lCrc;
        }

        public string Name { get; private set; }

        /// <summary>CRC-32 of the uncompressed data as stored in the archive.</summary>
        public long Crc { get; private set; }
    }

    /// <summary>Reads a zip archive: GetNextEntry moves to the next entry, Read reads its data.</summary>
    public class ZipInputStream : Stream
    {
        private readonly byte[] _archive;
        private readonly List<EntryRecord> _entries = new List<EntryRecord>();
        private int _nNextEntry;
        private Stream _entryData = Stream.Null;

        public ZipInputStream(Stream baseStream)
        {
            using (var copy = new MemoryStream())
            {
                baseStream.CopyTo(copy);
                _archive = copy.ToArray();
            }
            ReadCentralDirectory();
        }

        public ZipEntry GetNextEntry()
        {
            _entryData.Dispose();
            _entryData = Stream.Null;
            if (_nNextEntry >= _entries.Count)
            {
                return null;
            }
            EntryRecord record = _entries[_nNextEntry++];
            int nLocal = (int)record.LocalHeaderOffset;
            if (ReadUInt32(nLocal) != 0x04034b50)
            {
                throw new InvalidDataException("Bad local header of zip entry " + record.Name);
            }
            int nDataStart = nLocal + 30 + ReadUInt16(nLocal + 26) + ReadUInt16(nLocal + 28);
            var compressed = new MemoryStream(_archive, nDataStart, (int)record.CompressedSize, false);
            if (record.Method == 0)
            {
                _entryData = compressed;
            }
            else if (record.Method == 8)
            {
                _entryData = new DeflateStream(compressed, CompressionMode.Decompress);
            }
            else
            {
                throw new NotSupportedException("Zip compression method " + record.Method + " is not supported.");
            }
            return new ZipEntry(record.Name, record.Crc);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _entryData.Read(buffer, offset, count);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _entryData.Dispose();
            }
            base.Dispose(disposing);
        }

        private void ReadCentralDirectory()
        {
            // The end-of-central-directory record is at least 22 bytes and ends the archive
            // (followed by a comment of at most 65535 bytes).
            int nEnd = -1;
            for (int i = _archive.Length - 22; i >= 0 && i >= _archive.Length - 22 - 65535; i--)
            {
                if (ReadUInt32(i) == 0x06054b50)
                {
                    nEnd = i;
                    break;
                }
            }
            if (nEnd < 0)
            {
                throw new InvalidDataException("Not a zip archive.");
            }
            int nCount = ReadUInt16(nEnd + 10);
            int nPos = (int)ReadUInt32(nEnd + 16);
            for (int i = 0; i < nCount; i++)
            {
                if (ReadUInt32(nPos) != 0x02014b50)
                {
                    throw new InvalidDataException("Bad central directory entry.");
                }
                int nNameLength = ReadUInt16(nPos + 28);
                _entries.Add(new EntryRecord
                {
                    Method = ReadUInt16(nPos + 10),
                    Crc = ReadUInt32(nPos + 16),
                    CompressedSize = ReadUInt32(nPos + 20),
                    LocalHeaderOffset = ReadUInt32(nPos + 42),
                    Name = Encoding.UTF8.GetString(_archive, nPos + 46, nNameLength)
                });
                nPos += 46 + nNameLength + ReadUInt16(nPos + 30) + ReadUInt16(nPos + 32);
            }
        }

        private int ReadUInt16(int nOffset)
        {
            return _archive[nOffset] | (_archive[nOffset + 1] << 8);
        }

        private uint ReadUInt32(int nOffset)
        {
            return (uint)(ReadUInt16(nOffset) | (ReadUInt16(nOffset + 2) << 16));
        }

        private sealed class EntryRecord
        {
            public string Name;
            public int Method;
            public long Crc;
            public long CompressedSize;
            public long LocalHeaderOffset;
        }
    }
}

namespace _3S.CoDeSys.Compression.Checksums
{
    /// <summary>The standard CRC-32 (polynomial 0xEDB88320), as zip archives use it.</summary>
    public class Crc32
    {
        private static readonly uint[] s_table = CreateTable();
        private uint _crc;

        /// <summary>The CRC-32 of all bytes passed to Update so far.</summary>
        public long Value
        {
            get { return _crc; }
        }

        public void Update(byte[] buffer, int offset, int count)
        {
            uint crc = ~_crc;
            for (int i = offset; i < offset + count; i++)
            {
                crc = s_table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            _crc = ~crc;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
