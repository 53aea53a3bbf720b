// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Online
{
    using System.Collections.Generic;
    using System.Text;

    public enum ContentAlignment
    {
        Align42
    }

    /// <summary>A service request being written, from IOnlineDevice3.CreateService.</summary>
    public interface IServiceWriter
    {
        IComplexTagWriter AddComplexTag(ushort tagId);
    }

    public interface IComplexTagWriter
    {
        IDataTagWriter AddDataTag(ushort tagId, ContentAlignment alignment);
    }

    public interface IDataTagWriter
    {
        void Write(string value, Encoding encoding);

        void AlignWithFillByte(byte fillByte);
    }

    /// <summary>A service reply, from IOnlineDevice3.ExecuteService; enumerates its top-level tags.</summary>
    public interface IServiceReader : IEnumerable<IServiceTagReader>
    {
        IServiceHeader Header { get; }
    }

    public interface IServiceHeader
    {
        ushort CommandGroup { get; }

        ushort Command { get; }
    }

    public interface IServiceTagReader
    {
        ushort TagId { get; }

        ushort ReadUShort();

        string ReadString(Encoding encoding);
    }
}
