/*
 * Generates the Structured Text for a hidden data-copy program and hashes part of a header file.
 * CreateDeclaration gives the program's variable block, and CreateStCode gives its body: one
 * CmpVeldaTra copy call per checked variable of the chosen direction, framed by a begin call and
 * an end call. CreateFileHash reads the text between two marker lines and returns its SHA-256 as
 * lowercase hex. The single instance holds no state, so the methods can be called in any order.
 */
namespace VeldaTra.GDS_Object.LanguageModel
{
    using _3S.CoDeSys.Utilities;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;

    internal class DataCopyManager
    {
        /// <summary>
        /// Marker lines located by CreateFileHash; both are hashed along with the text between
        /// them, and each must match a whole line exactly.
        /// </summary>
        internal const string CHECK_SUM_START = "typedef struct _hxshared_rdata {";
        internal const string CHECK_SUM_END = "} hxshared_wdata;";

        private static DataCopyManager s_instance;

        private DataCopyManager()
        {
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static DataCopyManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DataCopyManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// pbDest and pbSrc are the pointers that CreateStCode assigns before each copy call, and
        /// result receives the begin call's return value.
        /// </summary>
        internal StringBuilder CreateDeclaration(string stObjectName)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("{attribute 'hide'}");
            builder.AppendLine("PROGRAM " + stObjectName);
            builder.AppendLine("VAR");
            builder.AppendLine();
            builder.AppendLine("pbDest: POINTER TO BYTE;");
            builder.AppendLine("pbSrc : POINTER TO BYTE;");
            builder.AppendLine();
            builder.AppendLine("result : BOOL;");
            builder.AppendLine();
            builder.AppendLine("END_VAR");
            return builder;
        }
    
        /// <summary>
        /// Input produces a BeginRead/EndRead frame with CopyInputData calls, and Output a
        /// BeginWrite/EndWrite frame with CopyOutputData calls. Any other direction writes RETURN;
        /// at the start and at the end instead of a begin or end call.
        /// </summary>
        internal StringBuilder CreateStCode(List<TreeTableParentChilds> treeTableParentChildrenList, VarDirection direction)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("{ST_IMPLEMENTATION}");
            switch (direction)
            {
                case VarDirection.Input:
                    builder.AppendLine("//Begin Read");
                    builder.AppendLine("result := CmpVeldaTra.BeginRead();");
                    builder.AppendLine();
                    break;

                case VarDirection.Output:
                    builder.AppendLine("//Begin Write");
                    builder.AppendLine("result := CmpVeldaTra.BeginWrite();");
                    builder.AppendLine();
                    break;

                default:
                    builder.AppendLine("RETURN;");
                    break;
            }
            // The program returns early when the begin call reports FALSE, so neither the copies
            // nor the end call run in that cycle.
            builder.AppendLine("IF (result = FALSE) THEN");
            builder.AppendLine("\tRETURN;");
            builder.AppendLine("END_IF");
            builder.AppendLine();
            foreach (TreeTableParentChilds parentChilds in treeTableParentChildrenList)
            {
                foreach (GDSIOObject ioObject in parentChilds.Children)
                {
                    // Only checked variables whose direction equals the requested one are emitted;
                    // all others are left out.
                    if (ioObject.Variable.Direction == direction)
                    {
                        if (ioObject.checkState == CheckState.Checked)
                        {
                            builder.AppendLine("{IF defined (variable: " + ioObject.ParentObjectName + "." + ioObject.Variable.OrgName + ")}");
                            switch (ioObject.Variable.Direction)
                            {
                                case VarDirection.Input:
                                {
                                    string stAddress = "ADR(" + ioObject.ParentObjectName + "." + ioObject.Variable.OrgName + ")";
                                    builder.AppendLine("//Input IEC Datatype: " + ioObject.Variable.Type);
                                    builder.AppendLine("pbDest := " + stAddress + "; ");
                                    builder.AppendLine("CmpVeldaTra.CopyInputData(pInputData := pbDest, Offset := " + ioObject.Variable.Offset.ToString() + ", Size := " + ioObject.Variable.DataSize.ToString() + ");");
                                    break;
                                }
                                case VarDirection.Output:
                                {
                                    string stAddress = "ADR(" + ioObject.ParentObjectName + "." + ioObject.Variable.OrgName + ")";
                                    builder.AppendLine("//Output IEC Datatype: " + ioObject.Variable.Type);
                                    builder.AppendLine("pbSrc := " + stAddress + ";");
                                    builder.AppendLine("CmpVeldaTra.CopyOutputData(pOutputData := pbSrc, Offset := " + ioObject.Variable.Offset.ToString() + ", Size := " + ioObject.Variable.DataSize.ToString() + ");");
                                    break;
                                }
                            }
                            builder.AppendLine("{END_IF}");
                        }
                    }
                }
            }
            switch (direction)
            {
                case VarDirection.Input:
                    builder.AppendLine();
                    builder.AppendLine("//End Read");
                    builder.AppendLine("CmpVeldaTra.EndRead();");
                    break;

                case VarDirection.Output:
                    builder.AppendLine();
                    builder.AppendLine("//End Write");
                    builder.AppendLine("CmpVeldaTra.EndWrite();");
                    break;

                default:
                    builder.AppendLine("RETURN;");
                    break;
            }
            return builder;
        }

        /// <summary>
        /// The lines are joined without line breaks and hashed as UTF-16. If the start marker is
        /// missing, nothing is appended and the result is the hash of an empty string. If the end
        /// marker is missing, the text runs to the end of the file.
        /// </summary>
        public string CreateFileHash(string fileName)
        {
            using (AuthFileStream stream = new AuthFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    StringBuilder builder = new StringBuilder();

                    string line;
                    do
                        line = reader.ReadLine();
                    while (line != null && line != DataCopyManager.CHECK_SUM_START);

                    do
                    {
                        builder.Append(line);
                        line = reader.ReadLine();
                    } while (line != null && line != CHECK_SUM_END);
                    builder.Append(line);

                    SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                    Stream inStream = new MemoryStream(Encoding.Unicode.GetBytes(builder.ToString()));
                    var checksum = sha256.ComputeHash(inStream);
                    sha256.Clear();
                    // BitConverter yields pairs like "AB-CD"; this turns them into "abcd", giving
                    // 64 characters for the 32-byte hash.
                    return BitConverter.ToString(checksum).ToLower().Replace("-", "");
                }
            }
        }
    }
}
