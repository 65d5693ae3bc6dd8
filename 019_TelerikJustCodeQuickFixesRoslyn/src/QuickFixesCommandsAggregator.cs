/*
 * Keeps a fixed pool of suggested-action groups, created once in the static constructor and
 * exported through MEF both as a command groups set and via a singleton aggregator. UpdateCommands
 * pulls the current action sets from the quick fixes service, hands set i to group i and disables
 * every group left over, so the groups mirror the service's list by position.
 */
namespace Telerik.JustCode.QuickFixes.Roslyn
{
    using Telerik.JustCode.UserInterface.Commands;
    using Telerik.JustCode.Services;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using QuickFixesUI;
    using Microsoft.VisualStudio.Language.Intellisense;

    class QuickFixesCommandsAggregator : ICommandsAggregator
    {
        /// <summary>
        /// Caps the pool size; action sets past this count are never shown.
        /// </summary>
        const int MaxGroupsCount = 25;

        static QuickFixesCommandsAggregator instance;

        #region Exported groups set

        [Export(typeof(JustCodeCommandGroupsSet))]
        public static JustCodeCommandGroupsSet ExportedGroups
        {
            get;
            private set;
        }

        static List<SuggestedActionsGroup> commandsGroups = new List<SuggestedActionsGroup>();

        /// <summary>
        /// Each group gets the shared visual aid menu and its own index, and the same object goes
        /// into both collections.
        /// </summary>
        static QuickFixesCommandsAggregator()
        {
            ExportedGroups = new JustCodeCommandGroupsSet();

            for (int i = 0; i < MaxGroupsCount; i++)
            {
                var exportedGroup = new SuggestedActionsGroup(QuickFixesVisualAidMenu.Instance, i);
                commandsGroups.Add(exportedGroup);
                ExportedGroups.Add(exportedGroup);
            }
        }

        #endregion

        private QuickFixesCommandsAggregator()
        {
        }

        [Export(typeof(ICommandsAggregator))]
        public static ICommandsAggregator Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new QuickFixesCommandsAggregator();
                }

                return instance;
            }
        }

        public DynamicMenu DependantMenu
        {
            get { return QuickFixesVisualAidMenu.Instance; }
        }

        public void UpdateCommands(IJustCodeServiceContainer serviceContainer)
        {
            IQuickFixesService service = serviceContainer.GetService<IQuickFixesService>();
            SuggestedActionSet[] actionSets = service.GetSuggestedActionSets();
            // With no sets, all pooled groups are disabled rather than left showing stale actions.
            if (actionSets == null || actionSets.Length == 0)
            {
                commandsGroups.ForEach(group => group.Disable());
                return;
            }

            for (int i = 0; i < actionSets.Length && i < MaxGroupsCount; i++)
            {
                commandsGroups[i].Update(actionSets[i]);
            }

            // With 3 sets, groups 0 to 2 were updated and groups 3 to 24 are disabled here; with
            // 25 or more sets this loop does not run.
            for (int i = actionSets.Length; i < MaxGroupsCount; i++)
            {
                commandsGroups[i].Disable();
            }
        }
    }
}
