[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VeldaTra.Tests
{
    using System;
    using System.IO;
    using HostStandIn;

    /// <summary>Loads the plug-in into the host stand-in once and opens a fresh sample project.</summary>
    internal static class TestHost
    {
        public static SampleProject NewProject()
        {
            Host.LoadPlugIn(typeof(Manager).Assembly);
            return SampleProject.Create(Path.Combine(Path.GetTempPath(), "VeldaTraTests", Guid.NewGuid().ToString("N")));
        }
    }
}
