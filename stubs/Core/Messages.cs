// Stand-in for the host IDE's API: declared from the plug-in's calls.
namespace _3S.CoDeSys.Core.Messages
{
    using System;
    using System.Drawing;
    using _3S.CoDeSys.Core;

    public enum Severity
    {
        Text,
        Information,
        Warning,
        Error,
        Reference
    }

    /// <summary>A message in the message view; Position and PositionOffset locate it in an object.</summary>
    public interface IMessage
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        long Position { get; }

        short PositionOffset { get; }

        short Length { get; }

        string Text { get; }

        Severity Severity { get; }
    }

    public interface IMessageCategory
    {
        string Text { get; }

        Icon Icon { get; }
    }

    /// <summary>Keeps the messages of the message view, per category.</summary>
    public interface IMessageStorage
    {
        IMessageCategory[] Categories { get; }

        void AddMessage(IMessageCategory category, IMessage message);

        void ClearMessages(IMessageCategory category);
    }

    /// <summary>Message boxes; the key names the message, the arguments are logged with it.</summary>
    public interface IMessageServiceWithKeys
    {
        void Information(string stMessage, string stMessageKey, params object[] messageArguments);

        void Error(string stMessage, string stMessageKey, params object[] messageArguments);

        void ErrorWithDetails(string stMessage, EventHandler detailsHandler, EventArgs detailsArgs, string stMessageKey, params object[] messageArguments);

        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] messageArguments);
    }

    /// <summary>Message boxes without keys (the engine's message service).</summary>
    public interface IMessageService
    {
        void Error(string stMessage);

        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult);
    }
}
