// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Engine
{
    using System;
    using _3S.CoDeSys.Core.Views;

    /// <summary>The main window (Engine.Frame).</summary>
    public interface IFrame
    {
        /// <summary>Raised before a view opens.</summary>
        event EventHandler<ViewCancelEventArgs> ViewOpening;
    }
}
