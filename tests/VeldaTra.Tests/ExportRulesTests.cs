/*
 * Checks export rules that run without the host: how a port's variable type maps to its port type,
 * component type and dimension, which library the placeholder resolver answers, and how links.xml
 * is laid out. Each test builds its inputs directly and calls the method under test, so no
 * project, compile or object manager is involved.
 */
namespace VeldaTra.Tests
{
    using System;
    using System.IO;
    using System.Xml;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Utilities;
    using VeldaTra.GDS_Object;
    using VeldaTra.GDS_Object.LanguageModel;
    using VeldaTra.Tic_Export;
    using Xunit;

    /// <summary>
    /// Rules of the export that need no host: port types, the placeholder library and links.xml.
    /// </summary>
    public class ExportRulesTests
    {
        /// <summary>
        /// Sets only the variable's type text, type class and byte size, which are the three inputs
        /// the port cases below vary.
        /// </summary>
        private static GDSIOObject Port(string stType, TypeClass typeClass, int nDataSize)
        {
            var port = new GDSIOObject();
            port.Variable.Type = stType;
            port.Variable.TypeClass = typeClass;
            port.Variable.DataSize = nDataSize;
            return port;
        }

        [Fact]
        public void PortTypes_ScalarByteStreamAndPassThrough()
        {
            // A 2-byte INT maps to an INT port with one int16 element.
            var scalar = Port("int", TypeClass.Int, 2);
            Assert.Equal("INT", scalar.PortType);
            Assert.Equal("int16", scalar.GetComponentPortType());
            Assert.Equal(1, scalar.GetPortDimension());

            // STRING(9) takes 10 bytes here, and the byte-stream port's dimension equals that
            // size, so it is exported as 10 uint8 elements.
            var text = Port("STRING(9)", TypeClass.String, 10);
            Assert.Equal("OctetstringN", text.PortType);
            Assert.Equal("uint8", text.GetComponentPortType());
            Assert.Equal(10, text.GetPortDimension());

            var date = Port("DATE", TypeClass.Date, 4);
            Assert.Equal("OctetstringN", date.PortType);
            Assert.Equal(4, date.GetPortDimension());

            // A type name outside the known set passes through unchanged as the port type, while
            // the component type still follows the type class (Int gives int16).
            var unknown = Port("SafeInt", TypeClass.Int, 2);
            Assert.Equal("SafeInt", unknown.PortType);
            Assert.Equal("int16", unknown.GetComponentPortType());
        }

        [Fact]
        public void PlaceholderResolution_AnswersOnlyItsLibrary()
        {
            // Only the name CmpVeldaTra resolves, and it also comes back as the namespace; any
            // other name returns null for both.
            var resolver = new DataSourcesSecondLevelResolution();
            Assert.Equal("CmpVeldaTra, * (CODESYS GmbH)",
                resolver.ResolvePlaceholder(null, Guid.Empty, "CmpVeldaTra", null, out string stNamespace));
            Assert.Equal("CmpVeldaTra", stNamespace);
            Assert.Null(resolver.ResolvePlaceholder(null, Guid.Empty, "Other", null, out stNamespace));
            Assert.Null(stNamespace);
        }

        [Fact]
        public void LinksXml_ArcsCarryRoleFromToInImportOrder()
        {
            // A fresh GUID folder keeps runs from reading each other's links.xml.
            string stFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(stFolder);
            var liFiles = new LList<string>();

            // With 2 files the method adds exactly one path, links.xml, holding one Parent arc
            // from the main TIC file and one Sibling arc from 1.tic to 2.tic.
            CreateTicConfiguration.CreateLinksXml(liFiles, stFolder, 2);

            Assert.Equal(Path.Combine(stFolder, "links.xml"), Assert.Single(liFiles));
            var links = new XmlDocument();
            links.LoadXml(File.ReadAllText(liFiles[0]));
            // The importer reads the root as node 1 and every arc's attributes by position.
            var arcs = links.ChildNodes[1].ChildNodes;
            Assert.Equal(2, arcs.Count);
            Assert.Equal(new[] { "role", "from", "to" }, new[] { arcs[0].Attributes[0].Name, arcs[0].Attributes[1].Name, arcs[0].Attributes[2].Name });
            Assert.Equal("Parent", arcs[0].Attributes[0].Value);
            Assert.Equal(Properties.Resources.TicFileName + ".tic", arcs[0].Attributes[1].Value);
            Assert.Equal(new[] { "Sibling", "1.tic", "2.tic" }, new[] { arcs[1].Attributes[0].Value, arcs[1].Attributes[1].Value, arcs[1].Attributes[2].Value });
        }
    }
}
