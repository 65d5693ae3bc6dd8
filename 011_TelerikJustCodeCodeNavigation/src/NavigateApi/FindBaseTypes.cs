/*
 * Declares the find-base-types contract and the engine command that dispatches to it. MEF supplies
 * the components. GetComponent is the one place that turns the selection context into an editor
 * selection and picks the first component whose CanFindBaseTypes accepts it; it returns null
 * otherwise. CanExecute is only a null test on that choice. Execute calls GetComponent again and
 * then reads the editor selection once more to get the arguments it passes on, so the selection is
 * resolved twice on each run.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;

namespace Telerik.JustCode.CodeNavigation.NavigateApi
{
    /// <summary>Finds and shows the base types of the type declared at the caret.</summary>
    public interface IFindBaseTypesComponent
    {
        bool CanFindBaseTypes(FileModel fileModel, CodeSpan selection, int position, int length);

        void FindBaseTypes(FileModel fileModel, CodeSpan selection, int position, int length);
    }

    /// <summary>The command of the up-arrow marker on types: the first component that can find the base types shows them.</summary>
    [Export(typeof(IEngineModule))]
    [Export(typeof(ICommandDefinition))]
    public class FindBaseTypesCommand : CommandModuleBase
    {
        public static readonly string Identifier = "FindBaseTypes";

        [ImportMany]
        public IEnumerable<IFindBaseTypesComponent> Components { get; set; }

        public override string CommandIdentifier
        {
            get { return Identifier; }
        }

        public override string Text
        {
            get { return "Find &Base Types..."; }
        }

        public override string IconName
        {
            get { return "Global::up-arrow.png"; }
        }

        public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            return this.GetComponent(solutionModel, context) != null;
        }

        public override void Execute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;
            int position;
            int length;
            var component = this.GetComponent(solutionModel, context);
            // GetComponent has already checked the editor selection, but its out values stay local
            // to it. The selection is read again here to get the arguments, and if this second
            // read fails, nothing runs.
            if (component != null && solutionModel.IsEditorSelection(context, out fileModel, out selection, out position, out length))
            {
                component.FindBaseTypes(fileModel, selection, position, length);
            }
        }

        private IFindBaseTypesComponent GetComponent(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;
            int position;
            int length;
            if (!solutionModel.IsEditorSelection(context, out fileModel, out selection, out position, out length))
            {
                return null;
            }

            // Returns null when no component accepts, which makes CanExecute return false;
            // otherwise returns the first component that accepts.
            return this.Components.FirstOrDefault(c => c.CanFindBaseTypes(fileModel, selection, position, length));
        }
    }
}
