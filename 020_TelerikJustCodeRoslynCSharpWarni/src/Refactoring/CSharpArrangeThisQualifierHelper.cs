using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Telerik.JustCode.Refactoring.Roslyn
{
    /// <summary>Finds and removes a this qualifier that the member access does not need.</summary>
    internal static class CSharpArrangeThisQualifierHelper
    {
        /// <summary>True for this.X where X alone, bound at the same place, means the same symbol.</summary>
        public static bool HasRedundantThisQualifier(MemberAccessExpressionSyntax memberAccess, SemanticModel model)
        {
            if (!memberAccess.Expression.IsKind(SyntaxKind.ThisExpression))
            {
                return false;
            }

            var symbol = model.GetSymbolInfo(memberAccess).Symbol;
            if (symbol == null)
            {
                return false;
            }

            // A method is bound through its call, so overloads resolve as they do with the qualifier.
            ExpressionSyntax original = memberAccess;
            ExpressionSyntax unqualified = memberAccess.Name.WithoutTrivia();
            var invocation = memberAccess.Parent as InvocationExpressionSyntax;
            if (invocation != null && invocation.Expression == memberAccess)
            {
                original = invocation;
                unqualified = invocation.WithExpression(unqualified);
            }

            var speculative = model.GetSpeculativeSymbolInfo(original.SpanStart, unqualified, SpeculativeBindingOption.BindAsExpression).Symbol;
            var expected = original == memberAccess ? symbol : model.GetSymbolInfo(original).Symbol;
            return speculative != null && speculative.Equals(expected);
        }

        public static ExpressionSyntax RemoveThisQualifier(MemberAccessExpressionSyntax memberAccess)
        {
            return memberAccess.Name.WithTriviaFrom(memberAccess);
        }
    }
}
