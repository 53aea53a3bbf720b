// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.LanguageModel
{
    using System;

    public delegate void CompileEventHandler(object sender, CompileEventArgs e);

    public delegate void SignatureChangedEventHandler(object sender, SignatureChangedEventArgs e);

    public class CompileEventArgs : EventArgs
    {
        public CompileEventArgs(Guid applicationGuid)
        {
            ApplicationGuid = applicationGuid;
        }

        public Guid ApplicationGuid { get; private set; }
    }

    public class SignatureChangedEventArgs : EventArgs
    {
        public SignatureChangedEventArgs(Guid applicationGuid, ISignature oldSignature, ISignature newSignature)
        {
            ApplicationGuid = applicationGuid;
            OldSignature = oldSignature;
            NewSignature = newSignature;
        }

        public Guid ApplicationGuid { get; private set; }

        public ISignature OldSignature { get; private set; }

        public ISignature NewSignature { get; private set; }
    }

    public class LibraryContextDeletedEventArgs : EventArgs
    {
        public LibraryContextDeletedEventArgs()
        {
        }
    }
}
