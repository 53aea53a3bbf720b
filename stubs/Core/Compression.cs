// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The host's zip reader and CRC-32, handing on to the SharpZipLib package.
namespace _3S.CoDeSys.Compression.Zip
{
    using System.IO;

    public class ZipEntry
    {
        internal ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry)
        {
            Name = entry.Name;
            Crc = entry.Crc;
        }

        public string Name { get; private set; }

        /// <summary>CRC-32 of the uncompressed data as stored in the archive.</summary>
        public long Crc { get; private set; }
    }

    /// <summary>Reads a zip archive: GetNextEntry moves to the next entry, Read reads its data.</summary>
    public class ZipInputStream
    {
        private readonly ICSharpCode.SharpZipLib.Zip.ZipInputStream _stream;

        public ZipInputStream(Stream baseStream)
        {
            _stream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(baseStream);
        }

        public ZipEntry GetNextEntry()
        {
            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = _stream.GetNextEntry();
            return entry == null ? null : new ZipEntry(entry);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }
    }
}

namespace _3S.CoDeSys.Compression.Checksums
{
    using System;

    /// <summary>The standard CRC-32, as zip archives use it.</summary>
    public class Crc32
    {
        private readonly ICSharpCode.SharpZipLib.Checksum.Crc32 _crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

        /// <summary>The CRC-32 of all bytes passed to Update so far.</summary>
        public long Value
        {
            get { return _crc.Value; }
        }

        public void Update(byte[] buffer, int offset, int count)
        {
            _crc.Update(new ArraySegment<byte>(buffer, offset, count));
        }
    }
}
