// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Plain collections, path helpers and a memory stream, handing on to the framework's own classes.
namespace _3S.CoDeSys.Utilities
{
    using System.Collections.Generic;
    using System.IO;

    public class LList<T> : List<T>
    {
    }

    public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    public class LSortedList<TKey, TValue> : SortedList<TKey, TValue>
    {
    }

    /// <summary>
    /// A message position packs an object id (low 48 bits) and a short offset (high 16 bits)
    /// into one long.
    /// </summary>
    public static class PositionHelper
    {
        public static void SplitPosition(long lPosition, out long lObjectId, out short sOffset)
        {
            lObjectId = lPosition & 0x0000FFFFFFFFFFFFL;
            sOffset = (short)(lPosition >> 48);
        }
    }

    /// <summary>Path helpers for long paths; here they hand on to System.IO.Path.</summary>
    public static class LongPath
    {
        public static string Combine(string stPath1, string stPath2)
        {
            return Path.Combine(stPath1, stPath2);
        }

        public static string GetDirectoryName(string stPath)
        {
            return Path.GetDirectoryName(stPath);
        }

        public static string GetFileNameWithoutExtension(string stPath)
        {
            return Path.GetFileNameWithoutExtension(stPath);
        }
    }

    /// <summary>A memory stream for large contents; here a plain MemoryStream.</summary>
    public class ChunkedMemoryStream : MemoryStream
    {
    }
}
