// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.LanguageModel
{
    using System;
    using _3S.CoDeSys.LanguageModel;

    public interface ISignature
    {
        string OrgName { get; }

        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        /// <summary>Empty for signatures of the project itself, set for signatures of a library.</summary>
        string LibraryPath { get; }

        Guid MessageGuid { get; }

        Operator POUType { get; }

        IVariable[] All { get; }

        bool HasAttribute(string stAttribute);
    }

    public interface IVariable
    {
        string OrgName { get; }

        string Comment { get; }

        ISourcePosition SourcePosition { get; }

        /// <summary>The declared type, e.g. INT or ARRAY[0..3] OF BYTE.</summary>
        string Type { get; }

        DeclarationScope Scope { get; }

        ICompiledType CompiledType { get; }
    }

    /// <summary>The VAR section a variable is declared in.</summary>
    public enum DeclarationScope
    {
        Local,
        Input,
        Output,
        InOut,
        Global
    }

    public interface ICompiledType
    {
        TypeClass Class { get; }

        /// <summary>Size in bytes; 0 when the stand-in cannot reckon it.</summary>
        int Size { get; }
    }

    public interface ISourcePosition
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        long Position { get; }

        short PositionOffset { get; }

        short Length { get; }
    }

    public interface IAccessInfo
    {
        ISourcePosition Position { get; }

        AccessType Access { get; }
    }

    public interface IAccessInfo2 : IAccessInfo
    {
        Guid MessageGuid { get; }

        Guid ApplicationGuid { get; }
    }

    public interface IIdentifierInfo
    {
        ISignature Signature { get; }

        IVariable Variable { get; }
    }

    public enum Operator
    {
        Action,
        Method,
        MethodDecl,
        Program,
        FunctionBlock,
        Function,
        GlobalVariables
    }

    public enum TypeClass
    {
        Userdef,
        Array,
        String,
        WString,
        DateAndTime,
        Date,
        TimeOfDay,
        // Elementary classes the stand-in compiler gives the other declared types.
        Bool,
        Byte,
        Word,
        DWord,
        LWord,
        SInt,
        Int,
        DInt,
        LInt,
        USInt,
        UInt,
        UDInt,
        ULInt,
        Real,
        LReal,
        Time,
        LTime
    }

    public static class CompileAttributes
    {
        public const string ATTRIBUTE_PROPERTY = "property";

        public const string ATTRIBUTE_TRANSITION = "transition";
    }

    public interface IConverterFromIEC
    {
        /// <summary>Reads an IEC duration literal such as t#10ms, in milliseconds.</summary>
        long GetDuration(string stLiteral);

        /// <summary>Reads an IEC integer literal such as 16#FF.</summary>
        void GetInteger(string stLiteral, out object value, out TypeClass typeClass);
    }
}
