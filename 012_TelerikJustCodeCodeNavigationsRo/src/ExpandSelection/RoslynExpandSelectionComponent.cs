/*
 * Grows an editor selection in C# and VB.NET files to the nearest enclosing Roslyn syntax element.
 * ExpandSelection finds the token at the offset and, for a non-empty selection, climbs parent
 * nodes until one reaches beyond the selected span.
 */
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Telerik.JustCode.CodeNavigation;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using LanguageFrontendRoslyn = Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CodeNavigations.Roslyn.ExpandSelection
{
    [Export(typeof(IExpandSelectionComponent))]
    public class RoslynExpandSelectionComponent : IExpandSelectionComponent
    {
        [Import]
        public IRoslynService RoslynServie { get; set; }

        public bool CanExecute(FileModel fileModel)
        {
            // The language names are compared exactly and are case-sensitive.
            return fileModel.FileLanguageName.Equals("C#") || fileModel.FileLanguageName.Equals("VB.NET");
        }

        public CodeSpan ExpandSelection(FileModel fileModel, CodeSpan codeSpan, int offset, int length)
        {
            SyntaxTree tree = RoslynServie.GetSyntaxTree(fileModel);
            if (tree == null)
                return CodeSpan.None;

            SyntaxToken currentToken = tree.GetRoot().FindToken(offset);
            // An empty selection (a bare caret) expands to just the token under it.
            if (length == 0)
                return currentToken.GetLocation().ToCodeSpan();

            TextSpan currentSpan = new TextSpan(offset, length);
            Location result = currentToken.GetLocation();
            SyntaxNodeOrToken current = currentToken;
            // Contains also accepts equal spans, so a node that exactly matches the selection is
            // passed over. For example, selecting exactly the three characters of an identifier
            // moves up to the identifier's parent. At the root the loop stops and returns the
            // root's span.
            while (current.Parent != null && currentSpan.Contains(result.SourceSpan))
            {
                current = current.Parent;
                result = current.GetLocation();
            }
            return result.ToCodeSpan();
        }
    }
}
