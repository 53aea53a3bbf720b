/*
 * Drives the TIC import end to end. WriteTicFolder writes a links.xml and TIC files built by Tic,
 * Frame and Port, and Import runs the command on the application while a timer clicks its folder
 * dialog. The import turns the device frames into a global list named after ComponentName, plus a
 * hidden download program. Each port is declared in the list with the opposite direction of its
 * frame, so an OUT port becomes //IN. Other tests call ImportTicFile directly to check the
 * generated list and program code, then compile, remove objects, log in or open an editor to
 * exercise the hooks around the imported list.
 */
namespace VeldaTra.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core.Messages;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.POUObject;
    using _3S.CoDeSys.STObject;
    using _3S.CoDeSys.VarDeclObject;
    using HostStandIn;
    using VeldaTra.Properties;
    using VeldaTra.Tic_Import;
    using Xunit;

    /// <summary>The TIC import command on a folder of TIC files made here, and its build and online hooks.</summary>
    public class ImportTests
    {
        /// <summary>
        /// The list name comes from ComponentName Arp.Io.Axl, with the dots written as underscores.
        /// </summary>
        private const string List = "Arp_Io_Axl";
        /// <summary>
        /// The download program's name is the list name with _DownloadPRG appended.
        /// </summary>
        private const string Program = "Arp_Io_Axl_DownloadPRG";

        [Fact]
        public void Import_CreatesListAndHiddenProgram_BuildJoinsProgramToBusCycleTask()
        {
            SampleProject sample = TestHost.NewProject();
            string stFolder = WriteTicFolder();
            Import(sample, stFolder);

            IMetaObject list = Child(sample, List);
            var property = (GVLObjectProperty)list.GetProperty(GVLObjectProperty.Guid);
            // Dev2.tic is named in links.xml but never written, so it is left out of the stored
            // files and reported below.
            Assert.Equal(new[] { "Axl.tic", "Dev1.tic", "links.xml" }, property.ConfigFileNames.OrderBy(n => n));
            // Each file is stored byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(stFolder, "Axl.tic")), property.ConfigFiles[property.ConfigFileNames.IndexOf("Axl.tic")]);
            // The build property found by this GUID is set to link always.
            Assert.True(((IBuildProperty2)list.GetProperty(new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}"))).LinkAlways);
            string stList = ((ITextVarDeclObject)((IGVLObject)list.Object).Interface).TextDocument.Text;
            // Speed sits in Axl.tic's OUT frame and Cmd in Dev1.tic's IN frame, so each list
            // direction is the reverse of its frame.
            Assert.Contains("Speed : UINT; //IN", stList);
            Assert.Contains("Cmd : USINT; //OUT", stList);
            // Each port is declared only once.
            Assert.Single(stList.Split('\n'), l => l.Contains("Speed :"));
            Assert.Equal(Program, property.DownloadProgram);
            Assert.Equal(property.DownloadProgramGuid, Child(sample, Program).ObjectGuid);
            Assert.Contains(APEnvironment.HiddenObjectAdorners, a => a.ShouldBeHidden(sample.Handle, property.DownloadProgramGuid));
            Assert.Contains(string.Format(Resources.FileNotFound, stFolder + @"\Dev2.tic"), Texts(VeldaTraMessageCategory.Instance));

            // A second import over the same list asks before overriding and replaces the content
            // in place, keeping the list's GUID.
            Import(sample, stFolder);
            Assert.Contains("Prompt: " + string.Format(Resources.OverridePrompt, List), ((MessageService)APEnvironment.MessageService).Shown);
            Assert.Equal(list.ObjectGuid, Child(sample, List).ObjectGuid);

            ((LanguageModelManager)APEnvironment.LanguageModelMgr).Compile(sample.ApplicationGuid);
            // The compile adds the download program to the task after PLC_PRG.
            Assert.Equal(new[] { "PLC_PRG", Program }, Task(sample).Pous);
        }

        [Fact]
        public void ImportTicFile_PacksBitsWithinTheirFrame_OctetstringsAsByteArrays_ReportsBadFrameIdAndType()
        {
            TestHost.NewProject();
            string stFolder = WriteTicFolder();
            // Bad.tic has an unknown frame id, so its port is left out and the id is reported;
            // One.tic has one port in each direction.
            File.WriteAllText(Path.Combine(stFolder, "Bad.tic"), Tic(Frame("SIDE", Port("Lost", "Unsigned8", "0.0", "1.0"))));
            File.WriteAllText(Path.Combine(stFolder, "One.tic"), Tic(Frame("IN", Port("Out8", "Unsigned8", "0.0", "1.0")), Frame("OUT", Port("In8", "Unsigned8", "0.0", "1.0"))));
            string stList = TicImporter.ImportTicFile(new List<string> { Path.Combine(stFolder, "Axl.tic"), Path.Combine(stFolder, "Bad.tic"), Path.Combine(stFolder, "One.tic") }, out _, out _, out string stCode);

            // Status is the Bitstring8 at 0.0. Bit0 (0.0) and Bit3 (0.3) are single bits in the
            // same frame, so they fill bits 0 and 3 of Status's byte, the rest are 0, and then its
            // address is taken.
            Assert.Contains("Arp_Io_Axl.Status := CmpVeldaTra.BIT_AS_BYTE(B00 := Arp_Io_Axl.Bit0, B01 := 0, B02 := 0, B03 := Arp_Io_Axl.Bit3, B04 := 0, B05 := 0, B06 := 0, B07 := 0);\n" +
                "\tpbDest := ADR(Arp_Io_Axl.Status);", stCode);
            // Octetstring4 and an OctetstringN of length 6.0 both become byte arrays sized by
            // their byte count.
            Assert.Contains("Data : ARRAY[1..4] OF BYTE;", stList);
            Assert.Contains("Raw : ARRAY[1..6] OF BYTE;", stList);
            Assert.DoesNotContain("Lost", stList);
            Assert.Contains("In8 : USINT; //IN", stList);
            string[] texts = Texts(VeldaTraMessageCategory.Instance);
            Assert.Contains(string.Format(Resources.InvalidFrameId, "SIDE"), texts);
            // Float128 in Axl.tic's OUT frame is reported as an unsupported type.
            Assert.Contains(string.Format(Resources.DataTypeNotSupported, "Float128"), texts);
        }

        [Fact]
        public void Import_ReportsMissingLinksFile_ScansPastEntriesWithoutTaskFile()
        {
            SampleProject sample = TestHost.NewProject();
            string stFolder = WriteTicFolder();
            // Without links.xml the import reports the file missing and creates no list.
            File.Delete(Path.Combine(stFolder, "links.xml"));
            Import(sample, stFolder);
            Assert.Contains(string.Format(Resources.FileNotFound, stFolder + @"\links.xml"), Texts(VeldaTraMessageCategory.Instance));
            Assert.DoesNotContain(Node(sample, sample.ApplicationGuid).Children, n => n.GetMetaObjectStub().Name == List);

            // This links.xml has a Parent arc with no to attribute and a Sibling arc with an empty
            // one, both before the arc naming Dev1.tic; the import passes over the first two and
            // still reads Dev1.tic, as Level shows.
            File.WriteAllText(Path.Combine(stFolder, "links.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<TIC>\n  <Arc role=\"Parent\" from=\"Axl.tic\" />\n" +
                "  <Arc role=\"Sibling\" from=\"Axl.tic\" to=\"\" />\n  <Arc role=\"Sibling\" from=\"Axl.tic\" to=\"Dev1.tic\" />\n</TIC>\n");
            Import(sample, stFolder);
            string stList = ((ITextVarDeclObject)((IGVLObject)Child(sample, List).Object).Interface).TextDocument.Text;
            Assert.Contains("Speed : UINT; //IN", stList);
            Assert.Contains("Level : INT; //IN", stList);
        }

        [Fact]
        public void ImportTicFile_NameFromLaterFile_SkipsCommentsAndPortsWithoutOffsetOrLength_SplitsPartsByOffset_InAnyCulture()
        {
            TestHost.NewProject();
            string stFolder = WriteTicFolder();
            // NoName.tic loses ComponentName and Endianness, three ports lose their Offset or
            // Length, and the OUT frame also holds two XML comments.
            File.WriteAllText(Path.Combine(stFolder, "NoName.tic"), Without(Tic(
                Frame("IN", Port("Head", "Unsigned8", "0.0", "1.0"), Without(Port("LostA", "Unsigned8", "", "1.0"), "Offset"),
                    Port("Twelve", "Bitstring16", "1.0", "1.4"), Without(Port("LostB", "Unsigned8", "3.0", ""), "Length")),
                Frame("OUT", "<!-- a -->", "<!-- b -->", Port("Pair", "Bitstring32", "0.0", "4.0"), Port("High", "Bitstring16", "2.0", "2.0"),
                    Without(Port("LostC", "Unsigned8", "", "1.0"), "Offset"))), "ComponentName", "Endianness"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The German culture writes decimals with a comma, so this checks that dotted offsets
            // such as 1.4 still parse.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string stList, stName, stCode;
            try
            {
                stList = TicImporter.ImportTicFile(new List<string> { Path.Combine(stFolder, "NoName.tic"), Path.Combine(stFolder, "Dev1.tic") }, out stName, out _, out stCode);
            }
            finally
            {
                // Restored so that later tests on this thread keep their culture.
                CultureInfo.CurrentCulture = culture;
            }

            // NoName.tic has no ComponentName, so the name and the BE endianness come from
            // Dev1.tic, the later file.
            Assert.Equal(List, stName);
            Assert.Contains("eEndianness.BigEndian", stCode);
            Assert.Contains("Cmd : USINT; //OUT", stList);
            // Twelve starts at byte 1 with length 1.4 (one byte and four bits) and is copied as 2
            // bytes from offset 1.
            Assert.Contains("pbDest := ADR(Arp_Io_Axl.Twelve);\n\tCmpVeldaTra.CopyOutputDataAnsiC(pOutputData := pbDest, Offset := 1, Size := 2);", stCode);
            // High (2.0, 2 bytes) lies inside Pair (0.0, 4 bytes). Its offset minus Pair's is 2
            // bytes, which is word 1, so it is read from Pair.%W1.
            Assert.Contains("\tArp_Io_Axl.High := Arp_Io_Axl.Pair.%W1;\n", stCode);
            // LostA, LostB and LostC each lack an Offset or a Length, so each is left out.
            Assert.DoesNotContain("Lost", stList);
        }

        [Fact]
        public void Hooks_WriteToImportedInputFails_RemovalTakesProgram_LoginNeedsBusCycleTask()
        {
            SampleProject sample = TestHost.NewProject();
            Import(sample, WriteTicFolder());
            IObjectManager8 objectMgr = APEnvironment.ObjectMgr;
            IMetaObject plcPrg = objectMgr.GetObjectToModify(sample.Handle, sample.PlcPrgGuid);
            ((ISTImplementationObject)((IPOUObject)plcPrg.Object).Implementation).TextDocument.Text += "Arp_Io_Axl.Speed := 5;\n";
            objectMgr.SetObject(plcPrg, true, null);
            var build = new BuildMessageCategory();
            // Cleared first so that Single sees only this compile's message.
            APEnvironment.MessageStorage.ClearMessages(build);

            ((LanguageModelManager)APEnvironment.LanguageModelMgr).Compile(sample.ApplicationGuid);
            IMessage error = Assert.Single(((MessageStorage)APEnvironment.MessageStorage).GetMessages(build));
            Assert.Equal(string.Format(Resources.ErrorWriteAccess, "Speed", List), error.Text);
            Assert.Equal(Severity.Error, error.Severity);
            Assert.Equal(sample.PlcPrgGuid, error.ObjectGuid);

            Assert.Contains(Program, Task(sample).Pous);
            Guid programGuid = Child(sample, Program).ObjectGuid;
            // Removing the list also removes its download program and takes it off the task.
            objectMgr.RemoveObject(sample.Handle, Child(sample, List).ObjectGuid);
            Assert.False(objectMgr.ExistsObject(sample.Handle, programGuid));
            Assert.Equal(new[] { "PLC_PRG" }, Task(sample).Pous);

            IMetaObject device = objectMgr.GetObjectToModify(sample.Handle, sample.DeviceGuid);
            ((DeviceObject)device.Object).DriverInfo.BusCycleTask = "<unspecified>";
            objectMgr.SetObject(device, true, null);
            Assert.False(((OnlineManager)APEnvironment.OnlineMgr).Login(sample.ApplicationGuid));
            Assert.Equal("Error: " + Resources.NoValidBusCycleTask, ((MessageService)APEnvironment.MessageService).Shown.Last());
        }

        [Fact]
        public void ViewOpening_MakesImportedListDeclarationReadOnly()
        {
            SampleProject sample = TestHost.NewProject();
            Import(sample, WriteTicFolder());
            // A frame without a window, so that later message boxes stay off.
            ((Engine)APEnvironment.Engine).StartUI(null);

            // The imported list opens read-only, while an ordinary GVL does not.
            Assert.True(OpenDeclarationPane(sample, Child(sample, List).ObjectGuid).ReadOnly);
            Assert.False(OpenDeclarationPane(sample, sample.GvlGuid).ReadOnly);
        }

        private static TextBox OpenDeclarationPane(SampleProject sample, Guid objectGuid)
        {
            var view = new DeclarationEditorView();
            view.SetObject(sample.Handle, objectGuid);
            ((HostStandIn.Frame)APEnvironment.Engine.Frame).OpenView(view);
            // The first pane holds the declaration text.
            return (TextBox)view.Panes[0];
        }

        /// <summary>Runs the command with the application selected; its folder dialog opens at the folder and is answered OK.</summary>
        private static void Import(SampleProject sample, string stFolder)
        {
            ((Project)APEnvironment.Engine.Projects.PrimaryProject).SelectedSVNodes = new[] { Node(sample, sample.ApplicationGuid) };
            var command = new PhoenixCommandCategory.ImportGdsConfig();
            // The command must report itself enabled with the application node selected; the list
            // is then created under that node.
            Assert.True(command.Enabled);
            // Sets the private start path, so the dialog opens at the folder and OK returns it.
            typeof(PhoenixCommandCategory.ImportGdsConfig).GetField("_selectedPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, stFolder);
            using (var timer = new Timer { Interval = 50 })
            {
                // A Windows Forms timer ticks on this thread's message loop, which the modal
                // dialog keeps running during ExecuteBatch. The first tick that finds a modal form
                // stops the timer and clicks its accept button, so only that dialog is answered.
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (dialog != null)
                    {
                        timer.Stop();
                        dialog.AcceptButton.PerformClick();
                    }
                };
                timer.Start();
                // Blocks until the dialog closes and the import has run.
                command.ExecuteBatch(command.CreateBatchArguments());
            }
        }

        private static ISVNode Node(SampleProject sample, Guid objectGuid)
        {
            // Depth-first search starting from the structured view's children; Pop throws once the
            // stack empties without a match.
            var nodes = new Stack<ISVNode>(APEnvironment.ObjectMgr.GetStructuredView(sample.Handle, objectGuid).Children);
            ISVNode node = nodes.Pop();
            for (; node.ObjectGuid != objectGuid; node = nodes.Pop())
            {
                Array.ForEach(node.Children, nodes.Push);
            }
            return node;
        }

        private static IMetaObject Child(SampleProject sample, string stName)
        {
            // Only direct children of the application count, and Single throws on no match or on
            // duplicates.
            ISVNode node = Assert.Single(Node(sample, sample.ApplicationGuid).Children, n => n.GetMetaObjectStub().Name == stName);
            return APEnvironment.ObjectMgr.GetObjectToRead(sample.Handle, node.ObjectGuid);
        }

        private static TaskObject Task(SampleProject sample)
        {
            return (TaskObject)APEnvironment.ObjectMgr.GetObjectToRead(sample.Handle, sample.TaskGuid).Object;
        }

        private static string[] Texts(IMessageCategory category)
        {
            return ((MessageStorage)APEnvironment.MessageStorage).GetMessages(category).Select(m => m.Text).ToArray();
        }

        /// <summary>links.xml with a Parent and a Sibling arc (the Sibling's Dev2.tic is missing) and two TIC files with IN and OUT frames.</summary>
        private static string WriteTicFolder()
        {
            // Each call gets a unique folder under the temp path.
            string stFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "VeldaTraTests", Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(stFolder, "links.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<TIC>\n" +
                "  <Arc role=\"Parent\" from=\"Axl.tic\" to=\"Dev1.tic\" />\n  <Arc role=\"Sibling\" from=\"Dev1.tic\" to=\"Dev2.tic\" />\n</TIC>\n");
            // Axl.tic's IN frame holds a Bitstring8 with two bits inside it, a fixed and a
            // variable octet string, and an XML comment; its OUT frame holds Speed and the
            // unsupported Float128.
            File.WriteAllText(Path.Combine(stFolder, "Axl.tic"), Tic(
                Frame("IN", "<!-- Bitpositions: 0.0, 0.3 -->", Port("Status", "Bitstring8", "0.0", "1.0"), Port("Bit0", "Bit", "0.0", "0.1"), Port("Bit3", "Bit", "0.3", "0.1"),
                    Port("Data", "Octetstring4", "1.0", "4.0"), Port("Raw", "OctetstringN", "5.0", "6.0")),
                Frame("OUT", Port("Speed", "Unsigned16", "0.0", "2.0"), Port("Odd", "Float128", "2.0", "16.0"))));
            // Dev1.tic has two bytes in and one 16-bit word out.
            File.WriteAllText(Path.Combine(stFolder, "Dev1.tic"), Tic(
                Frame("IN", Port("Cmd", "Unsigned8", "0.0", "1.0"), Port("Mode", "Unsigned8", "1.0", "1.0")),
                Frame("OUT", Port("Level", "Signed16", "0.0", "2.0"))));
            return stFolder;
        }

        private static string Tic(params string[] frames)
        {
            // Every file gets ComponentName Arp.Io.Axl and Endianness BE, and FrameCount is the
            // number of frame strings passed.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<TIC><E n=\"AXLF:Controller\"><AL><A n=\"ComponentName\"><V>Arp.Io.Axl</V></A><A n=\"Endianness\"><V>BE</V></A></AL>" +
                "<EL><E n=\"IO:Frames\"><AL><A n=\"FrameCount\"><V>" + frames.Length + "</V></A></AL><EL>" + string.Concat(frames) + "</EL></E></EL></E></TIC>";
        }

        private static string Frame(string stFrameId, params string[] ports)
        {
            // PortCount counts every string passed, so XML comments among the ports raise it above
            // the number of real ports.
            return "<E n=\"IO:Frame\"><AL><A n=\"FrameId\"><V>" + stFrameId + "</V></A></AL><EL><E n=\"IO:Ports\"><AL><A n=\"PortCount\"><V>" + ports.Length +
                "</V></A></AL><EL>" + string.Concat(ports) + "</EL></E></EL></E>";
        }

        /// <summary>The XML without the attributes of these names, as a file that lacks them.</summary>
        private static string Without(string stXml, params string[] attributes)
        {
            // Each regex removes a whole A element of that name together with its text value.
            return attributes.Aggregate(stXml, (x, a) => Regex.Replace(x, "<A n=\"" + a + "\"><V>[^<]*</V></A>", ""));
        }

        private static string Port(string stName, string stType, string stOffset, string stLength)
        {
            // Every port gets NodeId 0; Offset and Length are byte.bit strings such as 1.4.
            return "<E n=\"IO:Port\"><AL><A n=\"NodeId\"><V>0</V></A><A n=\"Name\"><V>" + stName + "</V></A><A n=\"DataType\"><V>" + stType +
                "</V></A><A n=\"Offset\"><V>" + stOffset + "</V></A><A n=\"Length\"><V>" + stLength + "</V></A></AL></E>";
        }
    }
}
