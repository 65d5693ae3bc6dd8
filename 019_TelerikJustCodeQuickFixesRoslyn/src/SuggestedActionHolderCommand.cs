/*
 * Wraps one editor suggested action as a command. Its display text serves as both identifier and
 * text, executing the command invokes the action without cancellation, and disposing the command
 * disposes the action once.
 */
using System;
using Telerik.JustCode.Services;
using Microsoft.VisualStudio.Language.Intellisense;
using System.Threading;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    internal sealed class SuggestedActionHolderCommand : JustCodeCommand, IDisposable
    {
        private ISuggestedAction suggestedAction;

        public SuggestedActionHolderCommand(ISuggestedAction suggestedAction)
        {
            this.suggestedAction = suggestedAction;
        }

        public override string Identifier
        {
            get
            {
                return this.suggestedAction.DisplayText;
            }
        }

        public override string Text
        {
            get
            {
                return this.suggestedAction.DisplayText;
            }
        }

        public override bool IsVSCommand
        {
            get
            {
                return false;
            }
        }

        protected override void OnExecute(IJustCodeServiceContainer serviceContainer)
        {
            this.suggestedAction.Invoke(CancellationToken.None);
        }

        private bool isDisposed = false;
        private readonly object disposeLock = new object();
        public void Dispose()
        {
            // Under the lock, only the first call disposes the action and later calls do nothing.
            // Afterwards the reference is null, so Identifier, Text or OnExecute would throw
            // NullReferenceException.
            lock(this.disposeLock)
            {
                if (!isDisposed)
                {
                    this.suggestedAction.Dispose();
                    this.suggestedAction = null;
                    isDisposed = true;
                }
            }
        }
    }
}
