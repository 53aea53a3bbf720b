// The host's part that loads the plug-in and starts it (stands in for the host IDE's start-up).
namespace ExampleHost
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core.Objects;
    using HostStandIn;
    using VeldaTra.GDS_Object;

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Host.LoadPlugIn(typeof(GDSObject).Assembly);
            var sample = SampleProject.Create(Path.GetFullPath(args.Length > 0 ? args[0] : "Sample"));
            Host.Get<IObjectManager8>().AddObject(sample.Handle, sample.ApplicationGuid, Guid.NewGuid(), new GDSObject(), "GDS", -1);
            Application.Run(new MainForm());
        }
    }
}
