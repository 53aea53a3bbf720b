/*
 * Fixes the column order of a tree table view of variables, and defines enums for a variable's
 * direction, where a signature comes from, and the kind of IEC object.
 */
using _3S.CoDeSys.Core.Components;

namespace VeldaTra.GDS_Object
{

    public static class TreeTableViewIndex
    {
        public const int INDEX_NAME = 0;
        public const int INDEX_DIRECTION = 1;
        public const int INDEX_TYPE = 2;
        public const int INDEX_COMMENT = 3;
        public const int INDEX_GDS = 4;
        
    }

    [TypeGuid("{D27E7ACE-E47C-43DA-92DF-6EAA0B7BFC96}")]
    public enum VarDirection
    {
        None,
        Input,
        Output
    }

    internal enum SignatureType
    {
        /// <summary>
        /// The values start at 1, so a default SignatureType of 0 matches neither member.
        /// </summary>
        FromCompiler = 1,
        FromObject = 2
    }

    [TypeGuid("{EEDE427C-C4A9-450F-989E-04EF9F137B2E}")]
    public enum IECObjectType
    {
        POU, GVL
    }
}
