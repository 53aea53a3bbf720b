// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.GVLObject
{
    using _3S.CoDeSys.Core.Objects;

    public interface IGVLObject : IObject
    {
        /// <summary>The declaration part; a text declaration object.</summary>
        IObject Interface { get; }
    }
}

namespace _3S.CoDeSys.POUObject
{
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.ImplementationObject;

    public interface IPOUObject : IObject
    {
        /// <summary>The declaration part; a text declaration object.</summary>
        IObject Interface { get; }

        IImplementationObject Implementation { get; set; }
    }
}

namespace _3S.CoDeSys.ImplementationObject
{
    using _3S.CoDeSys.Core.Objects;

    /// <summary>The implementation part of a program.</summary>
    public interface IImplementationObject : IObject
    {
    }

    /// <summary>The text of a declaration or an implementation.</summary>
    public interface ITextDocument
    {
        string Text { get; set; }
    }
}

namespace _3S.CoDeSys.STObject
{
    using _3S.CoDeSys.ImplementationObject;

    public interface ISTImplementationObject : IImplementationObject
    {
        ITextDocument TextDocument { get; }
    }
}

namespace _3S.CoDeSys.VarDeclObject
{
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.ImplementationObject;

    public interface ITextVarDeclObject : IObject
    {
        ITextDocument TextDocument { get; }
    }
}

namespace _3S.CoDeSys.TabularDeclarationEditor
{
    /// <summary>A declaration editor pane that switches between text and table view.</summary>
    public interface ISwitchableDeclarationEditor2
    {
        bool ReadOnly { get; set; }
    }
}
