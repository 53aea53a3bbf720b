// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Reads signatures from declaration texts, variable accesses from ST implementations, and IEC literals.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.LanguageModel;
    using _3S.CoDeSys.POUObject;
    using _3S.CoDeSys.STObject;
    using _3S.CoDeSys.VarDeclObject;

    internal static class Parser
    {
        private const RegexOptions IC = RegexOptions.IgnoreCase;
        private static readonly Regex s_header = new Regex(@"^\s*(PROGRAM|FUNCTION_BLOCK|FUNCTION)\s+(\w+)", IC);
        private static readonly Regex s_section = new Regex(@"^\s*(END_VAR|VAR(?:_\w+)?)\b(?!\s*:)", IC);
        private static readonly Regex s_attribute = new Regex(@"\{attribute\s+'([^']+)'", IC);
        /// <summary>
        /// A declaration has to fit on one line, and lines that do not match are skipped without an
        /// error. The host's IEC parser, unlike this stub, reads declarations spread over several
        /// lines and reports syntax errors.
        /// </summary>
        private static readonly Regex s_variable = new Regex(@"^\s*(\w+(?:\s*,\s*\w+)*)\s*(?:AT\s+\S+\s*)?:\s*([^:;]+?)\s*(?::=(?:'[^']*'|[^;'])*)?;\s*(?://\s*(.*?)|\(\*\s*(.*?)\s*\*\))?\s*$", IC);
        private static readonly Regex s_noCode = new Regex(@"//[^\n]*|\(\*[\s\S]*?\*\)|'[^']*'");

        // Byte sizes in the order of TypeClass.
        private static readonly int[] s_sizes = { 0, 0, 0, 0, 4, 4, 4, 1, 1, 2, 4, 8, 1, 2, 4, 8, 1, 2, 4, 8, 4, 8, 4, 8 };

        /// <summary>The signature of a program or global variable list, or null for other objects.</summary>
        internal static Signature ParseSignature(IMetaObject metaObject)
        {
            var gvl = metaObject.Object as IGVLObject;
            var declaration = ((metaObject.Object as IPOUObject)?.Interface ?? gvl?.Interface) as ITextVarDeclObject;
            if (declaration == null)
            {
                return null;
            }
            string stText = declaration.TextDocument.Text ?? "";
            var signature = new Signature
            {
                OrgName = metaObject.Name,
                ObjectGuid = metaObject.ObjectGuid,
                ParentObjectGuid = metaObject.ParentObjectGuid,
                POUType = gvl != null ? Operator.GlobalVariables : Operator.Program,
                Text = stText
            };
            var variables = new List<IVariable>();
            DeclarationScope? scope = null;
            int nLineStart = 0;
            foreach (string stLine in stText.Split('\n'))
            {
                Match match;
                if ((match = s_section.Match(stLine)).Success)
                {
                    scope = ScopeOf(match.Groups[1].Value.ToUpperInvariant());
                }
                else if (scope == null && (match = s_header.Match(stLine)).Success)
                {
                    string stKind = match.Groups[1].Value.ToUpperInvariant();
                    signature.POUType = stKind == "PROGRAM" ? Operator.Program : stKind == "FUNCTION" ? Operator.Function : Operator.FunctionBlock;
                    signature.OrgName = match.Groups[2].Value;
                }
                else if (scope == null)
                {
                    signature.Attributes.AddRange(s_attribute.Matches(stLine).Cast<Match>().Select(a => a.Groups[1].Value));
                }
                else if ((match = s_variable.Match(stLine)).Success)
                {
                    foreach (string stName in match.Groups[1].Value.Split(',').Select(n => n.Trim()))
                    {
                        variables.Add(new Variable
                        {
                            OrgName = stName,
                            Type = match.Groups[2].Value,
                            Comment = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Success ? match.Groups[4].Value : "",
                            Scope = scope.Value,
                            CompiledType = TypeOf(match.Groups[2].Value),
                            SourcePosition = new SourcePosition(metaObject.ProjectHandle, metaObject.ObjectGuid, nLineStart + Regex.Match(stLine, @"\b" + stName + @"\b").Index, stName.Length)
                        });
                    }
                }
                nLineStart += stLine.Length + 1;
            }
            signature.All = variables.ToArray();
            return signature;
        }

        /// <summary>The uses of the variable in the object's ST implementation; `name :=` is a write.</summary>
        internal static IEnumerable<IAccessInfo> FindAccesses(IMetaObject metaObject, string stName, Guid applicationGuid)
        {
            string stText = ((metaObject.Object as IPOUObject)?.Implementation as ISTImplementationObject)?.TextDocument.Text ?? "";
            stText = s_noCode.Replace(stText, m => new string(' ', m.Length));
            return Regex.Matches(stText, @"\b" + Regex.Escape(stName) + @"\b(\s*:=)?", IC).Cast<Match>().Select(m => new AccessInfo
            {
                Position = new SourcePosition(metaObject.ProjectHandle, metaObject.ObjectGuid, m.Index, stName.Length),
                Access = m.Groups[1].Success ? AccessType.Write : AccessType.Read,
                ApplicationGuid = applicationGuid
            });
        }

        internal static CompiledType TypeOf(string stType)
        {
            string st = stType.Trim().ToUpperInvariant();
            Match match = Regex.Match(st, @"^ARRAY\s*\[(.*)\]\s*OF\s+(.+)$");
            if (match.Success)
            {
                // Bounds that are not integer literals, such as named constants, make the count 0,
                // so the array gets size 0. The host compiler, by contrast, evaluates constant
                // bounds.
                int nCount = match.Groups[1].Value.Split(',').Select(r => r.Split(new[] { ".." }, StringSplitOptions.None))
                    .Aggregate(1, (n, b) => b.Length == 2 && int.TryParse(b[0].Trim(), out int nLow) && int.TryParse(b[1].Trim(), out int nHigh) ? n * (nHigh - nLow + 1) : 0);
                return new CompiledType(TypeClass.Array, nCount * TypeOf(match.Groups[2].Value).Size);
            }
            match = Regex.Match(st, @"^(W?)STRING\s*(?:[(\[]\s*(\d+)\s*[)\]])?$");
            if (match.Success)
            {
                int nFactor = match.Groups[1].Length + 1;
                return new CompiledType(nFactor == 2 ? TypeClass.WString : TypeClass.String, nFactor * ((match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 80) + 1));
            }
            st = st == "DT" ? "DateAndTime" : st == "TOD" ? "TimeOfDay" : st.Replace("_", "");
            if (Enum.TryParse(st, true, out TypeClass typeClass) && typeClass > TypeClass.WString && Enum.IsDefined(typeof(TypeClass), typeClass))
            {
                return new CompiledType(typeClass, s_sizes[(int)typeClass]);
            }
            // Structures, enumerations and other user-defined types get size 0 here, whereas the
            // host compiler knows their real size.
            return new CompiledType(TypeClass.Userdef, 0);
        }

        private static DeclarationScope? ScopeOf(string stSection)
        {
            switch (stSection)
            {
                case "END_VAR":
                    return null;
                case "VAR_INPUT":
                    return DeclarationScope.Input;
                case "VAR_OUTPUT":
                    return DeclarationScope.Output;
                case "VAR_IN_OUT":
                    return DeclarationScope.InOut;
                case "VAR_GLOBAL":
                    return DeclarationScope.Global;
                default:
                    return DeclarationScope.Local;
            }
        }
    }

    internal class Signature : ISignature
    {
        public List<string> Attributes = new List<string>();
        public string Text;

        public string OrgName { get; set; }

        public Guid ObjectGuid { get; set; }

        public Guid ParentObjectGuid { get; set; }

        public string LibraryPath
        {
            get { return ""; }
        }

        public Guid MessageGuid
        {
            get { return Guid.Empty; }
        }

        public Operator POUType { get; set; }

        public IVariable[] All { get; set; }

        public bool HasAttribute(string stAttribute)
        {
            return Attributes.Contains(stAttribute, StringComparer.OrdinalIgnoreCase);
        }
    }

    internal class Variable : IVariable
    {
        public string OrgName { get; set; }

        public string Comment { get; set; }

        public ISourcePosition SourcePosition { get; set; }

        public string Type { get; set; }

        public DeclarationScope Scope { get; set; }

        public ICompiledType CompiledType { get; set; }
    }

    internal class CompiledType : ICompiledType
    {
        public CompiledType(TypeClass typeClass, int nSize)
        {
            Class = typeClass;
            Size = nSize;
        }

        public TypeClass Class { get; private set; }

        public int Size { get; private set; }
    }

    internal class SourcePosition : ISourcePosition
    {
        public SourcePosition(int nProjectHandle, Guid objectGuid, long lPosition, int nLength)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            Position = lPosition;
            Length = (short)nLength;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }

        public long Position { get; private set; }

        public short PositionOffset
        {
            get { return 0; }
        }

        public short Length { get; private set; }
    }

    internal class AccessInfo : IAccessInfo2
    {
        public ISourcePosition Position { get; set; }

        public AccessType Access { get; set; }

        public Guid MessageGuid
        {
            get { return Guid.Empty; }
        }

        public Guid ApplicationGuid { get; set; }
    }

    internal class IecConverter : IConverterFromIEC
    {
        private static readonly Dictionary<string, double> s_units = new Dictionary<string, double>
        {
            { "D", 86400000 }, { "H", 3600000 }, { "M", 60000 }, { "S", 1000 }, { "MS", 1 }, { "US", 0.001 }, { "NS", 0.000001 }
        };

        public long GetDuration(string stLiteral)
        {
            string st = stLiteral.Substring(stLiteral.IndexOf('#') + 1).Replace("_", "").ToUpperInvariant();
            MatchCollection parts = Regex.Matches(st, @"(\d+(?:\.\d+)?)(MS|US|NS|D|H|M|S)");
            if (parts.Count == 0 || parts.Cast<Match>().Sum(m => m.Length) != st.Length)
            {
                throw new FormatException(stLiteral);
            }
            return (long)parts.Cast<Match>().Sum(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * s_units[m.Groups[2].Value]);
        }

        public void GetInteger(string stLiteral, out object value, out TypeClass typeClass)
        {
            string st = stLiteral.Trim().Replace("_", "");
            int nHash = st.IndexOf('#');
            long lValue = nHash < 0 ? long.Parse(st, CultureInfo.InvariantCulture) : Convert.ToInt64(st.Substring(nHash + 1), int.Parse(st.Substring(0, nHash)));
            value = lValue;
            typeClass = lValue >= int.MinValue && lValue <= int.MaxValue ? TypeClass.DInt : TypeClass.LInt;
        }
    }
}
