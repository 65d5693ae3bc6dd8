using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Callback;
using Telerik.JustCode.ModuleFactory;
using Telerik.JustCode.Services;

namespace Telerik.JustCode
{
    /// <summary>
    /// The extension's package: the IDE loads it once a solution exists, and it starts the
    /// extension with the IDE's services, tells it when a solution opens and stops it on unload.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [Guid(JustCodePackage.PackageGuidString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    public sealed class JustCodePackage : Package
    {
        public const string PackageGuidString = "6c2bd5c4-7f2c-4a39-9b5e-0d4f1d7e5a31";

        private readonly JustCodeStartup startup = new JustCodeStartup();
        private SolutionEvents solutionEvents;

        protected override void Initialize()
        {
            base.Initialize();
            var dte = (_DTE)this.GetService(typeof(DTE));
            var ide = new DteServices(dte);
            string home = Path.GetDirectoryName(typeof(JustCodePackage).Assembly.Location);
            this.startup.Start(new IdeServices
            {
                EditorService = ide,
                SelectionContextService = ide,
                CommandService = ide,
                ApplicationService = ide,
                FormatterOptionsHelper = ide,
                HomeDirectory = home,
                MefCacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JustCode", "MefCache", dte.Version),
                VisualStudioMajorVersion = int.Parse(dte.Version.Split('.')[0]),
                IsEnabled = true,
            });

            this.solutionEvents = dte.Events.SolutionEvents;
            this.solutionEvents.Opened += this.startup.OnSolutionOpened;
            if (dte.Solution != null && dte.Solution.IsOpen)
            {
                this.startup.OnSolutionOpened();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.solutionEvents != null)
                {
                    this.solutionEvents.Opened -= this.startup.OnSolutionOpened;
                }

                this.startup.Stop();
            }

            base.Dispose(disposing);
        }

        /// <summary>The IDE's services to the extension, through the IDE's automation model.</summary>
        private sealed class DteServices : IEditorService, ISelectionContextService, ICommandService, IApplicationService, IVsFormatterOptionsHelper
        {
            private readonly _DTE dte;

            public DteServices(_DTE dte)
            {
                this.dte = dte;
            }

            public event EventHandler<FilePathEventArgs> FileActivated;

            public event EventHandler<FilePathEventArgs> FileClosed;

            public _DTE ApplicationObject
            {
                get { return this.dte; }
            }

            public FilePath GetCurrentFile()
            {
                var document = this.dte.ActiveDocument;
                return document == null ? FilePath.None : new FilePath(document.FullName);
            }

            public string GetEditorFileContent(FilePath filePath, CodeSpan span)
            {
                var text = this.GetTextDocument(filePath);
                if (text == null)
                {
                    return File.ReadAllText(filePath.Path);
                }

                var start = span.Exists ? At(text, span.StartLine, span.StartColumn) : text.StartPoint.CreateEditPoint();
                return span.Exists ? start.GetText(At(text, span.EndLine, span.EndColumn)) : start.GetText(text.EndPoint);
            }

            public void ReplaceTextRegion(FilePath filePath, CodeSpan span, string text)
            {
                var document = this.GetTextDocument(filePath);
                At(document, span.StartLine, span.StartColumn).ReplaceText(At(document, span.EndLine, span.EndColumn), text, 0);
            }

            public ITextView GetOpenTextView(FilePath filePath)
            {
                return null;
            }

            public void FormatRegion(FilePath filePath, CodeSpan span, VsFormatterLanguage language)
            {
                var document = this.GetTextDocument(filePath);
                At(document, span.StartLine, span.StartColumn).SmartFormat(At(document, span.EndLine, span.EndColumn));
            }

            public SelectionContext GetCurrentSelection()
            {
                var document = this.dte.ActiveDocument;
                var selection = document == null ? null : document.Selection as TextSelection;
                if (selection == null)
                {
                    return new SelectionContext();
                }

                var top = selection.TopPoint;
                var bottom = selection.BottomPoint;
                var span = new CodeSpan(top.Line - 1, top.LineCharOffset - 1, bottom.Line - 1, bottom.LineCharOffset - 1);
                return new SelectionContext(new FilePath(document.FullName), span, top.AbsoluteCharOffset - 1, bottom.AbsoluteCharOffset - top.AbsoluteCharOffset);
            }

            public void ExecuteCommand(Guid commandGroup, int commandId)
            {
                object customIn = null;
                object customOut = null;
                this.dte.Commands.Raise(commandGroup.ToString("B"), commandId, ref customIn, ref customOut);
            }

            public VSFormatterOptions GetFormatterOptions()
            {
                var csharp = this.dte.get_Properties("TextEditor", "CSharp");
                var basic = this.dte.get_Properties("TextEditor", "Basic");
                return new VSFormatterOptions
                {
                    CSharpKeepTabs = (bool)csharp.Item("InsertTabs").Value,
                    CSharpTabSize = Convert.ToInt32(csharp.Item("TabSize").Value),
                    CSharpIndentSize = Convert.ToInt32(csharp.Item("IndentSize").Value),
                    VisualBasicKeepTabs = (bool)basic.Item("InsertTabs").Value,
                    VisualBasicTabSize = Convert.ToInt32(basic.Item("TabSize").Value),
                    VisualBasicIndentSize = Convert.ToInt32(basic.Item("IndentSize").Value),
                };
            }

            private TextDocument GetTextDocument(FilePath filePath)
            {
                foreach (Document document in this.dte.Documents)
                {
                    if (new FilePath(document.FullName) == filePath)
                    {
                        return (TextDocument)document.Object("TextDocument");
                    }
                }

                return null;
            }

            private static EditPoint At(TextDocument document, int line, int column)
            {
                var point = document.StartPoint.CreateEditPoint();
                point.MoveToLineAndOffset(line + 1, column + 1);
                return point;
            }
        }
    }
}
