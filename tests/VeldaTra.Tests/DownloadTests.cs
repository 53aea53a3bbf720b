namespace VeldaTra.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.GVLObject;
    using _3S.CoDeSys.VarDeclObject;
    using HostStandIn;
    using VeldaTra.GDS_Object;
    using VeldaTra.Tic_Import;
    using Xunit;

    /// <summary>
    /// The download, boot application and login handlers as the stand-in's online manager raises them.
    /// </summary>
    public class DownloadTests
    {
        private readonly SampleProject _sample = TestHost.NewProject();
        /// <summary>
        /// The cast reaches Download, Login and CreateBootApplication, which the IOnlineManager15
        /// interface does not declare.
        /// </summary>
        private readonly OnlineManager _online = (OnlineManager)APEnvironment.OnlineMgr;
        private readonly Guid _gdsGuid;

        public DownloadTests()
        {
            // The object is added under the application with no parent object, and the application
            // is compiled before any test body runs.
            _gdsGuid = APEnvironment.ObjectMgr.AddObject(_sample.Handle, _sample.ApplicationGuid, Guid.Empty, new GDSObject(), "GDS", -1);
            ((LanguageModelManager)APEnvironment.LanguageModelMgr).Compile(_sample.ApplicationGuid);
        }

        /// <summary>
        /// The device for the sample's device guid, cast so its Folder can be read; the tests
        /// inspect the received files there.
        /// </summary>
        private OnlineDevice Device
        {
            get { return (OnlineDevice)_online.GetOnlineDevice(_sample.DeviceGuid); }
        }

        private string GdsFolder
        {
            get { return Path.Combine(Device.Folder, "Codesys.Gds"); }
        }

        /// <summary>
        /// Takes the GDS object for modification and searches the children of every parent for the
        /// one port with this name. Single throws when no port or more than one port matches. The
        /// port is checked, given the direction, and written back with SetObject.
        /// </summary>
        private void Check(VarDirection direction, string stPort)
        {
            IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_sample.Handle, _gdsGuid);
            GDSIOObject port = ((GDSObject)metaObject.Object).TreeTableParentChildrenList.SelectMany(p => p.Children).Single(c => c.PortName == stPort);
            port.checkState = CheckState.Checked;
            port.Variable.Direction = direction;
            APEnvironment.ObjectMgr.SetObject(metaObject, true, null);
        }

        private string[] GdsFiles()
        {
            // Lists every file below the GDS folder, cuts off the folder path plus its separator,
            // and turns backslashes into slashes, so "…\Codesys.Gds\Bus\Bus.xml" becomes
            // "Bus/Bus.xml". The list is sorted so it can be compared with a fixed array.
            // Directory.GetFiles throws when the folder does not exist.
            return Directory.GetFiles(GdsFolder, "*", SearchOption.AllDirectories).Select(f => f.Substring(GdsFolder.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// Adds an INT variable before END_VAR, named after the current text length. For a text of
        /// 40 characters the variable is "nExtra40 : INT;". The text grows with every call, so
        /// repeated calls give different names.
        /// </summary>
        private void ChangeGvl()
        {
            IMetaObject gvl = APEnvironment.ObjectMgr.GetObjectToModify(_sample.Handle, _sample.GvlGuid);
            var text = ((ITextVarDeclObject)((IGVLObject)gvl.Object).Interface).TextDocument;
            text.Text = text.Text.Replace("END_VAR", "    nExtra" + text.Text.Length + " : INT;\nEND_VAR");
            APEnvironment.ObjectMgr.SetObject(gvl, true, null);
        }

        [Fact]
        public void Download_ClearsGdsFolderAndSendsFiles()
        {
            Check(VarDirection.Input, "PLC_PRG.bStart");
            Check(VarDirection.Output, "GVL.nSpeed");
            // A second global variable list, whose object property carries one configuration file,
            // Bus.xml. The expected "Bus/Bus.xml" shows the file lands in a subfolder named after
            // the list.
            Guid busGuid = APEnvironment.ObjectMgr.AddObject(_sample.Handle, _sample.ApplicationGuid, Guid.Empty, new GVLObject("VAR_GLOBAL\nEND_VAR\n"), "Bus", -1);
            IMetaObject bus = APEnvironment.ObjectMgr.GetObjectToModify(_sample.Handle, busGuid);
            bus.AddProperty(new GVLObjectProperty { ConfigFiles = new List<byte[]> { Encoding.ASCII.GetBytes("<config/>") }, ConfigFileNames = new List<string> { "Bus.xml" } });
            APEnvironment.ObjectMgr.SetObject(bus, true, null);
            // A subfolder and a stray file are left from an earlier transfer; the expected listing
            // shows the download removes both.
            Directory.CreateDirectory(Path.Combine(GdsFolder, "Old"));
            File.WriteAllText(Path.Combine(GdsFolder, "Old", "old.tic"), "");
            File.WriteAllText(Path.Combine(GdsFolder, "stale.xml"), "");

            Assert.True(_online.Download(_sample.ApplicationGuid));

            Assert.Equal(new[] { "Bus/Bus.xml", "CODESYS01.tic", "links.xml" }, GdsFiles());
            Assert.False(Directory.Exists(Path.Combine(GdsFolder, "Old")));
            // The generated tic file names the checked input port.
            Assert.Contains("PLC_PRG.bStart", File.ReadAllText(Path.Combine(GdsFolder, "CODESYS01.tic")));
        }

        [Fact]
        public void Download_WrittenInputChecked_IsCancelled()
        {
            Check(VarDirection.Input, "PLC_PRG.nCounter");
            var messages = (MessageService)APEnvironment.MessageService;
            // Emptied so that Last() afterwards is the message from this download.
            messages.Shown.Clear();

            Assert.False(_online.Download(_sample.ApplicationGuid));

            Assert.Equal("Error: Download not possible!", messages.Shown.Last());
            // The download is refused before anything reaches the device, so not even the GDS
            // folder is created.
            Assert.False(Directory.Exists(GdsFolder));
            Assert.True(GDSObject.GetGDSObject(_sample.ApplicationGuid, _sample.Handle).DownloadPossible);
        }

        [Fact]
        public void BootApplication_SendsLinksAndTicAgain()
        {
            Check(VarDirection.Output, "PLC_PRG.nState");
            Assert.True(_online.Download(_sample.ApplicationGuid));
            // Emptying the device folder makes sure the files checked below come from the boot
            // application step and not from the download.
            Directory.Delete(GdsFolder, true);
            Assert.True(_online.Login(_sample.ApplicationGuid));

            _online.CreateBootApplication(_sample.ApplicationGuid);

            Assert.Equal(new[] { "CODESYS01.tic", "links.xml" }, GdsFiles());
        }

        [Fact]
        public void Login_FetchesCompileInfoOnlyWhenDeviceHoldsOtherCode()
        {
            string stProject = APEnvironment.Engine.Projects.PrimaryProject.Path;
            // A function, so that every call lists the directory again.
            Func<string[]> bootInfos = () => Directory.GetFiles(Path.GetDirectoryName(stProject), "*.bootinfo*");
            Assert.True(_online.Download(_sample.ApplicationGuid));
            // Single requires the download to have left exactly one compile info file next to the
            // project.
            string stCompileInfo = File.ReadAllText(Directory.GetFiles(Path.GetDirectoryName(stProject), "*.compileinfo").Single());
            Assert.True(File.Exists(Path.Combine(Device.Folder, "Application.compileinfo.zip")));
            Assert.True(File.Exists(Path.Combine(Device.Folder, "Application.compileinfo_guids")));

            // A login right after the download writes no bootinfo file.
            Assert.True(_online.Login(_sample.ApplicationGuid));
            Assert.Empty(bootInfos());

            // Two changes after the download: the device's ids are neither the project's download ids nor its last ones.
            ChangeGvl();
            ((LanguageModelManager)APEnvironment.LanguageModelMgr).Compile(_sample.ApplicationGuid);
            ChangeGvl();
            // This login finds other code on the device and fetches the compile info from it as a
            // bootinfo file.
            Assert.True(_online.Login(_sample.ApplicationGuid));

            string stBootInfo = bootInfos().Single(f => f.EndsWith(".bootinfo"));
            Assert.Equal(stCompileInfo, File.ReadAllText(stBootInfo));
            // 32 bytes, the size of two 16-byte Guids.
            Assert.Equal(32, new FileInfo(stBootInfo + "_guids").Length);
        }
    }
}
