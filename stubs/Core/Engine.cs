// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core
{
    using System;
    using System.Drawing;
    using _3S.CoDeSys.Core.Messages;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Engine;

    public interface IEngine8
    {
        IProjectManager Projects { get; }

        IMessageService MessageService { get; }

        ICommandManager3 CommandManager { get; }

        /// <summary>The main window; null while there is no user interface.</summary>
        IFrame Frame { get; }

        IResourceManager ResourceManager { get; }

        ITemporaryFileService TemporaryFileService { get; }

        /// <summary>Raised once the user interface is up.</summary>
        event Action UIReady;

        IProgressCallback StartLengthyOperation();
    }

    /// <summary>The open projects (Engine.Projects).</summary>
    public interface IProjectManager
    {
        /// <summary>The project being edited; null when none is open.</summary>
        IProject PrimaryProject { get; }

        IProject[] Projects { get; }
    }

    public interface IProject
    {
        int Handle { get; }

        string Id { get; }

        /// <summary>Full path of the project file.</summary>
        string Path { get; }

        Guid ActiveApplication { get; }

        /// <summary>Nodes selected in the project tree.</summary>
        ISVNode[] SelectedSVNodes { get; }
    }

    public interface ICommandManager3
    {
        void ExecuteCommand(Guid commandGuid, string[] arguments);
    }

    /// <summary>Progress display of a lengthy operation (Engine.StartLengthyOperation).</summary>
    public interface IProgressCallback
    {
        bool Abortable { get; set; }

        /// <summary>True once the user asked to abort.</summary>
        bool Aborting { get; }

        void NextTask(string stTaskName, int nTotalUnits, string stUnitName);

        /// <summary>Reports nUnitsDone more units of the current task.</summary>
        void TaskProgress(string stText, int nUnitsDone);

        void Finish();
    }

    public interface ITemporaryFileService
    {
        /// <summary>Creates a new temporary folder and returns its path.</summary>
        string GetTempFolder(string stName);

        /// <summary>Returns the path of a new temporary file named after stName with stExtension.</summary>
        string GetTempFile(string stName, string stExtension);
    }

    public interface IResourceManager
    {
        Icon GetIcon(Type type, string stResourceName);
    }

    public interface IWinFormWrapper
    {
    }

    public enum PromptChoice
    {
        YesNo
    }

    public enum PromptResult
    {
        Yes,
        No
    }
}
