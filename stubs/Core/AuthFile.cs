// Stand-in for the host IDE's API: declared from the plug-in's calls.
// File access helpers handing on to System.IO.File and FileStream; PackIntoZip writes a zip archive.
namespace _3S.CoDeSys.Utilities
{
    using System.IO;
    using System.IO.Compression;

    public class AuthFileStream : FileStream
    {
        public AuthFileStream(string stPath, FileMode mode)
            : base(stPath, mode)
        {
        }

        public AuthFileStream(string stPath, FileMode mode, FileAccess access, FileShare share)
            : base(stPath, mode, access, share)
        {
        }
    }

    public static class AuthFile
    {
        public static bool Exists(string stPath)
        {
            return File.Exists(stPath);
        }

        public static void Delete(string stPath)
        {
            File.Delete(stPath);
        }

        public static void Move(string stSourcePath, string stDestinationPath)
        {
            File.Move(stSourcePath, stDestinationPath);
        }

        public static AuthFileStream Open(string stPath, FileMode mode)
        {
            return new AuthFileStream(stPath, mode);
        }

        public static AuthFileStream OpenRead(string stPath)
        {
            return new AuthFileStream(stPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>Like File.OpenWrite: opens or creates the file without truncating it.</summary>
        public static AuthFileStream OpenWrite(string stPath)
        {
            return new AuthFileStream(stPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
        }

        /// <summary>
        /// Writes a new zip file holding stsFiles[i] under the entry name stsEntryNames[i];
        /// nLevel 0 stores, any other level compresses.
        /// </summary>
        public static void PackIntoZip(string stZipFile, string[] stsFiles, string[] stsEntryNames, int nLevel)
        {
            CompressionLevel level = nLevel == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
            using (FileStream zipStream = new FileStream(stZipFile, FileMode.Create))
            using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
            {
                for (int i = 0; i < stsFiles.Length; i++)
                {
                    ZipArchiveEntry entry = archive.CreateEntry(stsEntryNames[i], level);
                    using (Stream entryStream = entry.Open())
                    using (FileStream source = File.OpenRead(stsFiles[i]))
                    {
                        source.CopyTo(entryStream);
                    }
                }
            }
        }
    }
}
