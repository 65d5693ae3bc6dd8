using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Services;
using Telerik.JustCode.TypingAssistance;
using Telerik.JustCode.UserInterface.Commands;

namespace Telerik.JustCode
{
    /// <summary>
    /// The extension's commands in the IDE, registered in code (no command table): the engine's
    /// commands, the UI actions by name and the quick-fix menu groups, each under the command set
    /// below; and typed keys, which go to the typing assistant of the file's language first.
    /// </summary>
    public sealed partial class JustCodePackage
    {
        public static readonly Guid CommandSet = new Guid("0c5b7e3a-9d61-4f0e-8a2b-5e7d3c1f9a64");

        /// <summary>The first ids: engine commands, UI actions, then one block of ids a quick-fix group.</summary>
        public const int EngineCommandsId = 0x0100, UIActionsId = 0x0200, QuickFixGroupsId = 0x1000, QuickFixGroupSize = 0x100;

        private readonly HashSet<IVsTextView> filteredViews = new HashSet<IVsTextView>();
        private bool solutionCommandsRegistered;

        private OleMenuCommandService MenuCommands
        {
            get { return (OleMenuCommandService)this.GetService(typeof(IMenuCommandService)); }
        }

        /// <summary>Each engine command by its identifier; enabled when it can run on the current selection.</summary>
        private void RegisterEngineCommands()
        {
            var engine = this.startup.Engine == null ? null : this.startup.Engine.Engine;
            if (engine == null)
            {
                return;
            }

            int id = EngineCommandsId;
            foreach (var identifier in engine.Commands.Select(c => c.CommandIdentifier).ToList())
            {
                var command = new OleMenuCommand((sender, e) => engine.ExecuteCommand(identifier, this.ide.GetCurrentSelection()), new CommandID(CommandSet, id++));
                command.Text = identifier;
                command.BeforeQueryStatus += (sender, e) => command.Enabled = engine.CanExecuteCommand(identifier, this.ide.GetCurrentSelection());
                this.MenuCommands.AddCommand(command);
            }
        }

        /// <summary>The parts made once a solution is open: the UI actions (Format, Rename) and the quick-fix groups.</summary>
        private void RegisterSolutionCommands()
        {
            if (this.solutionCommandsRegistered || !this.startup.IsSolutionOpen)
            {
                return;
            }

            this.solutionCommandsRegistered = true;
            var container = this.startup.Container;
            int id = UIActionsId;
            foreach (var action in container.GetExports<IUIActionService, IUIActionServiceMetadata>())
            {
                var command = new OleMenuCommand((sender, e) => this.RunAction(action.Value), new CommandID(CommandSet, id++));
                command.Text = action.Metadata.Name;
                this.MenuCommands.AddCommand(command);
            }

            var aggregators = container.GetExportedValues<ICommandsAggregator>().ToList();
            var groups = container.GetExportedValues<JustCodeCommandGroupsSet>().SelectMany(set => set).ToList();
            for (int g = 0; g < groups.Count; g++)
            {
                var group = groups[g];
                int first = QuickFixGroupsId + g * QuickFixGroupSize;
                bool updates = g == 0;
                DynamicItemCommand command = null;
                command = new DynamicItemCommand(first, QuickFixGroupSize, (sender, e) =>
                {
                    var entry = GetEntry(group, command.Index);
                    command.MatchedCommandId = 0;
                    if (entry != null)
                    {
                        entry.Execute(JustCodeApplication.Instance.ServiceContainer);
                    }
                });
                command.BeforeQueryStatus += (sender, e) =>
                {
                    // The menu asks its first entry first: the groups are filled from the suggested actions at the caret then.
                    if (updates && command.MatchedCommandId == 0)
                    {
                        aggregators.Where(a => a.DependantMenu == group.DependantMenu).ToList().ForEach(a => a.UpdateCommands(JustCodeApplication.Instance.ServiceContainer));
                    }

                    var entry = GetEntry(group, command.Index);
                    command.Visible = command.Enabled = entry != null;
                    command.Text = entry == null ? string.Empty : entry.Text;
                    command.MatchedCommandId = 0;
                };
                this.MenuCommands.AddCommand(command);
            }
        }

        private static JustCodeCommand GetEntry(IJustCodeCommandGroup group, int index)
        {
            return (group.Commands ?? Enumerable.Empty<JustCodeCommand>()).Skip(index).FirstOrDefault();
        }

        private void RunAction(IUIActionService action)
        {
            FilePath file;
            CodeSpan span;
            int offset, length;
            if (this.ide.GetCurrentSelection().IsEditorSelection(out file, out span, out offset, out length))
            {
                action.Execute(new EditorSelection(file, offset, length));
            }
        }

        /// <summary>Puts the key handler in front of the editor's own in the view of the activated file, once a view.</summary>
        private void AddTypingFilter(FilePath file)
        {
            var view = this.ide.GetVsTextView(file);
            if (view == null || !this.filteredViews.Add(view))
            {
                return;
            }

            var filter = new TypingFilter(this);
            IOleCommandTarget next;
            if (ErrorHandler.Succeeded(view.AddCommandFilter(filter, out next)))
            {
                filter.Next = next;
            }
        }

        /// <summary>The typing assistant of the file's language, when assistance is on for it.</summary>
        private ITypingAssistant GetTypingAssistant(FilePath file)
        {
            if (this.startup.Container == null || file.IsNone)
            {
                return null;
            }

            var language = FileModel.GetLanguageName(file);
            var assistant = this.startup.Container.GetExportedValues<ITypingAssistant>().FirstOrDefault(a => a.LanguageName == language);
            return assistant != null && assistant.IsTypingAssistanceEnabled() ? assistant : null;
        }

        /// <summary>A menu command that answers a block of ids; the id asked about gives the entry's index.</summary>
        private sealed class DynamicItemCommand : OleMenuCommand
        {
            private readonly int first;
            private readonly int count;

            public DynamicItemCommand(int first, int count, EventHandler invoke)
                : base(invoke, new CommandID(CommandSet, first))
            {
                this.first = first;
                this.count = count;
            }

            public int Index
            {
                get { return this.MatchedCommandId == 0 ? 0 : this.MatchedCommandId - this.first; }
            }

            public override bool DynamicItemMatch(int cmdId)
            {
                bool matches = cmdId >= this.first && cmdId < this.first + this.count;
                this.MatchedCommandId = matches ? cmdId : 0;
                return matches;
            }
        }

        /// <summary>The editor's key commands of one view: a typed character or Backspace reaches the typing assistant before the editor.</summary>
        private sealed class TypingFilter : IOleCommandTarget
        {
            private readonly JustCodePackage package;

            public TypingFilter(JustCodePackage package)
            {
                this.package = package;
            }

            public IOleCommandTarget Next { get; set; }

            public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
            {
                return this.Next.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
            }

            public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
            {
                if (pguidCmdGroup == VSConstants.VSStd2K)
                {
                    var selection = this.package.ide.GetCurrentSelection();
                    FilePath file;
                    CodeSpan span;
                    int offset, length;
                    var assistant = selection.IsEditorSelection(out file, out span, out offset, out length) ? this.package.GetTypingAssistant(file) : null;
                    if (assistant != null && nCmdID == (uint)VSConstants.VSStd2KCmdID.TYPECHAR)
                    {
                        char key = (char)(ushort)Marshal.GetObjectForNativeVariant(pvaIn);
                        var handler = assistant.ShouldHandle(key) ? assistant.GetKeyHandler(key) : null;
                        if (handler != null && handler())
                        {
                            return VSConstants.S_OK;
                        }
                    }
                    else if (assistant != null && nCmdID == (uint)VSConstants.VSStd2KCmdID.BACKSPACE)
                    {
                        // The editor's own backspace runs after the assistant's: the assistant only removes a closer it added.
                        assistant.HandleBackspaceHit(span);
                    }
                }

                return this.Next.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
            }
        }
    }
}
