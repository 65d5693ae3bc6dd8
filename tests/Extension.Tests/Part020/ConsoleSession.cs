using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IdeConsole;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Diagnostics;
using Telerik.JustCode;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Extension.Tests.Part020
{
    /// <summary>
    /// The console IDE started on a folder of the given files, as the IDE runs the extension. Its
    /// diagnostics and fix commands are played here with 020's analyzers and fixes, as the console
    /// plays them: the test runner's shadow copies hide them from the console's home-folder lookup.
    /// </summary>
    public sealed class ConsoleSession : IDisposable
    {
        private static readonly Assembly Warnings = typeof(Telerik.JustCode.RoslynCSharpWarnings.FieldCanBeMadeReadonly.FieldCanBeMadeReadonlyAnalyzer).Assembly;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "Part020-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter output = new StringWriter();

        public ConsoleSession(params string[] namesAndTexts)
        {
            Directory.CreateDirectory(this.folder);
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(this.folder, namesAndTexts[i]), namesAndTexts[i + 1]);
            }

            this.Ide = new ConsoleIde(this.output);
            this.Ide.Start(true, AppDomain.CurrentDomain.BaseDirectory, Path.Combine(this.folder, "cache"));
            this.Ide.OpenSolution(this.folder);
            this.Commands = new ConsoleCommands(this.Ide);
        }

        public ConsoleIde Ide { get; private set; }

        public ConsoleCommands Commands { get; private set; }

        public string Folder
        {
            get { return this.folder; }
        }

        /// <summary>Runs the commands and gives the lines they print.</summary>
        public string[] Run(params string[] commands)
        {
            this.output.GetStringBuilder().Clear();
            foreach (var command in commands)
            {
                if (command == "diagnostics")
                {
                    this.Diagnostics();
                }
                else if (command.StartsWith("fix ", StringComparison.Ordinal))
                {
                    this.Fix(command.Substring(4));
                }
                else
                {
                    this.Commands.Execute(command);
                }
            }

            return this.Printed();
        }

        /// <summary>The lines printed since the last run, but the IDE's echo of the file and selection.</summary>
        public string[] Printed()
        {
            return this.output.ToString().Replace("\r", string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => !l.StartsWith("selection: ", StringComparison.Ordinal) && !l.StartsWith("file: ", StringComparison.Ordinal)).ToArray();
        }

        private IList<Diagnostic> GetDiagnostics()
        {
            var analyzers = Warnings.GetTypes().Where(t => !t.IsAbstract && typeof(DiagnosticAnalyzer).IsAssignableFrom(t))
                .Select(t => (DiagnosticAnalyzer)Activator.CreateInstance(t, true)).ToImmutableArray();
            var compilation = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.First().GetCompilationAsync().Result;
            return compilation.WithAnalyzers(analyzers).GetAnalyzerDiagnosticsAsync().Result
                .OrderBy(d => d.Location.SourceTree.FilePath, StringComparer.Ordinal).ThenBy(d => d.Location.SourceSpan.Start).ThenBy(d => d.Id, StringComparer.Ordinal).ToList();
        }

        private void Diagnostics()
        {
            foreach (var diagnostic in this.GetDiagnostics())
            {
                var position = diagnostic.Location.GetLineSpan().StartLinePosition;
                this.output.WriteLine("{0}({1},{2}): {3} {4}", Path.GetFileName(diagnostic.Location.SourceTree.FilePath), position.Line + 1, position.Character + 1, diagnostic.Id, diagnostic.GetMessage());
            }
        }

        /// <summary>Applies the first fix offered for the diagnostic under the caret; imports are set as the IDE's composition sets them.</summary>
        private void Fix(string id)
        {
            var file = this.Ide.CurrentFile;
            int caret = this.Ide.SelectionStart;
            var document = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => new FilePath(d.FilePath) == file);
            var diagnostic = this.GetDiagnostics().FirstOrDefault(d => d.Id == id && new FilePath(d.Location.SourceTree.FilePath) == file && d.Location.SourceSpan.Start <= caret && caret <= d.Location.SourceSpan.End);
            var actions = new List<CodeAction>();
            foreach (var type in Warnings.GetTypes().Where(t => !t.IsAbstract && typeof(CodeFixProvider).IsAssignableFrom(t)))
            {
                var provider = (CodeFixProvider)Activator.CreateInstance(type, true);
                if (diagnostic == null || !provider.FixableDiagnosticIds.Contains(id))
                {
                    continue;
                }

                foreach (var property in type.GetProperties().Where(p => p.GetCustomAttributes(typeof(System.Composition.ImportAttribute), true).Any()))
                {
                    property.GetSetMethod(true).Invoke(provider, new[] { Activator.CreateInstance(property.PropertyType) });
                }

                // The IDE hands each light-bulb request a token of its own.
                provider.RegisterCodeFixesAsync(new CodeFixContext(document, diagnostic, (action, d) => actions.Add(action), new CancellationTokenSource().Token)).Wait();
            }

            var fix = actions.FirstOrDefault();
            if (fix == null)
            {
                this.output.WriteLine("no fix");
                return;
            }

            var before = this.Ide.GetText(file).Replace("\r\n", "\n").Split('\n');
            foreach (var operation in fix.GetOperationsAsync(CancellationToken.None).Result)
            {
                operation.Apply(JustCodeRoslynWorkspace.Instance, CancellationToken.None);
            }

            this.Ide.SyncFromWorkspace();
            this.output.WriteLine("fix: {0}", fix.Title);
            var after = (this.Ide.GetText(file) ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < after.Length; i++)
            {
                if (i >= before.Length || before[i] != after[i])
                {
                    this.output.WriteLine("{0}: {1}", i + 1, after[i]);
                }
            }
        }

        public void Dispose()
        {
            if (JustCodeApplication.Instance.IsApplicationStarted)
            {
                this.Ide.Stop();
            }

            Directory.Delete(this.folder, true);
        }
    }
}
