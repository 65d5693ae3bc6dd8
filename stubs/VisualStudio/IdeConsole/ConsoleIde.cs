// Stand-in for the IDE (Visual Studio): the console's IDE. It opens a folder as the solution, keeps
// the text of its files (the C# ones also in the compiler workspace), the current file, caret and
// selection, hands the extension the IDE's services and prints what the IDE's UI would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text.Editor;
using System.ComponentModel.Composition.Hosting;
using Telerik.JustCode.Application.Services;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Callback;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.ModuleFactory;
using Telerik.JustCode.Services;

namespace IdeConsole
{
    public class ConsoleIde : IEditorService, ISelectionContextService, ICommandService, IApplicationService, IVsFormatterOptionsHelper, IUserInterfaceHost, IVisualStudioCompontentsService
    {
        /// <summary>The IDE's own parts: the console has none of the IDE's editor parts.</summary>
        private readonly CompositionContainer ideParts = new CompositionContainer();
        private readonly Dictionary<FilePath, string> texts = new Dictionary<FilePath, string>();
        private readonly Dictionary<FilePath, SourceText> workspaceTexts = new Dictionary<FilePath, SourceText>();
        private readonly Dictionary<FilePath, EditorBuffer> buffers = new Dictionary<FilePath, EditorBuffer>();
        private readonly Dictionary<string, object> ideOptions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private EnvDTE._DTE dte;

        public ConsoleIde(TextWriter output)
        {
            this.Output = output;
            this.Startup = new JustCodeStartup();
            this.CurrentFile = FilePath.None;
        }

        public event EventHandler<FilePathEventArgs> FileActivated;

        public event EventHandler<FilePathEventArgs> FileClosed;

        public TextWriter Output { get; private set; }

        public JustCodeStartup Startup { get; private set; }

        public string Folder { get; private set; }

        public IEnumerable<FilePath> Files
        {
            get { return this.texts.Keys; }
        }

        public FilePath CurrentFile { get; private set; }

        /// <summary>The selection's start offset and length; the caret is at the start.</summary>
        public int SelectionStart { get; private set; }

        public int SelectionLength { get; private set; }

        public EnvDTE._DTE ApplicationObject
        {
            get { return this.dte ?? (this.dte = this.CreateDte()); }
        }

        /// <summary>Starts the extension as the IDE does when it loads it.</summary>
        public void Start(bool enabled, string homeDirectory, string mefCacheDirectory)
        {
            this.Startup.Start(new IdeServices
            {
                EditorService = this,
                SelectionContextService = this,
                CommandService = this,
                ApplicationService = this,
                FormatterOptionsHelper = this,
                UserInterfaceHost = this,
                VisualStudioComponents = this,
                HomeDirectory = homeDirectory,
                MefCacheDirectory = mefCacheDirectory,
                VisualStudioMajorVersion = 14,
                IsEnabled = enabled,
            });
            int modules = this.Startup.Engine == null ? 0 : this.Startup.Engine.Engine.Modules.Count;
            this.Output.WriteLine("started: {0} engine modules, {1} parts", modules, this.Startup.Container.Catalog.Parts.Count());
        }

        /// <summary>Opens every file of the folder; the C# files form one project of the workspace.</summary>
        public void OpenSolution(string folder)
        {
            this.Folder = Path.GetFullPath(folder);
            this.texts.Clear();
            this.buffers.Clear();
            this.workspaceTexts.Clear();
            var workspace = JustCodeRoslynWorkspace.Instance;
            workspace.ClearSolution();
            var projectId = ProjectId.CreateNewId();
            var references = new[] { typeof(object), typeof(Uri), typeof(Enumerable) }.Select(t => MetadataReference.CreateFromFile(t.Assembly.Location));
            workspace.AddProject(ProjectInfo.Create(projectId, VersionStamp.Create(), "Solution", "Solution", LanguageNames.CSharp, metadataReferences: references));
            foreach (var path in Directory.GetFiles(this.Folder, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
            {
                var text = File.ReadAllText(path);
                this.texts[new FilePath(path)] = text;
                if (string.Equals(Path.GetExtension(path), ".cs", StringComparison.OrdinalIgnoreCase))
                {
                    workspace.AddDocument(DocumentInfo.Create(DocumentId.CreateNewId(projectId), Path.GetFileName(path), loader: TextLoader.From(TextAndVersion.Create(SourceText.From(text), VersionStamp.Create(), path)), filePath: path));
                }
            }

            this.Output.WriteLine("solution: {0} files", this.texts.Count);
            this.Startup.OnSolutionOpened();
            var first = this.texts.Keys.FirstOrDefault(f => f.Path.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)) ?? this.texts.Keys.FirstOrDefault();
            if (first != null)
            {
                this.Open(first);
            }
        }

        /// <summary>The IDE's Add Reference: a file (in the solution's folder or the framework's) or an assembly the runtime finds by name.</summary>
        public string AddReference(string name)
        {
            var path = new[] { Path.Combine(this.Folder, name), Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), name) }.FirstOrDefault(File.Exists);
#pragma warning disable 618 // a name without version, as the IDE's Add Reference dialog lists it
            path = path ?? System.Reflection.Assembly.LoadWithPartialName(name)?.Location;
#pragma warning restore 618
            if (path == null)
            {
                throw new FileNotFoundException("no assembly " + name);
            }

            var project = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.First();
            JustCodeRoslynWorkspace.Instance.TryApplyChanges(project.AddMetadataReference(MetadataReference.CreateFromFile(path)).Solution);
            return path;
        }

        public void Stop()
        {
            this.Startup.Stop();
            this.Output.WriteLine("stopped");
        }

        public FilePath FindFile(string name)
        {
            return this.texts.Keys.FirstOrDefault(f => string.Equals(Path.GetFileName(f.Path), name, StringComparison.OrdinalIgnoreCase))
                ?? this.texts.Keys.FirstOrDefault(f => f.Path.EndsWith(name.Replace('/', Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase));
        }

        public void Open(FilePath file)
        {
            this.CurrentFile = file;
            this.SetSelection(0, 0);
            this.Output.WriteLine("file: {0} ({1})", Path.GetFileName(file.Path), FileModel.GetLanguageName(file));
            var handler = this.FileActivated;
            if (handler != null)
            {
                handler(this, new FilePathEventArgs(file));
            }
        }

        public string GetText(FilePath file)
        {
            string text;
            return this.texts.TryGetValue(file, out text) ? text : null;
        }

        /// <summary>Sets the file's text in the editor and, for a C# file, in the workspace.</summary>
        public void SetText(FilePath file, string text)
        {
            this.TakeText(file, text, null);
            var workspace = JustCodeRoslynWorkspace.Instance;
            var document = workspace.CurrentSolution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => new FilePath(d.FilePath) == file);
            if (document != null && document.GetTextAsync().Result.ToString() != text)
            {
                var sourceText = SourceText.From(text);
                workspace.TryApplyChanges(document.WithText(sourceText).Project.Solution);
                this.workspaceTexts[file] = sourceText;
            }
        }

        /// <summary>Takes the workspace's text of each C# file after the extension changed the solution.</summary>
        public void SyncFromWorkspace()
        {
            var documents = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.SelectMany(p => p.Documents).ToList();
            this.FollowRename(documents);
            foreach (var document in documents)
            {
                // The workspace's text keeps the changes made from the text it had before, when it was made from it.
                var file = new FilePath(document.FilePath);
                var text = document.GetTextAsync().Result;
                SourceText before;
                var changes = this.workspaceTexts.TryGetValue(file, out before) && before != text ? text.GetTextChanges(before) : null;
                this.workspaceTexts[file] = text;
                this.TakeText(file, text.ToString(), changes);
            }
        }

        /// <summary>A C# file that left the workspace as a new one came in was renamed: like the IDE, the editor renames it and keeps it open.</summary>
        private void FollowRename(IList<Document> documents)
        {
            var gone = this.texts.Keys.FirstOrDefault(f => f.Path.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) && !documents.Any(d => new FilePath(d.FilePath) == f));
            var added = documents.Select(d => new FilePath(d.FilePath)).FirstOrDefault(f => !this.texts.ContainsKey(f));
            if (gone == null || added == null)
            {
                return;
            }

            this.texts[added] = this.texts[gone];
            this.texts.Remove(gone);
            this.workspaceTexts.Remove(gone);
            this.buffers.Remove(gone);
            if (this.CurrentFile == gone)
            {
                this.CurrentFile = added;
            }

            this.Output.WriteLine("renamed {0} -> {1}", this.RelativeName(gone), this.RelativeName(added));
        }

        /// <summary>The editor's new text of a file; its buffer gets a new version and the caret moves with the edits before it.</summary>
        private void TakeText(FilePath file, string text, IReadOnlyList<TextChange> changes)
        {
            string old;
            if (this.texts.TryGetValue(file, out old) && old == text)
            {
                return;
            }

            if (old != null && (changes == null || changes.Count == 0 || (changes.Count == 1 && changes[0].Span.Length == old.Length)))
            {
                changes = new[] { EditorBuffer.Diff(old, text) };
            }

            int start = this.SelectionStart;
            int end = start + this.SelectionLength;
            foreach (var change in old != null ? changes.Reverse() : Enumerable.Empty<TextChange>())
            {
                int delta = change.NewText.Length - change.Span.Length;
                end = change.Span.End <= end ? end + delta : Math.Min(end, change.Span.Start + change.NewText.Length);
                start = change.Span.End <= start ? start + delta : Math.Min(start, change.Span.Start + change.NewText.Length);
            }

            this.texts[file] = text;
            EditorBuffer buffer;
            if (this.buffers.TryGetValue(file, out buffer))
            {
                buffer.Update(text, changes);
            }

            // The buffer has the new text first: the caret's listeners read it.
            if (old != null && file == this.CurrentFile)
            {
                this.SetSelection(Math.Min(start, text.Length), Math.Max(0, Math.Min(end, text.Length) - Math.Min(start, text.Length)));
            }
        }

        public SourceText CurrentText
        {
            get { return SourceText.From(this.GetText(this.CurrentFile) ?? string.Empty); }
        }

        public void SetSelection(int start, int length)
        {
            this.SelectionStart = start;
            this.SelectionLength = length;
            EditorBuffer buffer;
            if (this.buffers.TryGetValue(this.CurrentFile, out buffer))
            {
                buffer.MoveCaret(start);
            }
        }

        public CodeSpan SelectionSpan
        {
            get
            {
                var text = this.CurrentText;
                var start = text.Lines.GetLinePosition(this.SelectionStart);
                var end = text.Lines.GetLinePosition(this.SelectionStart + this.SelectionLength);
                return new CodeSpan(start.Line, start.Character, end.Line, end.Character);
            }
        }

        public int ToOffset(FilePath file, int line, int column)
        {
            var lines = SourceText.From(this.GetText(file) ?? string.Empty).Lines;
            var textLine = lines[Math.Max(0, Math.Min(line, lines.Count - 1))];
            return Math.Min(textLine.Start + Math.Max(0, column), textLine.End);
        }

        public void PrintSelection()
        {
            var span = this.SelectionSpan;
            this.Output.WriteLine("selection: {0}:{1}-{2}:{3} '{4}'", span.StartLine + 1, span.StartColumn + 1, span.EndLine + 1, span.EndColumn + 1, this.CurrentText.ToString(new TextSpan(this.SelectionStart, this.SelectionLength)));
        }

        // IEditorService

        public FilePath GetCurrentFile()
        {
            return this.CurrentFile;
        }

        public string GetEditorFileContent(FilePath filePath, CodeSpan span)
        {
            var text = SourceText.From(this.GetText(filePath) ?? string.Empty);
            if (!span.Exists)
            {
                return text.ToString();
            }

            return text.ToString(TextSpan.FromBounds(Position(text, span.StartLine, span.StartColumn), Position(text, span.EndLine, span.EndColumn)));
        }

        public void ReplaceTextRegion(FilePath filePath, CodeSpan span, string newText)
        {
            var text = SourceText.From(this.GetText(filePath) ?? string.Empty);
            this.SetText(filePath, text.Replace(TextSpan.FromBounds(Position(text, span.StartLine, span.StartColumn), Position(text, span.EndLine, span.EndColumn)), newText).ToString());
        }

        /// <summary>Like the IDE's editor, a span reaching past either end of the text is cut at that end.</summary>
        private static int Position(SourceText text, int line, int column)
        {
            if (line < 0)
            {
                return 0;
            }

            return line >= text.Lines.Count ? text.Length : Math.Max(0, Math.Min(text.Length, text.Lines[line].Start + column));
        }

        public ITextView GetOpenTextView(FilePath filePath)
        {
            EditorBuffer buffer;
            if (!this.buffers.TryGetValue(filePath, out buffer) && this.texts.ContainsKey(filePath))
            {
                this.buffers[filePath] = buffer = new EditorBuffer(this, filePath);
            }

            return buffer == null ? null : buffer.View;
        }

        /// <summary>The IDE formats C# with the compiler's formatter; it has no formatter of the other languages here.</summary>
        public void FormatRegion(FilePath filePath, CodeSpan span, VsFormatterLanguage language)
        {
            var document = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => new FilePath(d.FilePath) == filePath);
            if (language != VsFormatterLanguage.CSharp || document == null)
            {
                return;
            }

            var text = document.GetTextAsync().Result;
            var textSpan = TextSpan.FromBounds(text.Lines.GetPosition(new LinePosition(span.StartLine, span.StartColumn)), text.Lines.GetPosition(new LinePosition(span.EndLine, span.EndColumn)));
            var formatted = Formatter.FormatAsync(document, textSpan).Result;
            this.SetText(filePath, formatted.GetTextAsync().Result.ToString());
        }

        // ISelectionContextService

        public SelectionContext GetCurrentSelection()
        {
            if (this.CurrentFile.IsNone)
            {
                return new SelectionContext();
            }

            return new SelectionContext(this.CurrentFile, this.SelectionSpan, this.SelectionStart, this.SelectionLength);
        }

        // ICommandService

        public void ExecuteCommand(Guid commandGroup, int commandId)
        {
            // The command is only printed, not run, whereas Visual Studio carries out the command
            // that a command group and id name.
            this.Output.WriteLine("IDE command {0:B} {1}", commandGroup, commandId);
        }

        // IVsFormatterOptionsHelper: the IDE's editor settings (spaces, size 4).

        public VSFormatterOptions GetFormatterOptions()
        {
            // These values are fixed and never read any setting, whereas Visual Studio reports the
            // tab and indent settings the user chose in its text editor options.
            return new VSFormatterOptions { CSharpKeepTabs = false, CSharpTabSize = 4, CSharpIndentSize = 4, VisualBasicKeepTabs = false, VisualBasicTabSize = 4, VisualBasicIndentSize = 4 };
        }

        // IVisualStudioCompontentsService

        public T GetExportedValue<T>()
        {
            // The container holds no parts, so this throws for every T, as MEF does when no export
            // matches, where Visual Studio hands back its editor components.
            return this.ideParts.GetExportedValue<T>();
        }

        public IEnumerable<Lazy<T, TMetadata>> GetExports<T, TMetadata>()
        {
            // With no parts in the container, this always gives an empty sequence.
            return this.ideParts.GetExports<T, TMetadata>();
        }

        // IUserInterfaceHost

        public void ShowPopup(string title, FilePath file, CodeSpan anchor, SourceEntity root, IList<SourceEntity> items)
        {
            this.Output.WriteLine("popup: {0}", title);
            if (root != null)
            {
                this.PrintEntity(root, 1);
            }

            foreach (var item in items ?? new List<SourceEntity>())
            {
                this.PrintEntity(item, root != null ? 2 : 1);
            }
        }

        public void ShowFindResults(string title, IList<SourceEntity> entities)
        {
            this.Output.WriteLine("find results: {0}:", title.TrimEnd(':'));
            foreach (var entity in entities)
            {
                var line = entity as Telerik.JustCode.CommonLanguageModel.Abstraction.LineContentSourceEntity;
                string access = line != null && line.AccessType != 0 ? " [" + line.AccessType + "]" : string.Empty;
                this.Output.WriteLine("  {0}({1}): {2}{3}", this.RelativeName(entity.Filepath), entity.IdentifierSpan.StartLine + 1, (entity.Name ?? string.Empty).Trim(), access);
            }
        }

        public void ShowError(string message)
        {
            this.Output.WriteLine("error: {0}", message);
        }

        /// <summary>Released each time a background search's progress popup closes.</summary>
        public System.Threading.SemaphoreSlim SearchEnded { get; } = new System.Threading.SemaphoreSlim(0);

        public void ShowProgress(bool visible)
        {
            if (!visible)
            {
                this.SearchEnded.Release();
            }
        }

        public void Select(FilePath file, CodeSpan span)
        {
            if (file != this.CurrentFile)
            {
                this.Open(file);
            }

            int start = this.ToOffset(file, span.StartLine, span.StartColumn);
            int end = this.ToOffset(file, span.EndLine, span.EndColumn);
            this.SetSelection(Math.Min(start, end), Math.Abs(end - start));
            this.PrintSelection();
        }

        public string RelativeName(FilePath file)
        {
            if (file == null || file.IsNone)
            {
                return string.Empty;
            }

            return this.Folder != null && file.Path.StartsWith(this.Folder, StringComparison.OrdinalIgnoreCase) ? file.Path.Substring(this.Folder.Length).TrimStart(Path.DirectorySeparatorChar, '/') : file.Path;
        }

        private void PrintEntity(SourceEntity entity, int depth)
        {
            var place = entity.Filepath == null || entity.Filepath.IsNone ? string.Empty : string.Format(" {0}:{1}:{2}", this.RelativeName(entity.Filepath), entity.IdentifierSpan.StartLine + 1, entity.IdentifierSpan.StartColumn + 1);
            this.Output.WriteLine("{0}{1} ({2}){3}", new string(' ', depth * 2), entity.Name, entity.Kind, place);
            foreach (var child in entity.Children ?? new List<SourceEntity>())
            {
                this.PrintEntity(child, depth + 1);
            }
        }

        /// <summary>The IDE's automation object: only its option pages (Properties[category, page]) are played.</summary>
        private EnvDTE._DTE CreateDte()
        {
            Func<object[], object> properties = args =>
            {
                string page = args[0] + "/" + args[1];
                return InterfaceStandIn.Create<EnvDTE.Properties>(new Dictionary<string, Func<object[], object>>
                {
                    { "Item", itemArgs => this.CreateProperty(page + "/" + itemArgs[0]) },
                });
            };
            // The version is always "14.0", whereas Visual Studio's automation object reports the
            // version that is running.
            return InterfaceStandIn.Create<EnvDTE._DTE>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Properties", properties },
                { "get_Version", args => "14.0" },
            });
        }

        /// <summary>An option of an IDE options page; options start off (0) as the IDE's do.</summary>
        private EnvDTE.Property CreateProperty(string key)
        {
            if (!this.ideOptions.ContainsKey(key))
            {
                this.ideOptions[key] = 0;
            }

            return InterfaceStandIn.Create<EnvDTE.Property>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Name", args => key.Substring(key.LastIndexOf('/') + 1) },
                { "get_Value", args => this.ideOptions[key] },
                { "set_Value", args => { this.ideOptions[key] = args[0]; return null; } },
            });
        }
    }
}
