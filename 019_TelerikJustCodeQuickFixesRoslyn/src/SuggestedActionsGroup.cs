/*
 * Holds the menu commands built from one suggested action set for a dynamic menu, placed at the
 * group's priority. Update refills a pooled command collection, wrapping actions that have nested
 * sets in SuggestedActionsSetHolderCommand and the rest in SuggestedActionHolderCommand. Disable
 * disposes those commands and returns the collection to the pool.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using Telerik.JustCode.Common;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    using System;

    internal class SuggestedActionsGroup : IJustCodeCommandGroup
    {
        private readonly int priority;

        private readonly DynamicMenu visualAidMenu;

        private readonly object instanceLock = new object();

        private JustCodeCommandCollection commands;
        public SuggestedActionsGroup(DynamicMenu visualAidMenu, int groupPriority)
        {
            this.priority = groupPriority;
            this.visualAidMenu = visualAidMenu;
        }

        public IEnumerable<JustCodeCommand> Commands
        {
            get
            {
                return this.commands;
            }
        }

        public DynamicMenu DependantMenu
        {
            get
            {
                return this.visualAidMenu;
            }
        }

        public DynamicMenuEntryLocation DynamicMenuEntryLocation
        {
            get
            {
                // The group priority is the first coordinate, and the second is fixed at 1.
                return new DynamicMenuEntryLocation(this.priority, 1);
            }
        }

        public bool ShouldShowVisalAidTag
        {
            get
            {
                return true;
            }
        }

        public void Update(SuggestedActionSet suggestedActionSet)
        {
            lock (this.instanceLock)
            {
                // The collection is taken from the pool on first use, and otherwise cleared and
                // reused.
                if (this.commands == null)
                {
                    this.commands = JustCodeCommandCollectionPool.Acquire();
                }
                else
                {
                    this.commands.Clear();
                }
            }

            // Null actions are skipped; an action whose wrapping throws is logged silently and
            // left out, while the remaining actions are still added.
            foreach (var action in suggestedActionSet.Actions.Where(a => a != null))
            {
                try
                {
                    if (action.HasActionSets)
                    {
                        this.commands.Add(new SuggestedActionsSetHolderCommand(action));
                    }
                    else
                    {
                        this.commands.Add(new SuggestedActionHolderCommand(action));
                    }
                }
                catch (Exception ex) // not breaking changes - we can't handle all cases
                {
                    Logger.LogSilently(ex);
                }
            }
        }

        public void Disable()
        {
            lock (this.instanceLock)
            {
                if (this.commands != null)
                {
                    // Each command is cast to IDisposable, so a command that does not implement it
                    // makes the cast throw.
                    foreach (IDisposable command in this.commands)
                    {
                        command.Dispose();
                    }

                    // Passed by ref so the pool can act on the field itself.
                    JustCodeCommandCollectionPool.Release(ref this.commands);
                }
            }
        }
    }
}
