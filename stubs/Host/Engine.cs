// Stand-in for the host IDE's API: declared from the plug-in's calls.
// The engine: projects, the main window once the example has one, commands, temp files and progress printed to the console.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Commands;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.ComponentModel;
    using _3S.CoDeSys.Core.Messages;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Views;
    using _3S.CoDeSys.Engine;

    public class Project : IProject
    {
        public int Handle { get; internal set; }

        public string Id { get; internal set; }

        public string Path { get; internal set; }

        public Guid ActiveApplication { get; set; }

        public ISVNode[] SelectedSVNodes { get; set; } = new ISVNode[0];
    }

    public class Engine : IEngine8, IProjectManager
    {
        private readonly List<IProject> _projects = new List<IProject>();

        public event Action UIReady;

        public IProjectManager Projects
        {
            get { return this; }
        }

        public IProject PrimaryProject { get; private set; }

        IProject[] IProjectManager.Projects
        {
            get { return _projects.ToArray(); }
        }

        public IMessageService MessageService
        {
            get { return Host.Get<MessageService>(); }
        }

        public ICommandManager3 CommandManager
        {
            get { return Host.Get<CommandManager>(); }
        }

        public IFrame Frame { get; private set; }

        public IResourceManager ResourceManager
        {
            get { return Host.Get<ResourceManager>(); }
        }

        public ITemporaryFileService TemporaryFileService
        {
            get { return Host.Get<TemporaryFileService>(); }
        }

        /// <summary>Opens a new empty project at the path; it becomes the primary project.</summary>
        public Project CreateProject(string stPath)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(stPath));
            var project = new Project { Handle = _projects.Count + 1, Id = Guid.NewGuid().ToString(), Path = stPath };
            _projects.Add(project);
            PrimaryProject = project;
            return project;
        }

        public void SaveProject()
        {
            // Saving writes no project file in this stub, whereas the host stores the project to
            // its file. Here it only prints the path and calls the object manager's
            // RaiseProjectSaved.
            Console.WriteLine("Project saved: " + PrimaryProject.Path);
            ((ObjectManager)Host.Get<IObjectManager8>()).RaiseProjectSaved();
        }

        /// <summary>Called by the example once its main window is up: the frame exists from now on.</summary>
        public void StartUI(Form form)
        {
            Frame = new Frame(form);
            UIReady?.Invoke();
        }

        public IProgressCallback StartLengthyOperation()
        {
            return new ProgressCallback();
        }
    }

    public class Frame : IFrame, IWinFormWrapper
    {
        internal Frame(Form form)
        {
            Form = form;
        }

        public event EventHandler<ViewCancelEventArgs> ViewOpening;

        public Form Form { get; private set; }

        /// <summary>The view opened last; its editor is reloaded when another party stores its object.</summary>
        internal IView View { get; private set; }

        /// <summary>Announces a view that the example is about to show.</summary>
        public void OpenView(IView view)
        {
            View = view;
            ViewOpening?.Invoke(this, new ViewCancelEventArgs(view));
        }
    }

    public class FrameFormProxy : IWinFormWrapperProxy
    {
        public IWinFormWrapper FrameForm
        {
            get { return (IWinFormWrapper)Host.Get<Engine>().Frame; }
        }
    }

    public class ProgressCallback : IProgressCallback
    {
        private string _stTask;
        private int _nTotal;
        private int _nDone;
        private string _stUnit;

        public bool Abortable { get; set; }

        /// <summary>
        /// Aborting is fixed at false in this stub, so an operation that polls it runs to its end
        /// even when Abortable is set. The host's callback turns true once the user cancels an
        /// abortable operation.
        /// </summary>
        public bool Aborting
        {
            get { return false; }
        }

        public void NextTask(string stTaskName, int nTotalUnits, string stUnitName)
        {
            _stTask = stTaskName;
            _nTotal = nTotalUnits;
            _stUnit = stUnitName;
            _nDone = 0;
            Console.WriteLine("Progress: " + stTaskName);
        }

        public void TaskProgress(string stText, int nUnitsDone)
        {
            _nDone += nUnitsDone;
            Console.WriteLine("Progress: {0} {1} {2}/{3}{4}", _stTask, stText, _nDone, _nTotal, _stUnit);
        }

        public void Finish()
        {
            Console.WriteLine("Progress: " + _stTask + " finished");
        }
    }

    public class TemporaryFileService : ITemporaryFileService
    {
        private static string Root
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "HostStandIn")).FullName; }
        }

        public string GetTempFolder(string stName)
        {
            return Directory.CreateDirectory(Path.Combine(Root, stName)).FullName;
        }

        public string GetTempFile(string stName, string stExtension)
        {
            return Path.Combine(GetTempFolder(Guid.NewGuid().ToString()), stName + stExtension);
        }
    }

    public class ResourceManager : IResourceManager
    {
        /// <summary>The icon embedded in the type's assembly under the name; the application icon when there is none.</summary>
        public Icon GetIcon(Type type, string stResourceName)
        {
            Stream stream = type.Assembly.GetManifestResourceStream(stResourceName);
            return stream == null ? SystemIcons.Application : new Icon(stream);
        }
    }

    public class CommandManager : ICommandManager3
    {
        private static readonly Guid s_buildCommand = new Guid("{A0DA4287-64ED-459E-81F0-98AB3667A58F}");

        /// <summary>Runs the host's build command or a plug-in command registered under the GUID.</summary>
        public void ExecuteCommand(Guid commandGuid, string[] arguments)
        {
            if (commandGuid == s_buildCommand)
            {
                ((LanguageModelManager)Host.Get<ILanguageModelManager30>()).Compile(Host.Get<Engine>().PrimaryProject.ActiveApplication);
                return;
            }
            var command = Host.CreateByTypeGuid(commandGuid) as IStandardCommand;
            if (command == null)
            {
                Console.WriteLine("Command not available: " + commandGuid);
                return;
            }
            command.ExecuteBatch(arguments);
        }
    }
}
