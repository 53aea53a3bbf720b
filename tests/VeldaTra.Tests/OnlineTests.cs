namespace VeldaTra.Tests
{
    using System;
    using System.IO;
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
            Assert.Equal(80, new FileInfo(Path.Combine(device.Folder, "Application.compileinfo_guids")).Length);

            Assert.True(online.Login(sample.ApplicationGuid));
            APEnvironment.LanguageModelMgr.GetDownloadIds(sample.ApplicationGuid, out Guid codeId, out Guid dataId);
            Assert.Equal(codeId, online.GetApplication(sample.ApplicationGuid).CodeId);

            FileHelper.UploadCompileInfoFromDevice(sample.ApplicationGuid);
            string stCompileInfo = FileHelper.GetCompileInfoFilePath(sample.ApplicationGuid, APEnvironment.Engine.Projects.PrimaryProject.Path);
            Assert.Equal(File.ReadAllText(stCompileInfo), File.ReadAllText(Path.ChangeExtension(stCompileInfo, ".bootinfo")));
            Assert.Equal(32, new FileInfo(Path.ChangeExtension(stCompileInfo, ".bootinfo_guids")).Length);
        }

        [Fact]
        public void RtsFolder_FollowsRuntimeVersionAndSettings()
        {
            SampleProject sample = TestHost.NewProject();
            var device = (OnlineDevice)APEnvironment.OnlineMgr.GetOnlineDevice(sample.DeviceGuid);
            var helper = new RtsFolderHelper(sample.DeviceGuid, device);
            device.SharedConnect(this);
            Assert.Equal("", helper.GetRtsFolderName("App"));

            Directory.CreateDirectory(Path.Combine(device.Folder, "$PlcLogic$"));
            File.WriteAllText(Path.Combine(device.Folder, "Runtime.cfg"), "[SysFile]\nPlcLogicPrefix=1\n");
            Assert.Equal("$PlcLogic$/App/", helper.GetRtsFolderName("App"));

            var deviceObject = (IDeviceObject)APEnvironment.ObjectMgr.GetObjectToRead(sample.Handle, sample.DeviceGuid).Object;
            var settings = (TargetSettings)APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
            settings.Values[TargetSettings.RuntimeVersion] = "3.5.7.0";
            Assert.Equal("", helper.GetRtsFolderName("App"));
        }

        [Fact]
        public void UnzipFiles_SkipsEntryOutsideFolder()
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "VeldaTraTests", Guid.NewGuid().ToString("N"));
            string stTarget = Directory.CreateDirectory(Path.Combine(stFolder, "target")).FullName;
            string stFile = Path.Combine(stFolder, "file.txt");
            File.WriteAllText(stFile, "data");
            AuthFile.PackIntoZip(stFolder + "/files.zip", new[] { stFile, stFile }, new[] { "inside.txt", "../outside.txt" }, 9);

            using (var stream = File.OpenRead(stFolder + "/files.zip"))
            {
                Assert.Equal("inside.txt", Assert.Single(FileHelper.UnzipFiles(stream, stTarget)).Item1);
            }
            Assert.False(File.Exists(Path.Combine(stFolder, "outside.txt")));
        }
    }
}
