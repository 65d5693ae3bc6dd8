/*
 * Grows the editor selection to the syntax element that encloses it. The command first checks that
 * the context is an editor selection. It then picks the first imported component whose CanExecute
 * accepts the file and applies the span that component returns. The component shown here handles
 * files whose language is neither C# nor VB.NET. It climbs the parent nodes of a syntax tree until
 * it finds a span larger than the selection, and otherwise keeps the selection as it was. Where
 * the selection sits in a region reported as XAML, it uses the file's XML tree instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.KeyBindings;

namespace Telerik.JustCode.CodeNavigation
{
    [Export(typeof(IEngineModule))]
    [Export(typeof(ICommandDefinition))]
    public class ExpandSelectionCommand : CommandModuleBase
    {
        public static readonly string Identifier = "ExpandSelection";

        /// <summary>
        /// Filled by MEF. Execute uses only the first component that accepts the file, so when
        /// several match, the enumeration order decides which one runs.
        /// </summary>
        [ImportMany]
        public IEnumerable<IExpandSelectionComponent> Components { get; set; }

        public override int VSCommandId
        {
            get { return 48; }
        }

        public override CommandKeyMappingWindowSection KeyMappingWindowSection
        {
            get { return CommandKeyMappingWindowSection.TextEditor; }
        }

        public override string CommandIdentifier
        {
            get { return Identifier; }
        }

        public override string Text
        {
            get { return "&Expand Selection"; }
        }

        public override string IconName
        {
            get { return "Global::expand-selection.png"; }
        }

        public override string Tooltip
        {
            get { return "Selects the outer code element from current selection."; }
        }

        public override IEnumerable<CommandMenuLocation> MenuLocations
        {
            get
            {
                return this.PlaceInCodeMenus(500, 300);
            }
        }

        /// <summary>
        /// Any profile without a case here yields no key binding at all.
        /// </summary>
        public override IEnumerable<KeyBinding> GetKeyBindings(KeyBindingProfile profile)
        {
            switch (profile)
            {
                case KeyBindingProfile.Default:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Control, KeyboardKey.W), null);
                    break;
                case KeyBindingProfile.VisualStudio:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Control | KeyboardModifierKeys.Alt, KeyboardKey.W), null);
                    break;
                case KeyBindingProfile.Emacs:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Control | KeyboardModifierKeys.Shift, KeyboardKey.Right), null);
                    break;
                case KeyBindingProfile.Eclipse:
                    yield return new KeyBinding(KeyBindingScope.TextEditor, new KeyCombination(KeyboardModifierKeys.Control, KeyboardKey.W), null);
                    break;
            }
        }

        /// <summary>
        /// Only checks that the context is an editor selection. It does not check whether any
        /// component accepts the file, so the command can be enabled and still do nothing.
        /// </summary>
        public override bool CanExecute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;

            if (!solutionModel.IsEditorSelection(context, out fileModel, out selection))
                return false;

            return true;
        }

        public override void Execute(SolutionModel solutionModel, SelectionContext context)
        {
            FileModel fileModel;
            CodeSpan selection;
            int offset;
            int length;

            if (!solutionModel.IsEditorSelection(context, out fileModel, out selection, out offset, out length))
                return;

            // When no component accepts the file, Select is not called and the editor selection
            // stays as it was.
            var component = this.Components.FirstOrDefault(c => c.CanExecute(fileModel));
            if (component != null)
            {
                var newSelection = component.ExpandSelection(fileModel, selection, offset, length);
                fileModel.Select(newSelection);
            }
        }
    }

    [Export(typeof(IExpandSelectionComponent))]
    public class ExpandSelectionComponent : IExpandSelectionComponent
    {
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public Model Model
        {
            get;
            set;
        }

        public bool CanExecute(FileModel fileModel)
        {
            // The language names are compared case-sensitively. Files named exactly C# or VB.NET
            // are left to other components.
            return !fileModel.FileLanguageName.Equals("C#") && !fileModel.FileLanguageName.Equals("VB.NET");
        }

        public CodeSpan ExpandSelection(FileModel fileModel, CodeSpan selection, int offset, int length)
        {
            // An inverted span is flipped so its start comes before its end. The fallback at the
            // end returns this flipped span as well.
            if (selection.IsInverted)
            {
                selection = selection.Invert();
            }

            var tree = GetSyntaxTreeForExpandSelection(fileModel.File(), selection);
            if (tree != null)
            {
                var node = tree.GetNodeAt(selection);
                if (node != Node.None)
                {
                    // Climbs while the node's span equals the selection or has no span, and stops
                    // at a node with no parent. For example, if the selection exactly covers a
                    // node's span, the loop moves up to the first ancestor whose span exists and
                    // differs.
                    for (CodeSpan codeSpan = tree.GetCodeSpan(node); (selection == codeSpan || !codeSpan.Exists) && tree.GetParentNode(node) != Node.None; codeSpan = tree.GetCodeSpan(node))
                    {
                        node = tree.GetParentNode(node);
                    }

                    // A node without a parent is never selected. If the climb ends there, or the
                    // span does not exist, the selection comes back unchanged.
                    if (tree.GetParentNode(node) != Node.None)
                    {
                        var newSelection = tree.GetCodeSpan(node);
                        if (newSelection.Exists)
                        {
                            return newSelection;
                        }
                    }
                }
            }

            return selection;
        }

        private SyntaxTree GetSyntaxTreeForExpandSelection(FileEntry file, CodeSpan currentSelection)
        {
            // The tree is looked up at the selection's start location only.
            var region = this.Model.trees.GetSyntaxTreeAt(file, currentSelection.StartLocation);

            // For a XAML region, the first tree among the file's trees whose language is XML is
            // used. If the file has none, the region tree itself is returned.
            if (region != null && region.GetLanguage().GetNameString() == "XAML")
            {
                var syntaxTrees = this.Model.trees.GetSyntaxTrees(file);

                foreach (var syntaxTree in syntaxTrees)
                {
                    if (syntaxTree.GetLanguage().GetNameString() == "XML")
                    {
                        return syntaxTree;
                    }
                }
            }

            return region;
        }
    }
}
