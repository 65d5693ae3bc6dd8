/*
 * Drives the Format and Rename UI actions in two ways: through the console's "open", "select",
 * "format" and "rename" commands, and directly through their exported services with a selection
 * chosen by the test. Lines reads the current file's text with carriage returns removed and splits
 * it on newlines. The tests check formatting of the whole file and of one selection, and check
 * that actions given an out-of-date selection leave the text unchanged.
 */
using System.Linq;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.Common.Roslyn.UIActions;
using Telerik.JustCode.CommonLanguageModel;
using Xunit;

namespace Extension.Tests.Part020
{
    /// <summary>019's Format and Rename actions, as the solution-open composition makes them, through the console's commands.</summary>
    public class FormatAndRenameTests
    {
        private const string Sample =
@"class Fmt
{
void Run( int a ){
if(a>1){a=2;}
    }
  int  Other ( ) { return  1 ; }
}
";

        /// <summary>Runs the started extension's UI action on a selection of the caller's, as a stale IDE request would.</summary>
        private static void Execute(ConsoleSession session, string name, EditorSelection selection)
        {
            // Picks the single IUIActionService export whose metadata Name matches and runs it on
            // the given selection. It then calls SyncFromWorkspace before the caller reads the
            // text.
            session.Ide.Startup.Container.GetExports<IUIActionService, IUIActionServiceMetadata>().Single(e => e.Metadata.Name == name).Value.Execute(selection);
            session.Ide.SyncFromWorkspace();
        }

        private static string[] Lines(ConsoleSession session)
        {
            return session.Ide.GetText(session.Ide.CurrentFile).Replace("\r", string.Empty).Split('\n');
        }

        [Fact]
        public void EmptySelectionFormatsTheWholeFileInTheUsersStyle()
        {
            using (var session = new ConsoleSession("Fmt.cs", Sample))
            {
                // With MethodDeclarationBracesNewLine off, the opening brace of Run is expected to
                // stay on its declaration line.
                session.Ide.Startup.SettingsService.Get<CSharpCodeStyleSettings>().NewLines2015.MethodDeclarationBracesNewLine.Value = false;
                session.Run("open Fmt.cs", "caret 1:1", "format");

                // The final empty string comes from the newline at the end of Sample.
                Assert.Equal(new[] { "class Fmt", "{", "    void Run(int a) {", "        if (a > 1) { a = 2; }", "    }", "    int Other() { return 1; }", "}", string.Empty }, Lines(session));
            }
        }

        [Fact]
        public void ASelectionFormatsItsLinesOnly()
        {
            using (var session = new ConsoleSession("Fmt.cs", Sample))
            {
                session.Run("open Fmt.cs", "select 6:3 6:33", "format");

                var lines = Lines(session);
                Assert.Equal("void Run( int a ){", lines[2]);
                Assert.Equal("    int Other() { return 1; }", lines[5]);
            }
        }

        [Fact]
        public void ActionsRunOnlyOnTheCurrentSelection()
        {
            using (var session = new ConsoleSession("Fmt.cs", Sample))
            {
                session.Run("open Fmt.cs", "select 1:1 1:4");
                // This selection at offsets 0,0 differs from the current 1:1–1:4 selection made
                // just before.
                var stale = new EditorSelection(session.Ide.CurrentFile, 0, 0);
                Execute(session, "Format", stale);
                Execute(session, "Rename", stale);
                Assert.Equal(Sample, session.Ide.GetText(session.Ide.CurrentFile));
                // Neither action may change the text or print anything when given the stale
                // selection.
                Assert.Empty(session.Printed());

                // The console's own rename command is expected to print a single line naming the
                // IDE command it issues.
                Assert.Equal(new[] { "IDE command {1496a755-94de-11d0-8c3f-00c04fc2aae2} 1550" }, session.Run("rename"));
            }
        }
    }
}
