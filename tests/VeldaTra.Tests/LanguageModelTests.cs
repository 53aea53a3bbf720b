/*
 * Tests the plug-in's language-model side, each against a fresh sample project from
 * TestHost.NewProject. A compile must raise its three events in order, report a write to an input
 * variable, and leave compile info on disk. The editor's up-to-date check must react to added and
 * modified objects. Refreshing libraries twice must not duplicate a reference, and the byte-array
 * parser must read IEC integer literals. The editor test needs a compile to have run before its
 * first check.
 */
namespace VeldaTra.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Objects;
    using HostStandIn;
    using VeldaTra.CompileInfoReloadLogin;
    using VeldaTra.GDS_Object;
    using VeldaTra.GDS_Object.LanguageModel;
    using VeldaTra.Tic_Export;
    using Xunit;

    public class LanguageModelTests
    {
        [Fact]
        public void Compile_RaisesEventsInOrder_AndTheImportRefusesWritesToInputs()
        {
            var project = TestHost.NewProject();
            var lm = (LanguageModelManager)APEnvironment.LanguageModelMgr;
            // The "// IN" comment on bIn marks it as an input, so the assignment in Writer below
            // is the write the import is expected to reject.
            APEnvironment.ObjectMgr.AddObject(project.Handle, project.ApplicationGuid, Guid.Empty, new GVLObject("VAR_GLOBAL\n    bIn : BOOL; // IN\nEND_VAR\n"), "GVL_Ports", -1);
            Guid writer = APEnvironment.ObjectMgr.AddObject(project.Handle, project.ApplicationGuid, Guid.Empty, new POUObject("PROGRAM Writer\n", "GVL_Ports.bIn := TRUE;\n"), "Writer", -1);
            var events = new List<string>();
            // Each handler records its own label only when the event is for this project's
            // application; an event for any other application logs "other" and breaks the sequence
            // assertion.
            CompileEventHandler Log(string stEvent) => (s, e) => events.Add(e.ApplicationGuid == project.ApplicationGuid ? stEvent : "other");
            lm.BeforeCompile += Log("BeforeCompile");
            lm.BeforeGenerateCompiledCode += Log("BeforeGenerateCompiledCode");
            lm.AfterCompile += Log("AfterCompile");

            lm.Compile(project.ApplicationGuid);

            Assert.Equal(new[] { "BeforeCompile", "BeforeGenerateCompiledCode", "AfterCompile" }, events);
            var storage = (MessageStorage)APEnvironment.MessageStorage;
            // The rejection shows up as a build message attached to Writer that names the
            // variable, not as an exception from Compile.
            Assert.Contains(storage.GetMessages(new BuildMessageCategory()), m => m.ObjectGuid == writer && m.Text.Contains("bIn"));
            Assert.True(APEnvironment.LMServiceProvider.CompileService.IsUpToDate(project.ApplicationGuid));
            // The compile info file path is derived from the application guid and the primary
            // project's path.
            Assert.True(File.Exists(FileHelper.GetCompileInfoFilePath(project.ApplicationGuid, APEnvironment.Engine.Projects.PrimaryProject.Path)));
        }

        [Fact]
        public void Editor_TwoChangedObjectsOfItsOwnWithTheMarkerCountAsUpToDate()
        {
            var project = TestHost.NewProject();
            var objectMgr = APEnvironment.ObjectMgr;
            Guid gds = objectMgr.AddObject(project.Handle, project.ApplicationGuid, Guid.Empty, new GDSObject(), "GDS", -1);
            ((LanguageModelManager)APEnvironment.LanguageModelMgr).Compile(project.ApplicationGuid);
            // The editor is disposable, so it is released even when an assertion fails.
            using (var editor = new Probe())
            {
                editor.SetObject(project.Handle, gds);
                // Right after the compile, the editor's object counts as up to date.
                Assert.True(editor.Check());

                objectMgr.AddObject(project.Handle, project.ApplicationGuid, Guid.Empty, new GVLObject("VAR_GLOBAL\nEND_VAR\n"), "GDS__AR534GSDT_In", -1);
                // One added object whose name starts with the editor object's name makes the check
                // fail.
                Assert.False(editor.Check());
                objectMgr.AddObject(project.Handle, project.ApplicationGuid, Guid.Empty, new GVLObject("VAR_GLOBAL\nEND_VAR\n"), "GDS_Out", -1);
                // Once a second such object exists, the check passes again, so the two changes are
                // counted together.
                Assert.True(editor.Check());

                IMetaObject plcPrg = objectMgr.GetObjectToModify(project.Handle, project.PlcPrgGuid);
                // Writing back an unrelated object, here PLC_PRG, counts as a change and makes the
                // check fail.
                objectMgr.SetObject(plcPrg, true, null);
                Assert.False(editor.Check());
            }
        }

        [Fact]
        public void TryToRefreshLibraries_ReferencesThePlaceholderOnce()
        {
            var project = TestHost.NewProject();
            LibraryRefHelper.TryToRefreshLibraries(project.Handle, project.ApplicationGuid);
            // The second call must not add the placeholder reference again.
            LibraryRefHelper.TryToRefreshLibraries(project.Handle, project.ApplicationGuid);

            string[] libraries = APEnvironment.LibraryLoader.GetReferencedLibraries(project.Handle, project.ApplicationGuid, null, null);
            Assert.Single(libraries, "CmpVeldaTra, * (CODESYS GmbH)");
            Assert.Contains("SysMem, 3.5.5.0 (System)", libraries);
            // The two named libraries are part of an expected total of five references.
            Assert.Equal(5, libraries.Length);
        }

        [Fact]
        public void ConvertStringToArray_ReadsIecIntegersAndStopsAtABadValue()
        {
            Assert.Equal(new byte[] { 1, 2, 255 }, CreateTicConfiguration.ConvertStringToArray("[16#01,2,255]"));
            // Parsing stops at "x", but the array keeps one slot per element, so the unread slots
            // stay zero: {1, 0, 0}.
            Assert.Equal(new byte[] { 1, 0, 0 }, CreateTicConfiguration.ConvertStringToArray("[1,x,3]"));
        }

        /// <summary>
        /// Exposes the editor's protected check and its result so the test can call them directly.
        /// </summary>
        private class Probe : GDSObjectEditor
        {
            public bool Check()
            {
                // LanguageModelUpToDate holds the result of the last check, so the check must run
                // before the property is read.
                CheckLanguageModelUpToDate();
                return LanguageModelUpToDate;
            }
        }
    }
}
