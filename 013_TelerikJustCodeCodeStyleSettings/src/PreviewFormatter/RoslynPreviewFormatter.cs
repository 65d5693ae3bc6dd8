/*
 * Formats a C# snippet for a settings preview by parsing it and running the Roslyn formatter with
 * options built from the user's JustCode C# code style settings. The exported formatter accepts
 * only C# and hands the text to one shared inner formatter, which keeps an ad hoc workspace
 * holding a single empty document for its whole lifetime. Each call puts the parsed root into that
 * document's solution and formats it with tabs turned on.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Formatting;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Options;
using Telerik.JustCode.Common;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.Roslyn;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.PreviewFormatter
{
    public interface IRoslynPreviewFormatter
    {
        string Format(string content, IUserSettings userSettings, Language language);
    }

    [Export(typeof(IRoslynPreviewFormatter))]
    internal class RoslynPreviewFormatter : IRoslynPreviewFormatter
    {
        public string Format(string content, IUserSettings userSettings, Language language)
        {
            // Only C# is handled; any other language throws before the settings are read.
            if (language != Language.CSharp)
            {
                throw new ArgumentException($"Roslyn Preview Formatter does not support '{language}' language");
            }

            return RoslynCSharpPreviewFormatter.Instance.Format(content, userSettings);
        }

        private class RoslynCSharpPreviewFormatter
        {
            private const string ProjectName = "PreviewProject";
            private const string DocumentName = "PreviewDocument";

            private readonly DocumentId documentId;

            private Solution solution;

            private RoslynCSharpPreviewFormatter()
            {
                // The one reference, to the assembly that holds object, gives the project a core
                // library; the document starts empty, and each Format call replaces its content.
                var projectInfo = ProjectInfo
                    .Create(
                    ProjectId.CreateNewId(),
                    VersionStamp.Default,
                    ProjectName,
                    ProjectName,
                    LanguageNames.CSharp)
                    .WithMetadataReferences(new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });

                var documentInfo = DocumentInfo.Create(DocumentId.CreateNewId(projectInfo.Id), DocumentName);
                var adHocWorkspace = new AdhocWorkspace();
                adHocWorkspace.AddProject(projectInfo);

                var document = adHocWorkspace.AddDocument(documentInfo);
                this.solution = document.Project.Solution;
                this.documentId = document.Id;
            }

            public string Format(string content, IUserSettings settings)
            {
                var csharpSettings = settings.GetSettingObject<CSharpCodeStyleSettings>();
                var tree = CSharpSyntaxTree.ParseText(content);
                var root = tree.GetRoot();

                // The stored solution is replaced on every call, so successive calls share and
                // overwrite this one document.
                this.solution = this.solution.WithDocumentSyntaxRoot(this.documentId, root);

                // UseTabs is set after the JustCode settings are applied, so it overrides whatever
                // those settings chose for tabs.
                var previewOptions = solution.Workspace.Options.WithJustCodeSettings(csharpSettings)
                    .WithChangedOption(FormattingOptions.UseTabs, LanguageNames.CSharp, true);

                var formattedRoot = Formatter.Format(root, this.solution.Workspace, previewOptions);

                // ToFullString keeps leading and trailing trivia, so the comments and whitespace
                // of the formatted text are returned too.
                return formattedRoot.ToFullString();
            }

            public static readonly RoslynCSharpPreviewFormatter Instance = new RoslynCSharpPreviewFormatter();
        }
    }
}
