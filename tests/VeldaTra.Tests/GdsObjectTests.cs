/*
 * Runs the GDS object against a sample project in the test host. Each test adds a GDS object under
 * the sample application and compiles, which fills its list of programs and global lists with one
 * port per variable. Tests change the selection through the object manager's modify-and-store
 * cycle. They then compile again, press export, build a parent TIC from device modules or run the
 * download path, and read the written TIC, links and compmeta files back as XML or text. The Gds
 * property re-reads the stored object on each access, so asserts see what the last store or
 * compile left.
 */
namespace VeldaTra.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Messages;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.DeviceObject;
    using _3S.CoDeSys.Utilities;
    using HostStandIn;
    using VeldaTra.GDS_Object;
    using VeldaTra.Tic_Export;
    using Xunit;

    /// <summary>
    /// The GDS object under the sample application: its list after a compile, the kept selection,
    /// the export and the download files.
    /// </summary>
    public class GdsObjectTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// project and GDS object.
        /// </summary>
        private readonly SampleProject _sample = TestHost.NewProject();
        private readonly Guid _gdsGuid;

        public GdsObjectTests()
        {
            // The GDS object is placed under the application, and the compile that follows fills
            // its list, which every test relies on from its first line.
            _gdsGuid = APEnvironment.ObjectMgr.AddObject(_sample.Handle, _sample.ApplicationGuid, Guid.Empty, new GDSObject(), "GDS", -1);
            Compile();
        }

        private GDSObject Gds
        {
            get { return GDSObject.GetGDSObject(_sample.ApplicationGuid, _sample.Handle); }
        }

        private string ProjectFolder
        {
            // Export output lands in a Sample folder beside the primary project file; the export
            // and download tests read their files from there.
            get { return Path.Combine(Path.GetDirectoryName(APEnvironment.Engine.Projects.PrimaryProject.Path), "Sample"); }
        }

        private void Compile()
        {
            ((LanguageModelManager)APEnvironment.LanguageModelMgr).Compile(_sample.ApplicationGuid);
        }

        private static GDSIOObject Port(GDSObject gds, string stPort)
        {
            // Port names take the form Parent.Variable, e.g. PLC_PRG.nCounter; Single throws if
            // the name is missing or appears twice.
            return gds.TreeTableParentChildrenList.SelectMany(parent => parent.Children).Single(child => child.PortName == stPort);
        }

        private void Select(VarDirection direction, params string[] astPorts)
        {
            // The object to modify is a separate instance from the stored one (HostCoreTests
            // asserts NotSame), so the checks and directions take effect only once SetObject
            // stores it.
            IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_sample.Handle, _gdsGuid);
            foreach (string stPort in astPorts)
            {
                GDSIOObject port = Port((GDSObject)metaObject.Object, stPort);
                port.checkState = CheckState.Checked;
                port.Variable.Direction = direction;
            }
            APEnvironment.ObjectMgr.SetObject(metaObject, true, null);
        }

        private static string Value(XmlDocument tic, string stPort, string stAttribute)
        {
            // Finds the IO:Port element whose Name value is the port and returns the named
            // attribute's text; if no port matches, SelectSingleNode gives null and InnerText
            // throws.
            return tic.SelectSingleNode($"//E[@n='IO:Port'][AL/A[@n='Name']/V='{stPort}']/AL/A[@n='{stAttribute}']/V").InnerText;
        }

        [Fact]
        public void Compile_ListsProgramsAndListsWithTypesSizesAndLockedDirections()
        {
            GDSObject gds = Gds;
            // Parents come in this order, so index 1 in later tests is GVL.
            Assert.Equal(new[] { "PLC_PRG", "GVL" }, gds.TreeTableParentChildrenList.Select(parent => parent.ParentName));

            IECVariable counter = Port(gds, "PLC_PRG.nCounter").Variable;
            // nCounter keeps its declared comment, has no direction and no lock, and is flagged as
            // used in the application; the download test depends on that flag.
            Assert.Equal(new object[] { "INT", 2, "cycle counter", VarDirection.None, false, true },
                new object[] { counter.Type, counter.DataSize, counter.Comment, counter.Direction, counter.DirectionLocked, counter.IsUsedInCodesysIECApp });
            IECVariable start = Port(gds, "PLC_PRG.bStart").Variable;
            // bStart and nState arrive with fixed, locked directions: Input and Output.
            Assert.Equal(new object[] { VarDirection.Input, true, false }, new object[] { start.Direction, start.DirectionLocked, start.IsUsedInCodesysIECApp });
            Assert.Equal(VarDirection.Output, Port(gds, "PLC_PRG.nState").Variable.Direction);
            Assert.True(Port(gds, "PLC_PRG.nState").Variable.DirectionLocked);

            GDSIOObject data = Port(gds, "GVL.abData");
            Assert.Equal(IECObjectType.GVL, data.ParentObjectType);
            Assert.Equal(new object[] { "ARRAY[0..3] OF BYTE", TypeClass.Array, 4 }, new object[] { data.Variable.Type, data.Variable.TypeClass, data.Variable.DataSize });
            // The REAL port occupies 4 bytes.
            Assert.Equal(4, Port(gds, "GVL.rTemperature").PortDataSize);
        }

        [Fact]
        public void Regeneration_KeepsSelectionAndDropsRemovedVariable()
        {
            // Selections are stored before the GVL edit so that regeneration has a selection to
            // keep.
            Select(VarDirection.Output, "GVL.nSpeed");
            Select(VarDirection.Input, "PLC_PRG.bStart");
            IMetaObject gvl = APEnvironment.ObjectMgr.GetObjectToModify(_sample.Handle, _sample.GvlGuid);
            var text = ((_3S.CoDeSys.VarDeclObject.ITextVarDeclObject)((_3S.CoDeSys.GVLObject.IGVLObject)gvl.Object).Interface).TextDocument;
            // Removing the declaration from the GVL text makes the next compile drop that port.
            text.Text = text.Text.Replace("rTemperature : REAL;", "");
            APEnvironment.ObjectMgr.SetObject(gvl, true, null);

            Compile();

            GDSObject gds = Gds;
            GDSIOObject speed = Port(gds, "GVL.nSpeed");
            Assert.Equal(new object[] { CheckState.Checked, VarDirection.Output }, new object[] { speed.checkState, speed.Variable.Direction });
            Assert.Equal(CheckState.Checked, Port(gds, "PLC_PRG.bStart").checkState);
            Assert.DoesNotContain(gds.TreeTableParentChildrenList[1].Children, child => child.Variable.OrgName == "rTemperature");
            // nSpeed is checked and the other GVL ports are not, so the GVL parent shows
            // Indeterminate.
            Assert.Equal(CheckState.Indeterminate, gds.TreeTableParentChildrenList[1].checkState);
        }

        [Fact]
        public void Export_WritesThreeFilesWithPortsOffsetsAndFrameLengths()
        {
            Select(VarDirection.Input, "PLC_PRG.bStart", "PLC_PRG.rSetpoint");
            Select(VarDirection.Output, "GVL.nSpeed");

            // Export writes the TIC, links.xml and compmeta files into ProjectFolder.
            GDSListEventManager.RaiseAfterExportButton(true);

            string stTicFile = Path.Combine(ProjectFolder, "CODESYS01.tic");
            Assert.True(File.Exists(Path.Combine(ProjectFolder, "links.xml")));
            var tic = new XmlDocument();
            tic.Load(stTicFile);
            // The frame lengths follow from the selection. IN holds bStart at byte 0 and the
            // 4-byte REAL rSetpoint from offset 1.0, so its length is 5. OUT holds only the 2-byte
            // nSpeed at 0.0, so its length is 2.
            Assert.Equal("5", tic.SelectSingleNode("//E[@n='IO:Frame'][AL/A[@n='FrameId']/V='IN']/AL/A[@n='Length']/V").InnerText);
            Assert.Equal("2", tic.SelectSingleNode("//E[@n='IO:Frame'][AL/A[@n='FrameId']/V='OUT']/AL/A[@n='Length']/V").InnerText);
            Assert.Equal("1.0", Value(tic, "PLC_PRG.rSetpoint", "Offset"));
            Assert.Equal("REAL", Value(tic, "PLC_PRG.rSetpoint", "DataType"));
            Assert.Equal("0.0", Value(tic, "GVL.nSpeed", "Offset"));
            // compmeta names each selected port with a 0. prefix.
            string stCompMeta = File.ReadAllText(Path.Combine(ProjectFolder, Strings.PLCnextLibraryComponentName + ".compmeta"));
            Assert.Contains("0.PLC_PRG.bStart", stCompMeta);
            Assert.Contains("0.GVL.nSpeed", stCompMeta);

            // Deleting the TIC first shows that the compile below writes it again once
            // ExportTicOnBuild is set.
            File.Delete(stTicFile);
            IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_sample.Handle, _gdsGuid);
            ((GDSObject)metaObject.Object).ExportTicOnBuild = true;
            APEnvironment.ObjectMgr.SetObject(metaObject, true, null);
            Compile();
            Assert.True(File.Exists(stTicFile));
        }

        private class Param : IParameter
        {
            public string Identifier { get; set; }
            /// <summary>
            /// GetBitSize returns this value; 2400 bits make 300 bytes.
            /// </summary>
            public long Bits;
            public ChannelType ChannelType { get; set; }
            public string Value => "";
            public bool HasBaseType => true;
            public string BaseType => "BYTE";
            public bool HasSubElements => false;
            public IDataElementCollection SubElements => null;
            public long GetBitOffset() => 0;
            public long GetBitSize() => Bits;
        }

        /// <summary>
        /// The connector is its own parameter set, so its parameters are reached through
        /// HostParameterSet; its module type is the constant from TicClass.
        /// </summary>
        private class Connector : List<IParameter>, IConnector, IParameterSet
        {
            public int ModuleType => TicClass.PLCNextConstants.MODULE_TYPE;
            public IParameterSet HostParameterSet => this;
            public bool Contains(long lParameterId) => false;
            public IParameter GetParameter(long lParameterId) => null;
        }

        private Guid Module(params Param[] aParams)
        {
            var device = new DeviceObject();
            var connector = new Connector();
            connector.AddRange(aParams);
            device.Connectors.Add(connector);
            // The device is added with no parent, and its GUID is what the module list maps from a
            // node number.
            return APEnvironment.ObjectMgr.AddObject(_sample.Handle, Guid.Empty, Guid.Empty, device, "Module", -1);
        }

        [Fact]
        public void ParentTic_StartsANewFrameWhenFullAndKeepsEachModulesNodeId()
        {
            // 300 bytes each: the second input no longer fits the first frame (512 bytes).
            var liModules = new LSortedList<int, Guid>();
            // A1 takes 300 of the 512 bytes of frame 1. Adding A2 would make 600, so A2 opens
            // frame 2, and B1 (16 bits, 2 bytes) fits beside it at 302. Each frame id is paired
            // with an OUT frame, which stays empty because no outputs are given.
            liModules.Add(0, Module(new Param { Identifier = "A1", Bits = 2400 }, new Param { Identifier = "A2", Bits = 2400 }));
            liModules.Add(1, Module(new Param { Identifier = "B1", Bits = 16 }));
            var liFiles = new LList<string>();

            CreateTicConfiguration.CreateParentTicFile(liFiles, Path.GetDirectoryName(ProjectFolder), _sample.Handle, Guid.Empty, liModules);

            var tic = new XmlDocument();
            tic.Load(Assert.Single(liFiles));
            // Each frame is read as its FrameId, a space, and its port names joined by commas.
            Assert.Equal(new[] { "1:IN A1", "1:OUT ", "2:IN A2,B1", "2:OUT " }, tic.SelectNodes("//E[@n='IO:Frame']").Cast<XmlNode>().Select(frame =>
                frame.SelectSingleNode("AL/A[@n='FrameId']/V").InnerText + " " + string.Join(",", frame.SelectNodes(".//AL/A[@n='Name']/V").Cast<XmlNode>().Select(name => name.InnerText))));
            // NodeId is the key of the module a port comes from: A1 and A2 are both 0, and B1 is
            // 1.
            Assert.Equal(new[] { "0", "0", "1" }, new[] { Value(tic, "A1", "NodeId"), Value(tic, "A2", "NodeId"), Value(tic, "B1", "NodeId") });
        }

        [Fact]
        public void Download_WritesTwoFilesAndReportsWrittenInput()
        {
            // nCounter is used in the application (see the first test), so selecting it as an
            // input is reported.
            Select(VarDirection.Input, "PLC_PRG.nCounter");
            // Clearing first leaves only this run's messages for Assert.Single.
            Messages.Clear();

            GDSObject gds = Gds;
            gds.GenerateGDSList(true, false, false);

            Assert.False(gds.DownloadPossible);
            // The download path writes its two files into a Download subfolder.
            Assert.True(File.Exists(Path.Combine(ProjectFolder, "Download", "links.xml")));
            Assert.True(File.Exists(Path.Combine(ProjectFolder, "Download", "CODESYS01.tic")));
            IMessage message = Assert.Single(((MessageStorage)APEnvironment.MessageStorage).GetMessages(VeldaTraMessageCategory.Instance));
            // The message names the variable by its plain name, not by Parent.Variable.
            Assert.Equal(string.Format(Properties.Resources.InputAlreadyUsedInCodesys, "nCounter"), message.Text);
        }
    }
}
