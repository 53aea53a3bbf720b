// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Commands
{
    using System;
    using System.Drawing;

    /// <summary>A group of commands (menu category).</summary>
    public interface ICommandCategory
    {
        string Text { get; }

        string Description { get; }
    }

    /// <summary>A menu command; BatchCommand names it for scripted execution.</summary>
    public interface IStandardCommand
    {
        Guid Category { get; }

        string Name { get; }

        string Description { get; }

        string ToolTipText { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        bool Enabled { get; }

        string[] BatchCommand { get; }

        void AddedToUI();

        void RemovedFromUI();

        string[] CreateBatchArguments();

        void ExecuteBatch(string[] arguments);

        bool IsVisible(bool bContextMenu);
    }
}
