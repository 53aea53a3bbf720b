/*
 * Runs download, login and upload of compile info through the online manager against a device that
 * keeps its files in a folder, then checks the files that land there. The runtime folder helper is
 * tested three ways: a missing folder or setting, a device too busy to answer in time, and a
 * runtime version for which no folder is expected. The unzip test packs an entry whose name climbs
 * out of the target folder and expects only the entry inside to be written.
 */
namespace VeldaTra.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using _3S.CoDeSys.DeviceObject;
    using _3S.CoDeSys.Utilities;
    using HostStandIn;
    using VeldaTra.CompileInfoReloadLogin;
    using Xunit;

    /// <summary>Compile info on the device, the runtime folder and unzipping, through the plug-in's handlers and helpers.</summary>
    public class OnlineTests
    {
        [Fact]
        public void Download_SendsCompileInfo_UploadReadsItBack()
        {
            SampleProject sample = TestHost.NewProject();
            var online = (OnlineManager)APEnvironment.OnlineMgr;
            var device = (OnlineDevice)online.GetOnlineDevice(sample.DeviceGuid);

            Assert.True(online.Download(sample.ApplicationGuid));
            Assert.True(File.Exists(Path.Combine(device.Folder, "Application.compileinfo.zip")));
            byte[] guids = File.ReadAllBytes(Path.Combine(device.Folder, "Application.compileinfo_guids"));
            // The guids file is 80 bytes: 48 leading bytes, then two 16-byte guids.
            Assert.Equal(80, guids.Length);
            APEnvironment.LanguageModelMgr.GetLastDownloadIds(sample.ApplicationGuid, out Guid lastCodeId, out Guid lastDataId);
            // The last 32 bytes must be the last download's code id followed by its data id.
            Assert.Equal(lastCodeId.ToByteArray().Concat(lastDataId.ToByteArray()), guids.Skip(48));

            Assert.True(online.Login(sample.ApplicationGuid));
            APEnvironment.LanguageModelMgr.GetDownloadIds(sample.ApplicationGuid, out Guid codeId, out Guid dataId);
            // After login, the application on the device reports the same code id the language
            // model holds for the download.
            Assert.Equal(codeId, online.GetApplication(sample.ApplicationGuid).CodeId);

            FileHelper.UploadCompileInfoFromDevice(sample.ApplicationGuid);
            string stCompileInfo = FileHelper.GetCompileInfoFilePath(sample.ApplicationGuid, APEnvironment.Engine.Projects.PrimaryProject.Path);
            // The upload writes a .bootinfo copy next to the project's compile info, and the test
            // expects identical text.
            Assert.Equal(File.ReadAllText(stCompileInfo), File.ReadAllText(Path.ChangeExtension(stCompileInfo, ".bootinfo")));
            // 32 bytes means two 16-byte guids, without the 48 leading bytes the device-side file
            // carries.
            Assert.Equal(32, new FileInfo(Path.ChangeExtension(stCompileInfo, ".bootinfo_guids")).Length);
        }

        [Fact]
        public void RtsFolder_FollowsRuntimeVersionAndSettings()
        {
            SampleProject sample = TestHost.NewProject();
            var device = (OnlineDevice)APEnvironment.OnlineMgr.GetOnlineDevice(sample.DeviceGuid);
            var helper = new RtsFolderHelper(sample.DeviceGuid, device);
            device.SharedConnect(this);
            // Without a $PlcLogic$ folder on the device, the helper returns an empty name.
            Assert.Equal("", helper.GetRtsFolderName("App"));

            Directory.CreateDirectory(Path.Combine(device.Folder, "$PlcLogic$"));
            File.WriteAllText(Path.Combine(device.Folder, "Runtime.cfg"), "[SysFile]\nPlcLogicPrefix=1\n");
            // With the folder present and PlcLogicPrefix=1 in Runtime.cfg, the name is the folder,
            // the application name and a trailing slash.
            Assert.Equal("$PlcLogic$/App/", helper.GetRtsFolderName("App"));

            // A device busy for longer than the ten seconds the helper waits counts as one without the folder.
            var gate = new ManualResetEvent(false);
            // The download's reads block on the gate, which keeps the device busy while the helper
            // asks for the folder.
            device.CreateFileDownload(new GatedStream(gate), "busy").BeginDownload(true, null, null);
            // The timer opens the gate after 15 s, longer than the helper's wait, so the device
            // cannot stay blocked if the assertion throws.
            using (new Timer(_ => gate.Set(), null, 15000, Timeout.Infinite))
            {
                Assert.Equal("", helper.GetRtsFolderName("App"));
                // Opening the gate here lets the pending download finish before the later steps
                // use the device.
                gate.Set();
            }

            var deviceObject = (IDeviceObject)APEnvironment.ObjectMgr.GetObjectToRead(sample.Handle, sample.DeviceGuid).Object;
            var settings = (TargetSettings)APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
            settings.Values[TargetSettings.RuntimeVersion] = "3.5.7.0";
            Assert.Equal("", helper.GetRtsFolderName("App"));
        }

        [Fact]
        public void UnzipFiles_SkipsEntryOutsideFolder()
        {
            // Each run gets its own folder under the temp path, so leftovers from earlier runs
            // cannot interfere.
            string stFolder = Path.Combine(Path.GetTempPath(), "VeldaTraTests", Guid.NewGuid().ToString("N"));
            string stTarget = Directory.CreateDirectory(Path.Combine(stFolder, "target")).FullName;
            string stFile = Path.Combine(stFolder, "file.txt");
            File.WriteAllText(stFile, "data");
            // The same file is packed twice, once as "inside.txt" and once as "../outside.txt",
            // which would resolve from target to stFolder/outside.txt.
            AuthFile.PackIntoZip(stFolder + "/files.zip", new[] { stFile, stFile }, new[] { "inside.txt", "../outside.txt" }, 9);

            using (var stream = File.OpenRead(stFolder + "/files.zip"))
            {
                // UnzipFiles returns one tuple per written entry with the entry name in Item1, so
                // a single result means the escaping entry was skipped.
                Assert.Equal("inside.txt", Assert.Single(FileHelper.UnzipFiles(stream, stTarget)).Item1);
            }
            // The escaping entry would have landed here, one level above the target folder.
            Assert.False(File.Exists(Path.Combine(stFolder, "outside.txt")));
        }

        /// <summary>A stream whose reads wait until the gate opens.</summary>
        private class GatedStream : MemoryStream
        {
            /// <summary>
            /// The gate is shared with the test, which opens it to release blocked reads.
            /// </summary>
            private readonly WaitHandle _gate;

            public GatedStream(WaitHandle gate)
            {
                _gate = gate;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Every read waits for the gate, so nothing is returned until the gate is set.
                _gate.WaitOne();
                return base.Read(buffer, offset, count);
            }
        }
    }
}
