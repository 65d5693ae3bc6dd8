/*
 * Walks a C# syntax tree once and fills two lists. The first holds spans for identifiers at
 * declaration sites, whose color kind is known from syntax alone. The second holds identifier
 * tokens at use sites, which the caller must resolve against a semantic model. Walkers are pooled:
 * Acquire hands out an empty walker bound to the caller's cancellation token, the caller walks a
 * tree and reads both lists, then Dispose returns the walker to a shared stack of at most ten.
 * Results must be copied before Dispose, because Release clears the same lists the properties
 * expose.
 */
using System;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Telerik.JustCode.CommonLanguageModel.Data;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    public class CSharpColorizationWalker : CSharpSyntaxWalker, IDisposable
    {
        #region fields

        /// <summary>
        /// Pool cap; once ten walkers are stored, a released walker is not kept and is left to the
        /// garbage collector.
        /// </summary>
        private const int MaxWalkers = 10;
        /// <summary>
        /// Guards the shared stack, since Acquire and Release may be called from several threads at
        /// once.
        /// </summary>
        private static readonly object staticLock = new object();
        private static readonly Stack<CSharpColorizationWalker> walkers = new Stack<CSharpColorizationWalker>();

        /// <summary>
        /// Declaration-site spans, each with the kind chosen by the visiting method; emptied on
        /// Release.
        /// </summary>
        private readonly List<ColorizedSpan> colorizedSpans = new List<ColorizedSpan>();
        /// <summary>
        /// Use-site identifier tokens whose kind is only known after symbol resolution; emptied on
        /// Release.
        /// </summary>
        private readonly List<SyntaxToken> identifiersToEvaluate = new List<SyntaxToken>();

        #endregion

        /// <summary>
        /// Returns the live list, not a copy, so anything enumerated after Release sees an emptied
        /// or reused list.
        /// </summary>
        public IEnumerable<ColorizedSpan> ColorizedSpans
        {
            get
            {
                return this.colorizedSpans;
            }
        }

        public IEnumerable<SyntaxToken> IdentifiersToEvaluate
        {
            get
            {
                return this.identifiersToEvaluate;
            }
        }

        /// <summary>
        /// The private setter lets Acquire rebind a pooled walker to a new caller's token.
        /// </summary>
        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// Node depth makes the walker descend through nodes only, not tokens or trivia, so
        /// identifiers are collected from the node overrides below.
        /// </summary>
        public CSharpColorizationWalker(CancellationToken cancellationToken)
            : base(SyntaxWalkerDepth.Node)
        {
            this.CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Pops a pooled walker under the lock, or builds a new one outside the lock when the pool
        /// is empty. A pooled walker was cleared when it was released, so both lists start empty
        /// either way.
        /// </summary>
        public static CSharpColorizationWalker Acquire(CancellationToken cancellationToken)
        {
            CSharpColorizationWalker walkerResult = null;
            lock (staticLock)
            {
                if (walkers.Count > 0)
                {
                    walkerResult = walkers.Pop();
                    walkerResult.CancellationToken = cancellationToken;
                }
            }

            walkerResult = walkerResult ?? new CSharpColorizationWalker(cancellationToken);
            return walkerResult;
        }

        /// <summary>
        /// Clears and stores the walker only while fewer than ten are pooled. Call it at most once
        /// per acquired walker, since a second call could store the same instance twice and hand it
        /// to two callers.
        /// </summary>
        public static void Release(CSharpColorizationWalker walker)
        {
            lock (staticLock)
            {
                if (walkers.Count < MaxWalkers)
                {
                    walker.Clear();
                    walkers.Push(walker);
                }
            }
        }

        /// <summary>
        /// Lets callers scope a walker with a using block; disposing returns it to the pool rather
        /// than freeing anything.
        /// </summary>
        public void Dispose()
        {
            Release(this);
        }

        /// <summary>
        /// Called when a node is visited
        /// </summary>
        /// <param name="node">The node that will be visited</param>
        public override void Visit(SyntaxNode node)
        {
            // Checked before each node, so a long walk stops with OperationCanceledException soon
            // after the token is cancelled.
            this.CancellationToken.ThrowIfCancellationRequested();

            base.Visit(node);
        }

        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            // Missing tokens come from parse-error recovery and have no source text to color.
            if (!node.Identifier.IsMissing)
            {
                this.identifiersToEvaluate.Add(node.Identifier);
            }

            base.VisitIdentifierName(node);
        }

        public override void VisitCatchDeclaration(CatchDeclarationSyntax node)
        {
            // The catch variable is colored as a local.
            this.AddColorizedSpan(node.Identifier, SyntaxColorKind.LocalVariable);

            base.VisitCatchDeclaration(node);
        }

        public override void VisitConstructorDeclaration(ConstructorDeclarationSyntax node)
        {
            // Constructor names get the Method color here; references to constructors are dropped
            // by the colorization service, so this is their only color.
            this.AddColorizedSpan(node.Identifier, SyntaxColorKind.Method);

            base.VisitConstructorDeclaration(node);
        }

        public override void VisitEnumMemberDeclaration(EnumMemberDeclarationSyntax node)
        {
            this.AddColorizedSpan(node.Identifier, SyntaxColorKind.Constant);

            base.VisitEnumMemberDeclaration(node);
        }

        public override void VisitEventDeclaration(EventDeclarationSyntax node)
        {
            this.AddColorizedSpan(node.Identifier, SyntaxColorKind.Event);

            base.VisitEventDeclaration(node);
        }

        public override void VisitEventFieldDeclaration(EventFieldDeclarationSyntax node)
        {
            this.AddDeclarationsColorizationSpans(node.Declaration, SyntaxColorKind.Event);

            base.VisitEventFieldDeclaration(node);
        }

        public override void VisitFieldDeclaration(FieldDeclarationSyntax node)
        {
            // Fields declared with const get Constant, all others get Field; for example, private
            // const int Max = 10 gives Max the Constant kind.
            SyntaxColorKind colorKind = this.IsConstant(node.Modifiers) ?
                SyntaxColorKind.Constant :
                SyntaxColorKind.Field;

            this.AddDeclarationsColorizationSpans(node.Declaration, colorKind);

            base.VisitFieldDeclaration(node);
        }

        public override void VisitFixedStatement(FixedStatementSyntax node)
        {
            this.AddDeclarationsColorizationSpans(node.Declaration, SyntaxColorKind.LocalVariable);

            base.VisitFixedStatement(node);
        }

        public override void VisitForEachStatement(ForEachStatementSyntax node)
        {
            // The foreach iteration variable is a single token rather than a declaration, so it is
            // added directly.
            this.AddColorizedSpan(node.Identifier, SyntaxColorKind.LocalVariable);

            base.VisitForEachStatement(node);
        }

        public override void VisitForStatement(ForStatementSyntax node)
        {
            this.AddDeclarationsColorizationSpans(node.Declaration, SyntaxColorKind.LocalVariable);

            base.VisitForStatement(node);
        }

        public override void VisitGenericName(GenericNameSyntax node)
        {
            // Generic names such as List<T> are queued for semantic lookup; their type arguments
            // are reached by the base call.
            this.identifiersToEvaluate.Add(node.Identifier);

            base.VisitGenericName(node);
        }

        public override void VisitLocalDeclarationStatement(LocalDeclarationStatementSyntax node)
        {
            this.AddDeclarationsColorizationSpans(node.Declaration, SyntaxColorKind.LocalVariable);

            base.VisitLocalDeclarationStatement(node);
        }

        public override void VisitMethodDeclaration(MethodDeclarationSyntax node)
        {
            // Extension methods get their own color, decided from syntax by IsExtensionMethod.
            var colorKind = this.IsExtensionMethod(node) ? SyntaxColorKind.ExtensionMethod : SyntaxColorKind.Method;
            this.AddColorizedSpan(node.Identifier, colorKind);

            base.VisitMethodDeclaration(node);
        }

        public override void VisitParameter(ParameterSyntax node)
        {
            this.AddColorizedSpan(node.Identifier, SyntaxColorKind.Parameter);

            base.VisitParameter(node);
        }

        public override void VisitPropertyDeclaration(PropertyDeclarationSyntax node)
        {
            // Properties share the Field color, matching how the colorization service maps
            // property references.
            this.AddColorizedSpan(node.Identifier, SyntaxColorKind.Field);

            base.VisitPropertyDeclaration(node);
        }

        public override void VisitUsingStatement(UsingStatementSyntax node)
        {
            this.AddDeclarationsColorizationSpans(node.Declaration, SyntaxColorKind.LocalVariable);

            base.VisitUsingStatement(node);
        }

        #region Private Methods

        /// <summary>
        /// Stores the token's FullSpan, which includes any trivia attached to it.
        /// </summary>
        private void AddColorizedSpan(SyntaxToken identifier, SyntaxColorKind kind)
        {
            if (!identifier.IsMissing)
            {
                this.colorizedSpans.Add(new ColorizedSpan(identifier.FullSpan, kind));
            }
        }

        /// <summary>
        /// Colors every non-missing declarator; for example, int a = 1, b = 2; yields spans for a
        /// and b. The whole declaration is skipped when it is null or its first declarator is
        /// missing.
        /// </summary>
        private void AddDeclarationsColorizationSpans(VariableDeclarationSyntax declaration, SyntaxColorKind kind)
        {
            if (this.VariableDeclaratioExist(declaration))
            {
                foreach (VariableDeclaratorSyntax declarator in declaration.Variables)
                {
                    if (declarator != null && !declarator.IsMissing)
                    {
                        this.AddColorizedSpan(declarator.Identifier, kind);
                    }
                }
            }
        }

        /// <summary>
        /// The null check matters because for and using statements can lack a declaration, as in
        /// for (;;) or using (stream).
        /// </summary>
        private bool VariableDeclaratioExist(VariableDeclarationSyntax declaration)
        {
            return declaration != null
                   && !declaration.IsMissing
                   && declaration.Variables.Count > 0
                   && declaration.Variables[0] != null
                   && !declaration.Variables[0].IsMissing;
        }

        private bool IsConstant(SyntaxTokenList modifiers)
        {
            return modifiers.Count > 0 &&
                modifiers.Any(SyntaxKind.ConstKeyword);
        }

        /// <summary>
        /// Decided from syntax only: true when the first parameter's first modifier is this, as in
        /// static int Count(this string s). The enclosing class is not inspected.
        /// </summary>
        private bool IsExtensionMethod(MethodDeclarationSyntax method)
        {
            var parameters = method.ParameterList;
            if (parameters == null || parameters.IsMissing || parameters.Parameters.Count == 0)
            {
                return false;
            }

            var firstArgument = parameters.Parameters[0];
            var modifiers = firstArgument.Modifiers;
            if (modifiers.Count == 0)
            {
                return false;
            }

            return firstArgument.Modifiers[0].Kind() == SyntaxKind.ThisKeyword;
        }

        /// <summary>
        /// Called by Release so a pooled walker carries no results from its previous walk.
        /// </summary>
        private void Clear()
        {
            this.colorizedSpans.Clear();
            this.identifiersToEvaluate.Clear();
        }
        #endregion
    }
}
