/*
 * Infrastructure shared by the extension's analyzers and code fixes on the compiler platform. A
 * base analyzer registers for chosen syntax kinds and follows the settings service, and code-fix
 * providers turn each diagnostic into CodeActions, including naming-convention renames driven by
 * Verify. Helpers handle cancellation, background work with one current operation, the editor
 * selection, argument syntax and safe names, and a code action moves a document to a new file
 * name. Settings and selection are reached through JustCodeApplication's service container, which
 * may be null; callers then treat the service as absent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Rename;
using Microsoft.CodeAnalysis.Text;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Extensions;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.Common.Roslyn
{
    /// <summary>
    /// An analyzer of syntax nodes of the kinds it names; it reads the extension's settings and
    /// hears when they change.
    /// </summary>
    public abstract class SyntaxNodeAnalyzerBase<TSyntaxKind> : DiagnosticAnalyzer where TSyntaxKind : struct
    {
        /// <summary>
        /// The settings service whose SettingsChanged event is hooked, kept so one service instance
        /// is subscribed only once. If the container later returns a different service, that one is
        /// subscribed too.
        /// </summary>
        private ISettingsService subscribedService;

        protected readonly string[] EmptyArray = new string[0];

        /// <summary>The syntax kinds whose nodes the analyzer looks at.</summary>
        protected abstract ImmutableArray<TSyntaxKind> SyntaxKindsOfInterest { get; }

        protected ISettingsService SettingsService
        {
            get
            {
                // Resolved on every read rather than cached, since the container or its service
                // may not exist yet when the analyzer is created; the result is null until they
                // do.
                var container = JustCodeApplication.Instance.ServiceContainer;
                var service = container == null ? null : container.SettingsService;
                if (service != null && service != this.subscribedService)
                {
                    this.subscribedService = service;
                    service.SettingsChanged += (sender, e) => this.OnSettingsChanged();
                }

                return service;
            }
        }

        /// <summary>The display-setting key of the analyzer's main code marker: "C#." and its first diagnostic id.</summary>
        protected virtual string PrimaryCodeMarkerDisplaySettingsKey
        {
            // First() needs at least one supported diagnostic and throws otherwise; an id X gives
            // the key "C#.X".
            get { return LanguageNames.CSharp + "." + this.SupportedDiagnostics.First().Id; }
        }

        public override void Initialize(AnalysisContext context)
        {
            // Reading the property subscribes to settings changes as soon as the analyzer is
            // initialized, provided a service exists by then.
            var settings = this.SettingsService;
            // Each node of the listed kinds goes to AnalyzeNodeCore together with a callback that
            // builds and reports a diagnostic from a descriptor, a location and message arguments.
            context.RegisterSyntaxNodeAction(
                c => this.AnalyzeNodeCore(c.Node, c.SemanticModel, (descriptor, location, args) => c.ReportDiagnostic(Diagnostic.Create(descriptor, location, args)), c.CancellationToken),
                this.SyntaxKindsOfInterest);
        }

        protected virtual void OnSettingsChanged()
        {
        }

        protected abstract void AnalyzeNodeCore(SyntaxNode node, SemanticModel semanticModel, Action<DiagnosticDescriptor, Location, string[]> addDiagnostic, CancellationToken cancellationToken);
    }

    /// <summary>A code fix provider that offers the actions its subclass computes for each diagnostic.</summary>
    public abstract class JustCodeFixProvider : CodeFixProvider
    {
        public override async Task RegisterCodeFixesAsync(CodeFixContext context)
        {
            // Diagnostics are handled one after another, each awaited before the next. A null
            // result skips that diagnostic, and every action is registered against the diagnostic
            // it came from.
            foreach (var diagnostic in context.Diagnostics)
            {
                var actions = await this.GetCodeFixAsync(context.Document, diagnostic.Location.SourceSpan, diagnostic, context.CancellationToken).ConfigureAwait(false);
                if (actions == null)
                {
                    continue;
                }

                foreach (var action in actions)
                {
                    context.RegisterCodeFix(action, diagnostic);
                }
            }
        }

        protected abstract Task<IEnumerable<CodeAction>> GetCodeFixAsync(Document document, TextSpan span, Diagnostic diagnostic, CancellationToken cancellationToken);
    }

    /// <summary>Offers to rename a declaration whose name breaks its primary naming rule to the name the rule gives.</summary>
    public abstract class NamingConventionsCodeFixProviderBase : JustCodeFixProvider
    {
        protected abstract SyntaxNode FindNodeToFix(SyntaxNode node);

        protected abstract IEnumerable<KeyValuePair<string, Location>> GetNodeContainingNamesWithLocations(SyntaxNode node);

        protected abstract IEnumerable<NamingPolicy> GetNodesNamingPolicies(SyntaxNode node, SemanticModel semanticModel);

        protected override async Task<IEnumerable<CodeAction>> GetCodeFixAsync(Document document, TextSpan span, Diagnostic diagnostic, CancellationToken cancellationToken)
        {
            var root = await document.GetSyntaxRootAsync(cancellationToken).ConfigureAwait(false);
            var semanticModel = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);
            // FindNode gives the node covering the diagnostic span; the subclass then moves to the
            // declaration whose name is to change.
            var node = this.FindNodeToFix(root.FindNode(span));
            // Only the first policy marked primary is used. If there is none, if its Exists flag
            // is false, or if the node declares no symbol, no fix is offered.
            var primary = this.GetNodesNamingPolicies(node, semanticModel).FirstOrDefault(p => p.IsPrimary);
            var symbol = semanticModel.GetDeclaredSymbol(node, cancellationToken);
            if (primary == null || !primary.Exists || symbol == null)
            {
                return Enumerable.Empty<CodeAction>();
            }

            var actions = new List<CodeAction>();
            // Each name of the node that breaks the rule gets its own action. All of them rename
            // the same declared symbol, using the corrected form of the name that was checked.
            foreach (var name in this.GetNodeContainingNamesWithLocations(node))
            {
                var result = primary.Verify(name.Key);
                if (!result.Matches && !string.IsNullOrEmpty(result.CorrectName))
                {
                    var newName = result.CorrectName;
                    actions.Add(CodeAction.Create(
                        string.Format("Rename to '{0}'", newName),
                        ct => Renamer.RenameSymbolAsync(document.Project.Solution, symbol, newName, document.Project.Solution.Workspace.Options, ct),
                        newName));
                }
            }

            return actions;
        }
    }

    /// <summary>Tells whether the IDE's editor selection meets a span of a document.</summary>
    [System.Composition.Export]
    public class SelectionContextService
    {
        public bool CurrentEditorSelectionIntersectsWith(Document document, TextSpan span)
        {
            // A missing container, host service or selection, or a selection that is not in an
            // editor, all give false.
            var container = JustCodeApplication.Instance.ServiceContainer;
            var host = container == null ? null : container.GetService<ISelectionContextService>();
            var selection = host == null ? null : host.GetCurrentSelection();
            FilePath filePath;
            CodeSpan codeSpan;
            int offset;
            int length;
            if (selection == null || !selection.IsEditorSelection(out filePath, out codeSpan, out offset, out length))
            {
                return false;
            }

            // Compares FilePath values, using the document name when its path is null, as the
            // front end does elsewhere.
            if (filePath != new FilePath(document.FilePath ?? document.Name))
            {
                return false;
            }

            // Offset and length form a character span in the document text; for example, a
            // selection of 10..15 meets a diagnostic span of 12..20.
            return span.IntersectsWith(new TextSpan(offset, length));
        }
    }

    /// <summary>
    /// Lets callers end cancelled work quietly instead of passing the exception on.
    /// </summary>
    public static class OperationCancelledExceptionHandler
    {
        /// <summary>Runs the action; a cancellation it throws is swallowed and reported to <paramref name="onCancelled"/>.</summary>
        public static void Handle(Action action, Action onCancelled = null)
        {
            try
            {
                action();
            }
            catch (OperationCanceledException)
            {
                // Only OperationCanceledException and types derived from it are caught; every
                // other exception propagates to the caller.
                if (onCancelled != null)
                {
                    onCancelled();
                }
            }
        }
    }

    /// <summary>Runs background work one operation at a time; a new operation cancels the one before.</summary>
    public class BackgroundWorkerQueue
    {
        /// <summary>
        /// Replaced on each cancel, so CancellationToken always returns the token of the current
        /// operation.
        /// </summary>
        private CancellationTokenSource source = new CancellationTokenSource();

        public CancellationToken CancellationToken
        {
            get { return this.source.Token; }
        }

        public void CancelCurrentOperation()
        {
            // The source is swapped before the old one is cancelled, so a caller reading
            // CancellationToken afterwards gets a fresh token while work holding the old token
            // stops.
            var old = Interlocked.Exchange(ref this.source, new CancellationTokenSource());
            old.Cancel();
        }

        /// <summary>Runs the task after the delay, unless the operation is cancelled first.</summary>
        public Task EnqueueBackgroundTask(Func<CancellationToken, Task> task, int delayMilliseconds, CancellationToken cancellationToken)
        {
            // The token cancels the delay and is checked again after it, so a cancellation during
            // the wait keeps the task from starting; once started, the task must watch the token
            // itself. With a 300 ms delay, a cancel at 100 ms leaves the returned task cancelled.
            return Task.Run(async () =>
            {
                await Task.Delay(delayMilliseconds, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                await task(cancellationToken).ConfigureAwait(false);
            }, cancellationToken);
        }

        /// <summary>
        /// Runs the action on the UI thread after the input that is waiting, unless the operation is
        /// cancelled first; the task is then cancelled.
        /// </summary>
        public Task InvokeBelowInputPriority(Action action, CancellationToken cancellationToken)
        {
            // Queued on the UI scheduler with the token; if the token is cancelled before the task
            // starts, the action does not run.
            return Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.None, UIThreadScheduler.Instance);
        }
    }

    public static class SyntaxExtensions
    {
        public static bool IsNamedArgument(this ArgumentSyntax argument)
        {
            // True for arguments written as name: value.
            return argument.NameColon != null;
        }

        /// <summary>
        /// True for an argument of a call or object creation with no __arglist before it, when the
        /// call binds to a method with a parameter at the argument's position (or a params one).
        /// </summary>
        public static bool CanBeNamedArgument(this ArgumentSyntax argument, SemanticModel model)
        {
            // Only arguments of method calls, object creations and constructor initializers
            // qualify; element access and attribute arguments do not.
            var list = argument.Parent as ArgumentListSyntax;
            if (list == null || !(list.Parent is InvocationExpressionSyntax || list.Parent is ObjectCreationExpressionSyntax || list.Parent is ConstructorInitializerSyntax))
            {
                return false;
            }

            var method = model.GetSymbolInfo(list.Parent).Symbol as IMethodSymbol;
            // The call must bind to one method with parameters, and the argument's index must be
            // within the parameter count unless the last parameter is params. For M(int a, params
            // int[] b) called with three arguments, index 2 is still allowed.
            if (method == null || method.Parameters.Length == 0 || (list.Arguments.IndexOf(argument) >= method.Parameters.Length && !method.Parameters.Last().IsParams))
            {
                return false;
            }

            // Only arguments before this one are checked: any __arglist among them rules it out.
            return !list.Arguments.TakeWhile(a => a != argument).Any(a => a.Expression.IsKind(SyntaxKind.ArgListExpression));
        }

        public static int GetOrdinal(this ArgumentSyntax argument)
        {
            var list = argument.Parent as BaseArgumentListSyntax;
            // Zero-based position in any argument list, bracketed ones included; -1 when the
            // parent is not an argument list.
            return list == null ? -1 : list.Arguments.IndexOf(argument);
        }

        /// <summary>True for a type declared directly in a namespace or in the file.</summary>
        public static bool IsTopLevelType(this SyntaxNode node)
        {
            // Types nested in another type have a type declaration as parent and give false.
            return node.Parent is NamespaceDeclarationSyntax || node.Parent is CompilationUnitSyntax;
        }
    }

    /// <summary>
    /// Builds names from arbitrary text by filtering characters.
    /// </summary>
    public static class SafeNameConverter
    {
        /// <summary>Keeps letters, digits and the allowed characters.</summary>
        public static string ToSafeName(string name, char[] allowedCharacters)
        {
            // Keeps order and drops every other character. For example, "my-file.cs" with '.'
            // allowed gives "myfile.cs"; char.IsLetterOrDigit also accepts non-ASCII letters.
            return new string(name.Where(c => char.IsLetterOrDigit(c) || allowedCharacters.Contains(c)).ToArray());
        }
    }

    /// <summary>Renames a document's file, keeping its text and folders.</summary>
    public class RenameFileCodeAction : CodeAction
    {
        /// <summary>
        /// Full path of the file to rename; the document is looked up by this path.
        /// </summary>
        private readonly string filePath;
        private readonly string projectPath;
        /// <summary>
        /// New file name only, without a directory; it also becomes the document name.
        /// </summary>
        private readonly string newName;

        public RenameFileCodeAction(string filePath, string projectPath, string newName)
        {
            this.filePath = filePath;
            this.projectPath = projectPath;
            this.newName = newName;
        }

        public override string Title
        {
            get { return string.Format("Rename file to '{0}'", this.newName); }
        }

        protected override async Task<Solution> GetChangedSolutionAsync(CancellationToken cancellationToken)
        {
            // The document is looked up in the engine's workspace by comparing FilePath values,
            // not in the solution the code-action framework holds.
            var solution = Telerik.JustCode.CommonLanguageModel.Engine.CLMEngine.Workspace.CurrentSolution;
            var document = solution.Projects.SelectMany(p => p.Documents)
                .FirstOrDefault(d => new FilePath(d.FilePath) == new FilePath(this.filePath));
            if (document == null)
            {
                // When no document has that path, the solution is returned unchanged and applying
                // the action does nothing.
                return solution;
            }

            var text = await document.GetTextAsync(cancellationToken).ConfigureAwait(false);
            // The new file stays in the old file's directory: renaming A.cs to B.cs keeps B.cs
            // next to where A.cs was.
            var newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.filePath) ?? string.Empty, this.newName);
            // The document gets a fresh id in the same project. The old one is removed and a new
            // one added, carrying over text, folders and source kind.
            var newId = DocumentId.CreateNewId(document.Project.Id);
            return solution.RemoveDocument(document.Id)
                .AddDocument(DocumentInfo.Create(newId, this.newName, document.Folders, document.SourceCodeKind, TextLoader.From(TextAndVersion.Create(text, VersionStamp.Create(), newPath)), newPath));
        }
    }
}

namespace Telerik.JustCode.CommonLanguageModel.Extensions
{
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Result of Verify: whether the name already fits the rule, and the name the rule makes of it,
    /// which is null when there is nothing to case.
    /// </summary>
    public class NamingRuleAnalysisResult
    {
        public NamingRuleAnalysisResult(bool matches, string correctName)
        {
            this.Matches = matches;
            this.CorrectName = correctName;
        }

        public bool Matches { get; private set; }

        public string CorrectName { get; private set; }
    }

    public static class NamingPolicyExtensions
    {
        /// <summary>
        /// Checks a name against the rule: the prefix, the suffix and the casing that
        /// <see cref="NamingPolicy.RuleIdentifier"/> names ("PascalCase", "CamelCase",
        /// "PascalCaseUnderscore"); gives the name the rule makes of it.
        /// </summary>
        public static NamingRuleAnalysisResult Verify(this NamingPolicy policy, string name)
        {
            // A null prefix, suffix or name counts as empty.
            var prefix = policy.Prefix ?? string.Empty;
            var suffix = policy.Suffix ?? string.Empty;
            var body = name ?? string.Empty;
            // The prefix and suffix are stripped only when present, but always added to the
            // corrected name. So "count" with prefix "m_" under PascalCase becomes "m_Count" and
            // does not match.
            if (prefix.Length > 0 && body.StartsWith(prefix, StringComparison.Ordinal))
            {
                body = body.Substring(prefix.Length);
            }

            if (suffix.Length > 0 && body.EndsWith(suffix, StringComparison.Ordinal))
            {
                body = body.Substring(0, body.Length - suffix.Length);
            }

            // Underscores separate words and runs of them collapse, so "my__value" gives my and
            // value. An empty body, or one of only underscores, has no words; the result is then
            // no match with a null name, and the fix provider offers nothing.
            var words = body.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return new NamingRuleAnalysisResult(false, null);
            }

            string cased;
            // Any other identifier, "PascalCase" included, takes the default branch. Only each
            // word's first letter changes: "my_value" becomes myValue under CamelCase, My_Value
            // under PascalCaseUnderscore and MyValue otherwise, and the other letters keep their
            // case.
            switch (policy.RuleIdentifier)
            {
                case "CamelCase":
                    cased = Lower(words[0]) + string.Concat(words.Skip(1).Select(Upper));
                    break;
                case "PascalCaseUnderscore":
                    cased = string.Join("_", words.Select(Upper));
                    break;
                default:
                    cased = string.Concat(words.Select(Upper));
                    break;
            }

            var correctName = prefix + cased + suffix;
            // Compares with the original name, so a name that already fits returns Matches true
            // and the same name back.
            return new NamingRuleAnalysisResult(correctName == name, correctName);
        }

        private static string Upper(string word)
        {
            // Words are never empty here because empty entries were removed; invariant culture
            // keeps casing the same on any machine locale.
            return char.ToUpper(word[0], CultureInfo.InvariantCulture) + word.Substring(1);
        }

        private static string Lower(string word)
        {
            return char.ToLower(word[0], CultureInfo.InvariantCulture) + word.Substring(1);
        }
    }
}
