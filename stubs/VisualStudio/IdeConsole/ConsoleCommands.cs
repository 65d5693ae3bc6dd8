// Stand-in for the IDE (Visual Studio): the console's command loop. Each command is what a user
// does in the IDE (a menu command, a key, an options page); the extension's parts are reached by
// command id, by UI action name or by the name of the contract they export, so the parts found in
// the home folder plug in without changes here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.PreviewFormatter;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonLanguageModel.Engine;
using Telerik.JustCode.Formatter.Configuration;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.ModuleFactory;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;

namespace IdeConsole
{
    public class ConsoleCommands
    {
        private static readonly Dictionary<string, string> OptionRoots = new Dictionary<string, string>
        {
            { "cs", "CSharpCodeStyleSettings" }, { "js", "JavaScriptCodeStyleSettings" }, { "css", "CssCodeStyleSettings" }, { "less", "LessCodeStyleSettings" }, { "xaml", "XamlCodeStyleSettings" },
        };

        private readonly ConsoleIde ide;
        private System.Composition.CompositionContext roslynParts;
        private readonly Dictionary<string, Action<string[]>> commands;

        public ConsoleCommands(ConsoleIde ide)
        {
            this.ide = ide;
            this.commands = new Dictionary<string, Action<string[]>>
            {
                { "open", this.OpenFile },
                { "caret", this.Caret },
                { "select", this.Select },
                { "run", this.RunCommand },
                { "component", a => this.RunComponent(a[0], a.Length > 1 ? a[1] : null, a.Length > 2 ? a[2] : null, a.Skip(3).ToArray()) },
                { "basetypes", a => this.RunComponent("IFindBaseTypesComponent", "CanFindBaseTypes", "FindBaseTypes", a) },
                { "usages", this.FindUsages },
                { "gotoimpl", a => this.GoToImplementation() },
                { "markers", a => this.Markers() },
                { "diagnostics", a => this.Diagnostics() },
                { "fix", this.Fix },
                { "action", a => this.RunAction(a[0]) },
                { "format", a => this.RunAction("Format") },
                { "rename", a => this.RunAction("Rename") },
                { "tests", a => this.Tests() },
                { "type", a => this.TypeKey(a[0][0]) },
                { "backspace", a => this.TypeKey('\b') },
                { "colorize", a => this.Colorize() },
                { "settings", a => this.Settings() },
                { "set", this.Set },
                { "options", a => this.Options(a[0]) },
                { "preview", a => this.Preview(a[0], a.Length > 1 && a[1] == "dialog") },
                { "metadata", a => this.Metadata(a[0], a[1]) },
                { "reference", a => this.Output.WriteLine("reference: {0}", Path.GetFileName(this.ide.AddReference(a[0]))) },
            };
        }

        private TextWriter Output
        {
            get { return this.ide.Output; }
        }

        private CLMEngine Engine
        {
            get { return this.ide.Startup.Engine == null ? null : this.ide.Startup.Engine.Engine; }
        }

        /// <summary>Runs the commands of the reader until it ends or says quit.</summary>
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line == "quit")
                {
                    break;
                }

                this.Execute(line);
            }

            this.ide.Stop();
        }

        /// <summary>Runs one command line; a fault of the extension is printed as the IDE would report it.</summary>
        public void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Action<string[]> command;
            if (!this.commands.TryGetValue(words[0], out command))
            {
                this.Output.WriteLine("unknown command: {0}", words[0]);
                return;
            }

            if (this.Engine == null && words[0] != "open" && words[0] != "caret" && words[0] != "select")
            {
                this.Output.WriteLine("not available: the extension is not started");
                return;
            }

            try
            {
                command(words.Skip(1).ToArray());
            }
            catch (Exception exception)
            {
                while ((exception is TargetInvocationException || exception is AggregateException) && exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }

                this.Output.WriteLine("error: {0}", exception.Message);
            }
        }

        /// <summary>The values of the parts that export a contract of the given name (full or short).</summary>
        public IList<object> GetExports(string contract)
        {
            var container = this.ide.Startup.Container;
            var names = container.Catalog.Parts.SelectMany(p => p.ExportDefinitions).Select(e => e.ContractName)
                .Where(n => n == contract || n.EndsWith("." + contract, StringComparison.Ordinal)).Distinct().ToList();
            return names.SelectMany(n => container.GetExports(new ImportDefinition(e => e.ContractName == n, n, ImportCardinality.ZeroOrMore, false, false)))
                .Select(e => e.Value).Distinct().ToList();
        }

        private void OpenFile(string[] args)
        {
            var file = this.ide.FindFile(args[0]);
            if (file == null)
            {
                this.Output.WriteLine("error: no file {0} in the solution", args[0]);
                return;
            }

            this.ide.Open(file);
        }

        private int ParsePosition(string text)
        {
            var parts = text.Split(':');
            return this.ide.ToOffset(this.ide.CurrentFile, int.Parse(parts[0]) - 1, int.Parse(parts[1]) - 1);
        }

        private void Caret(string[] args)
        {
            this.ide.SetSelection(this.ParsePosition(args[0]), 0);
            this.ide.PrintSelection();
        }

        private void Select(string[] args)
        {
            int start = this.ParsePosition(args[0]);
            int end = this.ParsePosition(args[1]);
            this.ide.SetSelection(Math.Min(start, end), Math.Abs(end - start));
            this.ide.PrintSelection();
        }

        private void RunCommand(string[] args)
        {
            var command = this.Engine.GetCommand(args[0]);
            if (command == null)
            {
                this.Output.WriteLine("unknown command id: {0}", args[0]);
                return;
            }

            if (!this.Engine.ExecuteCommand(args[0], this.ide.GetCurrentSelection()))
            {
                this.Output.WriteLine("not available");
            }
        }

        /// <summary>Asks the part that exports the contract whether it can run here, then runs it; false when it could not.</summary>
        private bool RunComponent(string contract, string canMethod, string runMethod, string[] args)
        {
            var component = this.GetExports(contract).FirstOrDefault();
            if (component == null)
            {
                this.Output.WriteLine("not available: no part exports {0}", contract);
                return false;
            }

            if (runMethod == null)
            {
                this.PrintResult(canMethod, this.Call(component, canMethod, args));
                return true;
            }

            if (!true.Equals(this.Call(component, canMethod, args)))
            {
                this.Output.WriteLine("not available");
                return false;
            }

            this.PrintResult(runMethod, this.Call(component, runMethod, args));
            return true;
        }

        /// <summary>usages [true = only in the file]: the search runs in the background; like the IDE's user, the console waits until its progress popup closes.</summary>
        private void FindUsages(string[] args)
        {
            while (this.ide.SearchEnded.Wait(0))
            {
            }

            if (this.RunComponent("IFindUsagesComponent", "CanFindUsages", "ShowUsages", args) && !this.ide.SearchEnded.Wait(TimeSpan.FromMinutes(1)))
            {
                this.Output.WriteLine("error: the search did not end");
            }
        }

        private void GoToImplementation()
        {
            var component = this.GetExports("IGoToImplementationComponent").FirstOrDefault();
            bool available = component != null && true.Equals(this.Call(component, "CanGoToImplementation", new string[0]));
            this.Output.WriteLine("go to implementation: {0}", available ? "available" : "not available");
        }

        /// <summary>Calls the method by name; the IDE's state fills the parameters, words fill the text ones.</summary>
        private object Call(object target, string method, string[] words)
        {
            var info = target.GetType().GetMethods().FirstOrDefault(m => m.Name == method)
                ?? target.GetType().GetInterfaces().SelectMany(i => i.GetMethods()).FirstOrDefault(m => m.Name == method);
            if (info == null)
            {
                throw new MissingMethodException(target.GetType().Name, method);
            }

            var queue = new Queue<string>(words);
            var fileModel = this.Engine.SolutionModel.GetFileModel(this.ide.CurrentFile);
            var values = info.GetParameters().Select(p =>
            {
                var type = p.ParameterType;
                if (type == typeof(FileModel)) return fileModel;
                if (type == typeof(SolutionModel)) return this.Engine.SolutionModel;
                if (type == typeof(SelectionContext)) return this.ide.GetCurrentSelection();
                if (type == typeof(CodeSpan)) return this.ide.SelectionSpan;
                if (type == typeof(FileEntry)) return fileModel.File();
                if (type == typeof(Document)) return this.CurrentDocument();
                if (type == typeof(CancellationToken)) return CancellationToken.None;
                if (type.IsInstanceOfType(this.Engine.Model.RoslynService)) return this.Engine.Model.RoslynService;
                if (type == typeof(int)) return p.Name.IndexOf("length", StringComparison.OrdinalIgnoreCase) >= 0 ? this.ide.SelectionLength : this.ide.SelectionStart;
                if (type == typeof(bool)) return queue.Count > 0 ? bool.Parse(queue.Dequeue()) : false;
                if (type == typeof(string) || type.IsPrimitive || type.IsEnum) return queue.Count > 0 ? Convert(queue.Dequeue(), type) : null;
                return (object)null;
            }).ToArray();
            return info.Invoke(target, values);
        }

        private static object Convert(string text, Type type)
        {
            return type.IsEnum ? Enum.Parse(type, text, true) : System.Convert.ChangeType(text, type);
        }

        private void PrintResult(string method, object result)
        {
            var task = result as Task;
            if (task != null)
            {
                task.Wait();
                var property = task.GetType().GetProperty("Result");
                result = property == null ? null : property.GetValue(task);
            }

            if (result == null)
            {
                return;
            }

            var items = result as IEnumerable;
            if (items != null && !(result is string))
            {
                foreach (var item in items)
                {
                    this.Output.WriteLine(Describe(item));
                }

                return;
            }

            this.Output.WriteLine("{0}: {1}", method, Describe(result));
        }

        /// <summary>The item's own text, or its public properties.</summary>
        private static string Describe(object item)
        {
            if (item == null)
            {
                return "null";
            }

            var type = item.GetType();
            if (type.IsPrimitive || item is string || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
            {
                return item.ToString();
            }

            return string.Join(" ", type.GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => p.Name + "=" + p.GetValue(item)));
        }

        private Document CurrentDocument()
        {
            return JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => new FilePath(d.FilePath) == this.ide.CurrentFile);
        }

        private void Markers()
        {
            foreach (var marker in this.Engine.GetCodeMarkers(this.ide.CurrentFile).OrderBy(m => m.CodeSpan.StartLine).ThenBy(m => m.CodeSpan.StartColumn))
            {
                this.Output.WriteLine("{0}:{1} {2}", marker.CodeSpan.StartLine + 1, marker.CodeSpan.StartColumn + 1, marker.Id);
            }
        }

        /// <summary>The analyzers of the extension's assemblies in the home folder, as the IDE loads them.</summary>
        public IList<DiagnosticAnalyzer> GetAnalyzers()
        {
            return this.ExtensionTypes().Where(t => !t.IsAbstract && typeof(DiagnosticAnalyzer).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(DiagnosticAnalyzerAttribute), false).Length > 0)
                .Select(t => (DiagnosticAnalyzer)Activator.CreateInstance(t, true)).ToList();
        }

        /// <summary>The types of the extension's assemblies loaded from the home folder; a shadow copy counts by the file it copies (CodeBase).</summary>
        private IEnumerable<Type> ExtensionTypes()
        {
            var home = Path.GetFullPath(JustCodeConfig.JustCodeHomeDirectory);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetName().Name.StartsWith("Telerik.JustCode", StringComparison.Ordinal) && new Uri(a.CodeBase).LocalPath.StartsWith(home, StringComparison.OrdinalIgnoreCase)))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    types = exception.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types.Where(Loads))
                {
                    yield return type;
                }
            }
        }

        /// <summary>Under Mono a type whose base class needs WPF (023's format definitions) fails on first use: it is passed over.</summary>
        private static bool Loads(Type type)
        {
            try
            {
                return typeof(object).IsAssignableFrom(type) && type.GetCustomAttributes(false) != null;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private IList<Diagnostic> GetDiagnostics()
        {
            var analyzers = this.GetAnalyzers();
            var project = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.First();
            var compilation = project.GetCompilationAsync().Result;
            if (analyzers.Count == 0)
            {
                return new List<Diagnostic>();
            }

            return compilation.WithAnalyzers(analyzers.ToImmutableArrayOf()).GetAnalyzerDiagnosticsAsync().Result
                .OrderBy(d => d.Location.SourceTree == null ? string.Empty : d.Location.SourceTree.FilePath, StringComparer.Ordinal).ThenBy(d => d.Location.SourceSpan.Start).ThenBy(d => d.Id, StringComparer.Ordinal).ToList();
        }

        private void Diagnostics()
        {
            foreach (var diagnostic in this.GetDiagnostics())
            {
                var position = diagnostic.Location.GetLineSpan().StartLinePosition;
                this.Output.WriteLine("{0}({1},{2}): {3} {4}", this.ide.RelativeName(new FilePath(diagnostic.Location.SourceTree.FilePath)), position.Line + 1, position.Character + 1, diagnostic.Id, diagnostic.GetMessage());
            }
        }

        /// <summary>Applies the first fix that a provider offers for the diagnostic under the caret.</summary>
        private void Fix(string[] args)
        {
            var document = this.CurrentDocument();
            int caret = this.ide.SelectionStart;
            var diagnostic = this.GetDiagnostics().FirstOrDefault(d => d.Id == args[0] && d.Location.SourceTree != null && new FilePath(d.Location.SourceTree.FilePath) == this.ide.CurrentFile && d.Location.SourceSpan.Start <= caret && caret <= d.Location.SourceSpan.End);
            if (document == null || diagnostic == null)
            {
                this.Output.WriteLine("no fix");
                return;
            }

            var actions = new List<CodeAction>();
            foreach (var type in this.ExtensionTypes().Where(t => !t.IsAbstract && typeof(CodeFixProvider).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(ExportCodeFixProviderAttribute), false).Length > 0))
            {
                var provider = (CodeFixProvider)Activator.CreateInstance(type, true);
                if (!provider.FixableDiagnosticIds.Contains(diagnostic.Id))
                {
                    continue;
                }

                this.SatisfyImports(provider);

                // The IDE hands each light-bulb request a token of its own.
                provider.RegisterCodeFixesAsync(new CodeFixContext(document, diagnostic, (action, d) => actions.Add(action), new CancellationTokenSource().Token)).Wait();
            }

            // The first action any provider registered is applied, whereas Visual Studio lists
            // every offered fix in the light bulb for the user to choose.
            var fix = actions.FirstOrDefault();
            if (fix == null)
            {
                this.Output.WriteLine("no fix");
                return;
            }

            var before = this.ide.GetText(this.ide.CurrentFile).Replace("\r\n", "\n").Split('\n');
            foreach (var operation in fix.GetOperationsAsync(CancellationToken.None).Result)
            {
                operation.Apply(JustCodeRoslynWorkspace.Instance, CancellationToken.None);
            }

            this.ide.SyncFromWorkspace();
            this.Output.WriteLine("fix: {0}", fix.Title);
            this.PrintChangedLines(before);
        }

        /// <summary>The current file's lines that differ from the lines it had before.</summary>
        private void PrintChangedLines(string[] before)
        {
            var after = (this.ide.GetText(this.ide.CurrentFile) ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < after.Length; i++)
            {
                if (i >= before.Length || before[i] != after[i])
                {
                    this.Output.WriteLine("{0}: {1}", i + 1, after[i]);
                }
            }
        }

        /// <summary>
        /// Sets the part's imports (of either composition model, non-public setters too) from the
        /// running extension, else from the IDE's compiler-platform composition of its assemblies.
        /// </summary>
        private void SatisfyImports(object part)
        {
            foreach (var property in part.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!property.GetCustomAttributes(true).Any(a => a.GetType().FullName == "System.ComponentModel.Composition.ImportAttribute" || a.GetType().FullName == "System.Composition.ImportAttribute"))
                {
                    continue;
                }

                object value = this.GetExports(AttributedModelServices.GetContractName(property.PropertyType)).FirstOrDefault();
                if (value == null)
                {
                    this.roslynParts = this.roslynParts ?? new System.Composition.Hosting.ContainerConfiguration().WithParts(this.ExtensionTypes()).CreateContainer();
                    this.roslynParts.TryGetExport(property.PropertyType, out value);
                }

                var setter = property.GetSetMethod(true);
                if (value != null && setter != null)
                {
                    setter.Invoke(part, new[] { value });
                }
            }
        }

        private void RunAction(string name)
        {
            var action = this.ide.Startup.Container.GetExports<IUIActionService, IUIActionServiceMetadata>().FirstOrDefault(e => e.Metadata.Name == name);
            if (action == null)
            {
                this.Output.WriteLine("not available: no UI action {0}", name);
                return;
            }

            var before = this.ide.GetText(this.ide.CurrentFile);
            action.Value.Execute(new EditorSelection(this.ide.CurrentFile, this.ide.SelectionStart, this.ide.SelectionLength));
            this.ide.SyncFromWorkspace();
            if (this.ide.GetText(this.ide.CurrentFile) != before)
            {
                this.PrintChangedLines((before ?? string.Empty).Replace("\r\n", "\n").Split('\n'));
                this.ide.PrintSelection();
            }
        }

        private void Tests()
        {
            var file = this.Engine.SolutionModel.GetFileModel(this.ide.CurrentFile).File();
            foreach (var analyzer in this.GetExports("IUnitTestAnalyzer").OfType<Telerik.JustCode.TestRunner.Core.IUnitTestAnalyzer>())
            {
                if (!analyzer.IsActiveTestFramework())
                {
                    this.Output.WriteLine("test framework: none active");
                    continue;
                }

                foreach (var test in analyzer.GetTestMethods(file))
                {
                    this.Output.WriteLine("{0}.{1} ({2})", test.ClassName, test.MethodName, test.CodeSpan.StartLine + 1);
                }
            }
        }

        /// <summary>A key in the editor: the typing assistant of the file's language goes first, then the key itself.</summary>
        private void TypeKey(char key)
        {
            var language = FileModel.GetLanguageName(this.ide.CurrentFile);
            var assistant = this.GetExports("ITypingAssistant").FirstOrDefault(a => Equals(a.GetType().GetProperty("LanguageName").GetValue(a), language));
            bool handled = false;
            if (assistant != null && true.Equals(this.Call(assistant, "IsTypingAssistanceEnabled", new string[0])))
            {
                if (key == '\b')
                {
                    handled = true.Equals(this.Call(assistant, "HandleBackspaceHit", new string[0]));
                }
                else if (true.Equals(assistant.GetType().GetMethod("ShouldHandle").Invoke(assistant, new object[] { key })))
                {
                    var handler = (Func<bool>)assistant.GetType().GetMethod("GetKeyHandler").Invoke(assistant, new object[] { key });
                    handled = handler != null && handler();
                }
            }

            // The editor's own backspace runs after the assistant's: the assistant only removes a closer it added.
            if (!handled || key == '\b')
            {
                var text = this.ide.CurrentText;
                int start = this.ide.SelectionStart;
                if (key == '\b')
                {
                    // Backspace with a selection removes nothing in this stub, unlike the Visual
                    // Studio editor, where it deletes the selected text.
                    if (this.ide.SelectionLength == 0 && start > 0)
                    {
                        this.ide.SetText(this.ide.CurrentFile, text.Replace(new TextSpan(start - 1, 1), string.Empty).ToString());
                        this.ide.SetSelection(start - 1, 0);
                    }
                }
                else
                {
                    this.ide.SetText(this.ide.CurrentFile, text.Replace(new TextSpan(start, this.ide.SelectionLength), key.ToString()).ToString());
                    this.ide.SetSelection(start + 1, 0);
                }
            }

            var current = this.ide.CurrentText;
            var line = current.Lines.GetLineFromPosition(this.ide.SelectionStart);
            this.Output.WriteLine(line.ToString());
            this.Output.WriteLine(new string(' ', this.ide.SelectionStart - line.Start) + "^");
        }

        private void Colorize()
        {
            var service = this.GetExports("IDocumentColorizationService").FirstOrDefault();
            if (service == null)
            {
                this.Output.WriteLine("not available: no part exports IDocumentColorizationService");
                return;
            }

            // The IDE colours the documents of its compiler workspace only (the C# files here).
            if (this.CurrentDocument() == null)
            {
                this.Output.WriteLine("not available: nothing to colour in {0}", this.ide.RelativeName(this.ide.CurrentFile));
                return;
            }

            var text = this.ide.CurrentText;
            var result = (Task)this.Call(service, "GetColorizedSpans", new string[0]);
            result.Wait();
            foreach (var span in (IEnumerable)result.GetType().GetProperty("Result").GetValue(result))
            {
                var properties = span.GetType().GetProperties();
                var textSpan = (TextSpan)properties.First(p => p.PropertyType == typeof(TextSpan)).GetValue(span);
                var kind = properties.First(p => p.PropertyType.IsEnum).GetValue(span);
                var position = text.Lines.GetLinePosition(textSpan.Start);
                this.Output.WriteLine("{0}:{1}+{2} {3}", position.Line + 1, position.Character + 1, textSpan.Length, kind);
            }
        }

        private void Settings()
        {
            foreach (var type in this.ide.Startup.SettingsService.RegisteredTypes.OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                this.Output.WriteLine(type.FullName);
            }
        }

        private Type FindSettingsType(string name)
        {
            return this.ide.Startup.SettingsService.RegisteredTypes.FirstOrDefault(t => t.Name == name || t.FullName == name);
        }

        /// <summary>set &lt;Type&gt;.&lt;Field&gt; &lt;value&gt;: writes a settings value as the options dialog does.</summary>
        private void Set(string[] args)
        {
            int dot = args[0].LastIndexOf('.');
            var service = this.ide.Startup.SettingsService;
            var type = this.FindSettingsType(args[0].Substring(0, dot));
            var settings = type == null ? null : service.GetSettingObject(type);

            // An option of a group that a settings object holds (CSharpFormatterSpacesSettings2015.AfterComma).
            var group = type != null ? null : service.RegisteredTypes.SelectMany(t => t.GetFields().Where(f => f.FieldType.Name == args[0].Substring(0, dot)).Select(f => Tuple.Create(t, f))).FirstOrDefault();
            if (group != null)
            {
                type = group.Item2.FieldType;
                settings = group.Item2.GetValue(service.GetSettingObject(group.Item1));
            }

            var member = args[0].Substring(dot + 1);
            var field = type == null ? null : type.GetField(member);
            if (field == null)
            {
                this.Output.WriteLine("error: no setting {0}", args[0]);
                return;
            }

            var current = field.GetValue(settings);
            var option = current == null ? null : current.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(Telerik.JustCode.Settings.Options.ISettingsOption<>));
            object shown;
            if (option != null)
            {
                var value = option.GetProperty("Value");
                value.SetValue(current, Convert(args[1], value.PropertyType));
                shown = value.GetValue(current);
            }
            else
            {
                field.SetValue(settings, Convert(args[1], field.FieldType));
                shown = field.GetValue(settings);
            }

            this.ide.Startup.SettingsService.OnSettingsChanged();
            this.Output.WriteLine("{0}.{1} = {2}", type.Name, member, shown);
        }

        private void Options(string language)
        {
            string root;
            var type = OptionRoots.TryGetValue(language, out root) ? this.FindSettingsType(root) : null;
            if (type == null)
            {
                this.Output.WriteLine("error: no code style settings for {0}", language);
                return;
            }

            var settings = (CodeStyleSettingsBase)this.ide.Startup.SettingsService.GetSettingObject(type);
            foreach (var option in settings.GetAllCodeStyleOptions())
            {
                this.Output.WriteLine("{0} {1}", option.Key.Key, option.Type.Name);
            }
        }

        /// <summary>The file's text as 013's preview formatter gives it, or (dialog) as the options dialog's preview pane shows it.</summary>
        private void Preview(string name, bool dialog)
        {
            var file = this.ide.FindFile(name);
            if (dialog)
            {
                var tabs = this.ide.GetFormatterOptions();
                var service = Telerik.JustCode.JustCodeApplication.Instance.ServiceContainer.GetService<IFormattingService>();
                this.Output.WriteLine(CodeStyleSettingsHelper.FormatPreviewText(service, new FormatterSettingsData { UseTabs = tabs.CSharpKeepTabs, TabSize = tabs.CSharpTabSize, IndentSize = tabs.CSharpIndentSize }, this.ide.GetText(file), "C#"));
                return;
            }

            var formatter = this.ide.Startup.Container.GetExportedValue<IRoslynPreviewFormatter>();
            this.Output.WriteLine(formatter.Format(this.ide.GetText(file), this.ide.Startup.SettingsService, Telerik.JustCode.Common.Language.CSharp));
        }

        private void Metadata(string dll, string type)
        {
            if (!File.Exists(dll))
            {
                dll = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), dll);
            }

            this.Output.Write(InProcessEngineServicesFactory.Instance.MetadataReader.GetMetadataSignatureFileContent(dll, type));
        }
    }

    internal static class AnalyzerArrays
    {
        public static System.Collections.Immutable.ImmutableArray<DiagnosticAnalyzer> ToImmutableArrayOf(this IEnumerable<DiagnosticAnalyzer> analyzers)
        {
            return System.Collections.Immutable.ImmutableArray.CreateRange(analyzers);
        }
    }
}
