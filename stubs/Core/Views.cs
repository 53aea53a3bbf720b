// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Views
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.OnlineUI;

    [Flags]
    public enum DockingPosition
    {
        Float = 1
    }

    /// <summary>A window shown by the frame.</summary>
    public interface IView
    {
        Control Control { get; }

        Control[] Panes { get; }

        string Caption { get; }

        string Description { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        DockingPosition DefaultDockingPosition { get; }

        DockingPosition PossibleDockingPositions { get; }

        bool CanExecuteStandardCommand(Guid commandGuid);

        void ExecuteStandardCommand(Guid commandGuid);
    }

    /// <summary>Edits one project object.</summary>
    public interface IEditor
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        void SetObject(int nProjectHandle, Guid objectGuid);

        IMetaObject GetObjectToRead();

        IMetaObject GetObjectToModify();

        void Reload();

        void Save(bool bCommit);
    }

    /// <summary>A view showing an editor.</summary>
    public interface IEditorView : IView
    {
        IEditor Editor { get; }

        void Mark(long nPosition, int nLength, object tag);

        void UnmarkAll(object tag);

        void Select(long nPosition, int nLength);

        void GetSelection(out long nPosition, out int nLength);

        int ComparePositions(long nPosition1, long nPosition2);
    }

    /// <summary>Creates the editor views for the object types it accepts.</summary>
    public interface IModelessEditorViewFactory
    {
        string Name { get; }

        string Description { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);

        IEditorView Create();
    }

    /// <summary>A view that shows online values of an application.</summary>
    public interface IHasOnlineMode
    {
        OnlineState OnlineState { get; set; }

        bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState);
    }

    public class ViewCancelEventArgs : EventArgs
    {
        public ViewCancelEventArgs(IView view)
        {
            View = view;
        }

        public IView View { get; private set; }
    }
}
