// Stand-in for NI's Shell platform: commands, the menu paths they stand under, and the context that collects them.
using System;
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Shell;

namespace NationalInstruments.Shell
{
    public interface ICommandParameter
    {
    }

    public sealed class DocumentEditSite
    {
    }

    public interface ICommandEx
    {
        string LabelTitle { get; }

        string UniqueId { get; }

        ICommandEx MenuParent { get; }
    }

    public class ShellCommand : ICommandEx
    {
        public string LabelTitle { get; set; }

        public string UniqueId { get; set; }

        public ICommandEx MenuParent { get; set; }
    }

    public sealed class ShellRelayCommand : ShellCommand
    {
        private readonly Action<ICommandParameter, ICompositionHost, DocumentEditSite> handler;

        public ShellRelayCommand(Action<ICommandParameter, ICompositionHost, DocumentEditSite> handler)
        {
            this.handler = handler;
        }

        internal void Execute(ICompositionHost host) => this.handler(null, host, null);
    }

    public sealed class ShellCommandInstance
    {
        public ShellCommandInstance(ICommandEx command)
        {
            this.Command = command;
            this.MenuParent = command.MenuParent;
        }

        public ICommandEx Command { get; }

        public double Weight { get; set; }

        public ICommandEx MenuParent { get; set; }
    }

    public interface ICommandPresentationContext
    {
        void Add(ShellCommandInstance commandInstance);
    }

    internal sealed class CommandPresentationContext : ICommandPresentationContext
    {
        public List<ShellCommandInstance> Instances { get; } = new List<ShellCommandInstance>();

        public void Add(ShellCommandInstance commandInstance) => this.Instances.Add(commandInstance);
    }

    public static class CommandHelpers
    {
        public static readonly ICommandEx SeparatorItem = new ShellCommand();
    }

    public static class MenuPathCommands
    {
        public static readonly ICommandEx HelpMenu = new ShellCommand { LabelTitle = "_Help" };
        public static readonly ICommandEx FileNewMenu = new ShellCommand { LabelTitle = "_New" };
        public static readonly ICommandEx DataMenu = new ShellCommand();
        public static readonly ICommandEx EditMenu = new ShellCommand();
        public static readonly ICommandEx RunMenu = new ShellCommand();
        public static readonly ICommandEx ViewMenu = new ShellCommand();
    }

    public static class ShellCommands
    {
        public static readonly ICommandEx Print = new ShellCommand();
        public static readonly ICommandEx ShowExamplesCommand = new ShellCommand();
    }

    public static class DocumentCommands
    {
        public static readonly ICommandEx Undo = new ShellCommand();
        public static readonly ICommandEx Redo = new ShellCommand();
    }
}

namespace NationalInstruments.ContextualHelp
{
    public static class HelpCommonHelpers
    {
        public static readonly ICommandEx ContextHelpNoToggleApplicationCommand = new ShellCommand();
        public static readonly ICommandEx ContextHelpToggleCommand = new ShellCommand();
        public static readonly ICommandEx ToggleOverlayHelpCommand = new ShellCommand();
        public static readonly ICommandEx ReferenceHelpMenuCommand = new ShellCommand();
    }
}

namespace NationalInstruments.DataManagement.Design
{
    public static class DocumentCustomCommandContentProvider
    {
        public static readonly ICommandEx ImportDataMenuCommand = new ShellCommand();
    }
}
