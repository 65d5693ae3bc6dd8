/*
 * Declares the go-to-implementation contract and the engine command that hands the work to it. MEF
 * fills the command's components. CanExecute and Execute both first require the selection context
 * to be an editor selection, then ask each component whether it accepts that file, span, position
 * and length. CanExecute only reports whether any component accepts. Execute resolves the
 * selection again and repeats the check before running the first accepting component, so a
 * component's Can method is asked again on each run.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;

namespace Telerik.JustCode.CodeNavigation.GotoImplementation
{
    /// <summary>Finds the implementations of the member at the caret and takes the user to them.</summary>
    public interface IGoToImplementationComponent
    {
        bool CanGoToImplementation(FileModel fileModel, CodeSpan selection, int position, int length);

        void GoToImplementation(FileModel fileModel, CodeSpan selection, int position, int length);
    }

    /// <summary>Runs the first component that can go to the implementation of the member at the caret.</summary>
    [Export(typeof(IEngineModule))]
    [Export(typeof(ICommandDefinition))]
    public class GoToImplementationCommand : CommandModuleBase
    {
        public static readonly string Identifier = "GoToImplementation";

        /// <summary>
        /// MEF fills this with every exported component. The command sets no order of its own, so
        /// when several components accept, the order of this sequence decides which one runs.
        /// </summary>
        [ImportMany]
        public IEnumerable<IGoToImplementationComponent> Components { get; set; }

        public override string CommandIdentifier
        {
            get { return Identifier; }
        }

        public override string Text
        {
            get { return "Go to &Implementation"; }
        }

        public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;
            int position;
            int length;
            // The && short-circuits: when the context is not an editor selection, the out values
            // are not used and no component is asked.
            return solutionModel.IsEditorSelection(context, out fileModel, out selection, out position, out length)
                && this.Components.Any(c => c.CanGoToImplementation(fileModel, selection, position, length));
        }

        public override void Execute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;
            int position;
            int length;
            if (!solutionModel.IsEditorSelection(context, out fileModel, out selection, out position, out length))
            {
                return;
            }

            // FirstOrDefault stops at the first component that accepts. It yields null when none
            // does, and then Execute does nothing.
            var component = this.Components.FirstOrDefault(c => c.CanGoToImplementation(fileModel, selection, position, length));
            if (component != null)
            {
                component.GoToImplementation(fileModel, selection, position, length);
            }
        }
    }
}
