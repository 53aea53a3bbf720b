/*
 * Tests the core host behaviour the add-in builds on, each starting from a new project made by
 * TestHost. One test checks that a port's check state survives the object manager's copy-on-modify
 * and store. Others check that column widths are kept per object in option storage and that
 * clearing messages empties only the add-in's category. The last checks that the host creates the
 * add-in's system instances from the loaded assembly.
 */
namespace VeldaTra.Tests
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Options;
    using HostStandIn;
    using VeldaTra.CompileInfoReloadLogin;
    using VeldaTra.GDS_Object;
    using VeldaTra.Tic_Import;
    using Xunit;

    public class HostCoreTests
    {
        [Fact]
        public void CheckState_SurvivesModifyAndStore()
        {
            var project = TestHost.NewProject();
            var parent = new TreeTableParentChilds { ParentName = "GVL" };
            parent.Children.Add(new GDSIOObject { checkState = CheckState.Checked });
            var gds = new GDSObject();
            gds.TreeTableParentChildrenList.Add(parent);
            // The GDS object is built in memory with one checked port under a GVL parent before it
            // is added under the application.
            Guid gdsGuid = APEnvironment.ObjectMgr.AddObject(project.Handle, project.ApplicationGuid, Guid.NewGuid(), gds, "GDS", -1);

            // GetObjectToModify returns a copy rather than the added instance, so this shows
            // checkState is carried through the copy.
            IMetaObject toModify = APEnvironment.ObjectMgr.GetObjectToModify(project.Handle, gdsGuid);
            GDSIOObject port = ((GDSObject)toModify.Object).TreeTableParentChildrenList[0].Children[0];
            Assert.NotSame(gds, toModify.Object);
            Assert.Equal(CheckState.Checked, port.checkState);
            // checkState is serialized as an int, the enum's numeric value.
            Assert.IsType<int>(port.GetSerializableValue("checkState"));
            port.checkState = CheckState.Indeterminate;
            APEnvironment.ObjectMgr.SetObject(toModify, true, null);

            var stored = (GDSObject)APEnvironment.ObjectMgr.GetObjectToRead(project.Handle, gdsGuid).Object;
            Assert.Equal(CheckState.Indeterminate, stored.TreeTableParentChildrenList[0].Children[0].checkState);
        }

        [Fact]
        public void ColumnWidths_RoundTripPerObject()
        {
            TestHost.NewProject();
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();
            // Widths are stored per object GUID, and an object with none reads back as an empty
            // array.
            GDS_Object.OptionsHelper.SaveColumnWidths(first, new[] { 120, 60, 80 });
            GDS_Object.OptionsHelper.SaveColumnWidths(second, new[] { 10 });
            Assert.Equal(new[] { 120, 60, 80 }, GDS_Object.OptionsHelper.ReadColumnWidths(first));
            Assert.Equal(new[] { 10 }, GDS_Object.OptionsHelper.ReadColumnWidths(second));
            Assert.Empty(GDS_Object.OptionsHelper.ReadColumnWidths(Guid.NewGuid()));

            // Writes stored text directly under the key ReadColumnWidths reads, to exercise its
            // parsing.
            APEnvironment.OptionStorage.GetRootKey(OptionRoot.Plugin).CreateSubKey("{3F8EA9D6-D213-436B-A671-3AA67F3A0519}")
                .CreateSubKey(first.ToString())["ColumnWidths"] = "120,,x,80";
            // Reading "120,,x,80" keeps the valid numbers and turns the empty and the non-numeric
            // entries into -1.
            Assert.Equal(new[] { 120, -1, 80 }, GDS_Object.OptionsHelper.ReadColumnWidths(first));
        }

        [Fact]
        public void Messages_WriteAndClearOwnCategoryOnly()
        {
            var project = TestHost.NewProject();
            var storage = (MessageStorage)APEnvironment.MessageStorage;
            // The other category is found by its type GUID and cleared so that its count starts at
            // zero.
            var build = APEnvironment.MessageStorage.Categories.First(c => TypeGuidAttribute.FromObject(c).Guid == new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}"));
            storage.ClearMessages(build);
            IMetaObject device = APEnvironment.ObjectMgr.GetObjectToModify(project.Handle, project.DeviceGuid);
            ((DeviceObject)device.Object).DriverInfo.BusCycleTask = "<unspecified>";
            APEnvironment.ObjectMgr.SetObject(device, true, null);

            // With the bus cycle task unset the check fails. Together with WriteInfo this leaves
            // two messages in the add-in's category and one in the other.
            Assert.False(TicImporter.IsBusCycleTaskValid(project.Handle, project.ApplicationGuid, out _));
            Messages.WriteInfo("own", project.Handle);
            Assert.Equal(2, storage.GetMessages(VeldaTraMessageCategory.Instance).Length);
            Assert.Single(storage.GetMessages(build));

            // Clear empties the add-in's category only.
            Messages.Clear();
            Assert.Empty(storage.GetMessages(VeldaTraMessageCategory.Instance));
            Assert.Single(storage.GetMessages(build));
        }

        [Fact]
        public void SystemInstances_CreatedFromTheLoadedAssembly()
        {
            TestHost.NewProject();
            // The four types must be among the system instances the host created.
            var instances = Host.GetAll<ISystemInstanceRequiresInitialization>().Select(i => i.GetType()).ToList();
            Assert.All(new[] { typeof(Manager), typeof(TicImporter), typeof(CompileInfoHandler), typeof(GDS_Object.Download.ProjectFileHandler) }, t => Assert.Contains(t, instances));
        }
    }
}
