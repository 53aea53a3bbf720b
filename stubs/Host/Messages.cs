// Stand-in for the host IDE's API: declared from the plug-in's calls.
// Message boxes and the message view: printed to the console and kept; boxes are shown once the example has a window.
namespace HostStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Messages;

    /// <summary>
    /// Without a window no box is shown: messages reach only the console and Shown, and a prompt
    /// returns NextPromptAnswer or the given default, where the host asks the user in a dialog.
    /// </summary>
    public class MessageService : IMessageServiceWithKeys, IMessageService
    {
        /// <summary>Every text shown, e.g. "Error: ...".</summary>
        public List<string> Shown { get; } = new List<string>();

        /// <summary>Answer of the next prompt; the prompt's default when null.</summary>
        public PromptResult? NextPromptAnswer { get; set; }

        private static Form Form
        {
            get { return (Host.Get<Engine>().Frame as Frame)?.Form; }
        }

        private void Show(string stKind, string stMessage)
        {
            Shown.Add(stKind + ": " + stMessage);
            Console.WriteLine(stKind + ": " + stMessage);
        }

        public void Information(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            Show("Information", stMessage);
            if (Form != null)
            {
                MessageBox.Show(Form, stMessage, Form.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        public void Error(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            Error(stMessage);
        }

        public void Error(string stMessage)
        {
            Show("Error", stMessage);
            if (Form != null)
            {
                MessageBox.Show(Form, stMessage, Form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>With a window, "Show details?" calls the details handler.</summary>
        public void ErrorWithDetails(string stMessage, EventHandler detailsHandler, EventArgs detailsArgs, string stMessageKey, params object[] messageArguments)
        {
            Show("Error", stMessage);
            if (Form != null && MessageBox.Show(Form, stMessage + "\n\nShow details?", Form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
            {
                detailsHandler(this, detailsArgs);
            }
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] messageArguments)
        {
            return Prompt(stMessage, choice, defaultResult);
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult)
        {
            Show("Prompt", stMessage);
            PromptResult result = NextPromptAnswer ?? defaultResult;
            if (NextPromptAnswer == null && Form != null)
            {
                // Only Yes and No are offered, whatever the PromptChoice asks for, unlike the
                // host, whose buttons follow the choice.
                result = MessageBox.Show(Form, stMessage, Form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes ? PromptResult.Yes : PromptResult.No;
            }
            NextPromptAnswer = null;
            Console.WriteLine("Answer: " + result);
            return result;
        }
    }

    /// <summary>The host's build messages (compile errors and warnings).</summary>
    [TypeGuid("{97F48D64-A2A3-4856-B640-75C046E37EA9}")]
    public class BuildMessageCategory : IMessageCategory
    {
        public string Text
        {
            get { return "Build"; }
        }

        public Icon Icon
        {
            get { return null; }
        }
    }

    public class MessageStorage : IMessageStorage
    {
        private readonly Dictionary<Type, List<IMessage>> _messages = new Dictionary<Type, List<IMessage>>();

        public IMessageCategory[] Categories
        {
            get { return Host.GetAll<IMessageCategory>().ToArray(); }
        }

        /// <summary>The messages kept in the category (categories are told apart by their class).</summary>
        public IMessage[] GetMessages(IMessageCategory category)
        {
            return _messages.TryGetValue(category.GetType(), out List<IMessage> messages) ? messages.ToArray() : new IMessage[0];
        }

        public void AddMessage(IMessageCategory category, IMessage message)
        {
            if (!_messages.ContainsKey(category.GetType()))
            {
                _messages[category.GetType()] = new List<IMessage>();
            }
            _messages[category.GetType()].Add(message);
            Console.WriteLine("[{0}] {1}: {2}", category.Text, message.Severity, message.Text);
        }

        public void ClearMessages(IMessageCategory category)
        {
            _messages.Remove(category.GetType());
        }
    }
}
