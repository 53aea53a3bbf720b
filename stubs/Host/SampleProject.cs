// Stand-in for the host IDE's API: declared from the plug-in's calls.
// A small sample project for the example and the tests: device, PLC logic, application with a task, a program and a global variable list.
namespace HostStandIn
{
    using System;
    using System.IO;
    using _3S.CoDeSys.Core.Objects;

    public class SampleProject
    {
        public int Handle;
        public Guid DeviceGuid;
        public Guid PlcLogicGuid;
        public Guid ApplicationGuid;
        public Guid TaskConfigGuid;
        public Guid TaskGuid;
        public Guid PlcPrgGuid;
        public Guid GvlGuid;

        private const string PlcPrgDeclaration =
            "PROGRAM PLC_PRG\nVAR\n    nCounter : INT; // cycle counter\n    bToggle : BOOL;\nEND_VAR\n" +
            "VAR_INPUT\n    bStart : BOOL; // starts the machine\n    rSetpoint : REAL;\nEND_VAR\n" +
            "VAR_OUTPUT\n    nState : DINT;\n    wStatus : WORD; // status word\nEND_VAR\n";

        private const string PlcPrgCode =
            "nCounter := nCounter + 1;\nbToggle := NOT bToggle;\nIF bStart THEN\n    nState := 1;\nEND_IF\nwStatus := INT_TO_WORD(nCounter);\n";

        private const string GvlDeclaration =
            "VAR_GLOBAL\n    bEnable : BOOL; // enables the line\n    nSpeed : INT;\n    rTemperature : REAL;\n" +
            "    sName : STRING;\n    abData : ARRAY[0..3] OF BYTE;\n    dToday : DATE;\nEND_VAR\n";

        /// <summary>Creates stFolder/Sample.project as the primary project with its application active.</summary>
        public static SampleProject Create(string stFolder)
        {
            var engine = Host.Get<Engine>();
            var objectManager = Host.Get<IObjectManager8>();
            var project = engine.CreateProject(Path.Combine(stFolder, "Sample.project"));
            var sample = new SampleProject { Handle = project.Handle };
            var device = new DeviceObject();
            device.DriverInfo.BusCycleTask = "MainTask";
            sample.DeviceGuid = objectManager.AddObject(sample.Handle, Guid.Empty, Guid.Empty, device, "Device", -1);
            sample.PlcLogicGuid = objectManager.AddObject(sample.Handle, sample.DeviceGuid, Guid.Empty, new PlcLogicObject(), "Plc Logic", -1);
            sample.ApplicationGuid = objectManager.AddObject(sample.Handle, sample.PlcLogicGuid, Guid.Empty, new ApplicationObject(), "Application", -1);
            sample.TaskConfigGuid = objectManager.AddObject(sample.Handle, sample.ApplicationGuid, Guid.Empty, new TaskConfigObject(), "Task Configuration", -1);
            var task = new TaskObject { Interval = "t#10ms" };
            task.Pous.Add("PLC_PRG");
            sample.TaskGuid = objectManager.AddObject(sample.Handle, sample.TaskConfigGuid, Guid.Empty, task, "MainTask", -1);
            sample.PlcPrgGuid = objectManager.AddObject(sample.Handle, sample.ApplicationGuid, Guid.Empty, new POUObject(PlcPrgDeclaration, PlcPrgCode), "PLC_PRG", -1);
            sample.GvlGuid = objectManager.AddObject(sample.Handle, sample.ApplicationGuid, Guid.Empty, new GVLObject(GvlDeclaration), "GVL", -1);
            project.ActiveApplication = sample.ApplicationGuid;
            return sample;
        }
    }
}
