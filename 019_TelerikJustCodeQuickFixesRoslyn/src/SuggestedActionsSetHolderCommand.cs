/*
 * Wraps a suggested action that has nested action sets as a menu command whose child commands are
 * loaded on demand. GetCommandsAsync fetches the nested sets once, flattens their actions into
 * SuggestedActionHolderCommand entries and caches the pooled collection. Dispose disposes the
 * action and hands any cached collection back to the pool. A shared lock keeps storing and
 * releasing the collection from overlapping.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio.Language.Intellisense;

using Telerik.JustCode.Common;
using Telerik.JustCode.UserInterface.Commands;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    internal class SuggestedActionsSetHolderCommand : JustCodeCommand, ICommandsCollectionHolder, IDisposable
    {
        private readonly object disposeLock = new object();

        private bool isDisposed;

        private ISuggestedAction action;

        private JustCodeCommandCollection commands;
        public SuggestedActionsSetHolderCommand(ISuggestedAction action)
        {
            this.action = action;
        }

        public override string Identifier
        {
            get
            {
                return this.action.DisplayText;
            }
        }

        public override string Text
        {
            get
            {
                return this.action.DisplayText;
            }
        }

        public override bool IsVSCommand
        {
            get
            {
                return false;
            }
        }

        public bool IsExecutable
        {
            get
            {
                // Only actions that implement ISuggestedActionWithFlavors are reported as
                // executable.
                return this.action is ISuggestedActionWithFlavors;
            }
        }

        protected override void OnExecute(IJustCodeServiceContainer serviceContainer)
        {
            this.action.Invoke(CancellationToken.None);
        }

        public void Dispose()
        {
            lock (this.disposeLock)
            {
                if (this.isDisposed)
                {
                    // A second Dispose throws ObjectDisposedException rather than being ignored.
                    throw new ObjectDisposedException("SuggestedActionsSetHolderCommand");
                }

                this.action.Dispose();
                this.action = null;

                if (this.commands != null)
                {
                    JustCodeCommandCollectionPool.Release(ref this.commands);
                }

                this.isDisposed = true;
            }
        }

        public async Task<JustCodeCommandCollection> GetCommandsAsync(CancellationToken cancellationToken)
        {
            if (this.commands != null)
            {
                return this.commands;
            }

            var newCommands = JustCodeCommandCollectionPool.Acquire();
            var actions = await this.action.GetActionSetsAsync(cancellationToken).ConfigureAwait(true);

            // Actions from all nested sets are flattened into one list, so two sets of 2 and 3
            // actions give 5 commands; cancellation is checked before each one is added.
            foreach (var nestedAction in actions.SelectMany(@set => @set.Actions))
            {
                cancellationToken.ThrowIfCancellationRequested();
                newCommands.Add(new SuggestedActionHolderCommand(nestedAction));
            }

            lock (this.disposeLock)
            {
                // The new collection is stored only if the command was not disposed during the
                // await and no concurrent call stored one first; in either of those cases the
                // value already in the field is returned instead.
                if (!this.isDisposed && this.commands == null)
                {
                    this.commands = newCommands;
                }
            }

            return this.commands;
        }
    }
}
