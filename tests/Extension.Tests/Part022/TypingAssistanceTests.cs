/*
 * Drives the console IDE with typed keys to check the JavaScript and Visual Basic typing
 * assistants. It covers closing quotes and brackets, typing over closers, backspace inside empty
 * pairs, brace placement from the JavaScript brace settings, and format requests on closing braces
 * and semicolons. The constructor writes a temporary solution with a C#, a JavaScript and a Visual
 * Basic file, starts the IDE on it and switches both assistants on; Dispose stops the IDE and
 * deletes the folder. Most tests go through Type, which loads text holding a | caret marker, sends
 * the keys as console commands and returns the text with the caret marked again. The last two
 * tests build the token managers directly on strings and check token starts, string and comment
 * flags, and parenthesis matching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IdeConsole;
using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.JavaScript;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Services;
using Telerik.JustCode.TypingAssistance;
using Telerik.JustCode.TypingAssistance.TokenManagers;
using Xunit;

namespace Extension.Tests.Part022
{
    /// <summary>Keys typed in JavaScript and Visual Basic files of the console IDE, with the typing assistants on.</summary>
    public class TypingAssistanceTests : IDisposable
    {
        /// <summary>
        /// The folder name includes a Guid, so each test instance gets its own solution folder and
        /// its own cache.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Part022-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects everything the IDE writes; Type checks it for "error:" after each key sequence.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        private readonly ConsoleIde ide;
        private readonly ConsoleCommands commands;

        public TypingAssistanceTests()
        {
            Directory.CreateDirectory(this.folder);
            // app.js and Module.vb start as a single newline; Type replaces their whole text in
            // every test.
            File.WriteAllText(Path.Combine(this.folder, "Main.cs"), "class Main { }\n");
            File.WriteAllText(Path.Combine(this.folder, "app.js"), "\n");
            File.WriteAllText(Path.Combine(this.folder, "Module.vb"), "\n");
            this.ide = new ConsoleIde(this.output);
            // The cache sits inside the temporary folder, so the recursive delete in Dispose
            // removes it along with the solution.
            this.ide.Start(true, AppDomain.CurrentDomain.BaseDirectory, Path.Combine(this.folder, "cache"));
            this.ide.OpenSolution(this.folder);
            this.commands = new ConsoleCommands(this.ide);
            // Both assistants are switched on for every instance;
            // WithTheAssistanceOffTheEditorTypesTheKey turns the JavaScript one back off for its
            // own run.
            this.commands.Execute("set TypingAssistanceSettings.JsUseTypingAssistance true");
            this.commands.Execute("set TypingAssistanceSettings.VbUseTypingAssistance true");
        }

        public void Dispose()
        {
            // Stop is called only while the application still reports itself started; the folder
            // is deleted either way.
            if (JustCodeApplication.Instance.IsApplicationStarted)
            {
                this.ide.Stop();
            }

            Directory.Delete(this.folder, true);
        }

        private JavaScriptFormatterBracePositionSettings BracePositions
        {
            // Read through the settings service on each access, so setting a position's Value in a
            // test changes the live JavaScript brace settings for the keys typed after it.
            get { return this.ide.Startup.SettingsService.Get<JavaScriptCodeStyleSettings>().BracePositionSettings; }
        }

        /// <summary>Puts the text in the file (| is the caret), types the keys and gives the text with the caret.</summary>
        private string Type(string fileName, string text, params string[] keys)
        {
            var file = this.ide.FindFile(fileName);
            this.ide.Open(file);
            // Example: "foo|" gives caret 3 and text "foo". Text without a | gives -1, and Remove
            // then throws, so every input must contain the marker.
            int caret = text.IndexOf('|');
            this.ide.SetText(file, text.Remove(caret, 1));
            // A zero-length selection at the marker's index places the caret there with nothing
            // selected.
            this.ide.SetSelection(caret, 0);
            foreach (var key in keys)
            {
                // "\b" becomes the backspace command and any other key becomes "type". Keys run in
                // order, so ("(", ")") types the opener and then a closer the assistant can step
                // over.
                this.commands.Execute(key == "\b" ? "backspace" : "type " + key);
            }

            // The output buffer accumulates over the whole test, so an error from an earlier call
            // also fails every later Type in that test.
            Assert.DoesNotContain("error:", this.output.ToString());
            // Puts the marker back at the selection start: for "foo()" with SelectionStart 4, the
            // result is "foo(|)".
            return this.ide.GetText(file).Insert(this.ide.SelectionStart, "|");
        }

        [Fact]
        public void JavaScriptClosesQuotesBracketsAndBracesAndTypesOverTheCloser()
        {
            Assert.Equal("foo(|)", this.Type("app.js", "foo|", "("));
            Assert.Equal("foo('|')", this.Type("app.js", "foo|", "(", "'"));
            // The second key is the closer that was just inserted, so the caret moves over it and
            // no second ) is added.
            Assert.Equal("foo()|", this.Type("app.js", "foo|", "(", ")"));
            Assert.Equal("var o = {|}", this.Type("app.js", "var o = |", "{"));
            Assert.Equal("var o = {}|", this.Type("app.js", "var o = |", "{", "}"));
        }

        [Fact]
        public void JavaScriptQuoteIsDoubledOnlyWithRoomAfterItAndOutsideStrings()
        {
            // Before a semicolon the token before the caret decides: not after a string.
            Assert.Equal("var s = \"|\";", this.Type("app.js", "var s = |;", "\""));
            Assert.Equal("var s = \"a\"\"|;", this.Type("app.js", "var s = \"a\"|;", "\""));
            // Before a word, inside a string or a comment the quote is typed alone.
            Assert.Equal("x = \"|abc", this.Type("app.js", "x = |abc", "\""));
            Assert.Equal("x = 'a\"| b'", this.Type("app.js", "x = 'a| b'", "\""));
            Assert.Equal("// it'| is", this.Type("app.js", "// it| is", "'"));
            // An opening parenthesis inside a string is typed alone, with no closer added.
            Assert.Equal("f(\"(|\")", this.Type("app.js", "f(\"|\")", "("));
        }

        /// <summary>
        /// Inside an empty pair the assistant removes the closing character and leaves the
        /// opening one to the editor's own backspace, which follows it.
        /// </summary>
        [Fact]
        public void JavaScriptBackspaceInsideAnEmptyPairRemovesTheClosingOne()
        {
            // Picks the JavaScript assistant from the exported ITypingAssistant instances; Single
            // fails the test if there is none or more than one.
            var assistant = this.commands.GetExports("ITypingAssistant").Cast<ITypingAssistant>().Single(a => a.LanguageName == "JavaScript");

            // The handled cases show only what the assistant itself does: the closer is gone and
            // the opener stays, because the editor's own backspace is not run here.
            Assert.Equal("x = '|;", this.Backspace(assistant, "x = '|';", true));
            Assert.Equal("f(|", this.Backspace(assistant, "f(|)", true));
            // A caret between two pairs of quotes, or after a non-empty string, is not inside an
            // empty pair, so the text is unchanged and false is returned.
            Assert.Equal("x = ''|'';", this.Backspace(assistant, "x = ''|'';", false));
            Assert.Equal("x = 'a|';", this.Backspace(assistant, "x = 'a|';", false));
        }

        private string Backspace(ITypingAssistant assistant, string text, bool handled)
        {
            // Type with no keys only loads the text and places the caret.
            this.Type("app.js", text);
            // Calls the assistant directly, outside the console command path, and checks whether
            // it reports the key as handled.
            Assert.Equal(handled, assistant.HandleBackspaceHit(this.ide.SelectionSpan));
            return this.ide.GetText(this.ide.CurrentFile).Insert(this.ide.SelectionStart, "|");
        }

        [Fact]
        public void JavaScriptOpeningBraceMovesToANewLineAsItsConstructSays()
        {
            // With the default settings the brace stays on the if line.
            Assert.Equal("  if (x) {|}", this.Type("app.js", "  if (x) |", "{"));

            // With NewLine for if/else, the brace goes to the next line with the statement line's
            // indentation: "  if (x)" is followed by "\n  {".
            this.BracePositions.IfElseBracePosition.Value = BracePosition.NewLine;
            Assert.Equal("  if (x)\n  {|}", this.Type("app.js", "  if (x) |", "{"));
            // A brace with nothing before it on the line, and a brace after while, are not moved
            // by the if/else setting.
            Assert.Equal("  {|}", this.Type("app.js", "  |", "{"));
            Assert.Equal("while (x) {|}", this.Type("app.js", "while (x) |", "{"));

            // The foreach setting moves the brace after a for-in header; the three-part for loop
            // is not a foreach statement and keeps its brace in place.
            this.BracePositions.ForeachStatementBracePosition.Value = BracePosition.NewLineIndented;
            Assert.Equal("for (a in b)\n{|}", this.Type("app.js", "for (a in b) |", "{"));
            Assert.Equal("for (i = 0; i < n; i++) {|}", this.Type("app.js", "for (i = 0; i < n; i++) |", "{"));

            this.BracePositions.ObjectLiteralBracePosition.Value = BracePosition.NewLine;
            // With the object literal setting, a brace after the assignment = moves to a new line;
            // a brace after the comparison == or inside a string does not.
            Assert.Equal("x =\n{|}", this.Type("app.js", "x = |", "{"));
            Assert.Equal("x == {|}", this.Type("app.js", "x == |", "{"));
            Assert.Equal("var s = '{|'", this.Type("app.js", "var s = '|'", "{"));
        }

        [Fact]
        public void WithTheAssistanceOffTheEditorTypesTheKey()
        {
            // Turning the setting off through the console makes both ( and ' come through
            // unpaired.
            this.commands.Execute("set TypingAssistanceSettings.JsUseTypingAssistance false");

            Assert.Equal("foo(|", this.Type("app.js", "foo|", "("));
            Assert.Equal("x = '|", this.Type("app.js", "x = |", "'"));
        }

        [Fact]
        public void VisualBasicClosesQuotesAndBracketsButNeverMovesBracesNorTakesSemicolonsOrApostrophes()
        {
            // These JavaScript brace settings and JsFormatOnSemicolon are switched on so the
            // assertions show the Visual Basic assistant does not follow them.
            this.BracePositions.IfElseBracePosition.Value = BracePosition.NewLine;
            this.BracePositions.FuntionBracePosition.Value = BracePosition.NewLine;
            this.commands.Execute("set TypingAssistanceSettings.JsFormatOnSemicolon true");

            Assert.Equal("x = \"|\"", this.Type("Module.vb", "x = |", "\""));
            Assert.Equal("Foo(|)", this.Type("Module.vb", "Foo|", "("));
            Assert.Equal("If (x) {|}", this.Type("Module.vb", "If (x) |", "{"));
            // Typing } in front of an existing } steps over it in Visual Basic as well.
            Assert.Equal("Dim a = {1}|", this.Type("Module.vb", "Dim a = {1|}", "}"));
            Assert.Equal("x = 1;|", this.Type("Module.vb", "x = 1|", ";"));
            // In Visual Basic an apostrophe starts a comment, so it is not paired.
            Assert.Equal("x = '|", this.Type("Module.vb", "x = |", "'"));
            // In "a"" the doubled quote is an escaped quote inside a string that is still open, so
            // the typed quote closes that string and gets no partner.
            Assert.Equal("x = \"a\"\"\"|", this.Type("Module.vb", "x = \"a\"\"|", "\""));
        }

        [Fact]
        public void ClosingBraceAndSemicolonFormatAsTheSettingsSay()
        {
            // Receives one "language span" entry for each format request that reaches a
            // RecordingEditor.
            var formats = new List<string>();
            foreach (var assistant in this.commands.GetExports("ITypingAssistant").Cast<TypingAssistantBase>())
            {
                // Replaces each exported assistant's editor service for this test; the cast fails
                // if any export is not a TypingAssistantBase.
                assistant.EditorService = new RecordingEditor(this.ide, formats);
            }

            Assert.Equal("f() {\n}|", this.Type("app.js", "f() {\n|", "}"));
            // With the format settings off, typing } makes no request at all.
            Assert.Empty(formats);

            this.commands.Execute("set TypingAssistanceSettings.JsFormatOnClosingBrace true");
            this.commands.Execute("set TypingAssistanceSettings.JsFormatOnSemicolon true");
            this.commands.Execute("set TypingAssistanceSettings.VbFormatOnClosingBrace true");
            Assert.Equal("var g = 1;\nf() {\n  x = 1;\n}|", this.Type("app.js", "var g = 1;\nf() {\n  x = 1;\n|", "}"));
            // The semicolon request covers its line: "  x = 1;" is eight characters, giving
            // (0,0)-(0,8).
            Assert.Equal("  x = 1;|", this.Type("app.js", "  x = 1|", ";"));
            // A semicolon typed inside a string adds no request.
            Assert.Equal("x = ';|'", this.Type("app.js", "x = '|'", ";"));
            // "a = {1}" is seven characters long, giving (0,0)-(0,7); the typed } steps over the
            // existing one and still triggers the Visual Basic request.
            Assert.Equal("a = {1}|", this.Type("Module.vb", "a = {1|}", "}"));
            // Exactly three requests, in typing order: the first, untriggered brace and the
            // semicolon inside the string add nothing.
            Assert.Equal(new[] { "JavaScript (1,0)-(3,1)", "JavaScript (0,0)-(0,8)", "VB (0,0)-(0,7)" }, formats);
        }

        /// <summary>The console's editor, noting the format requests that it does not carry out for these languages.</summary>
        private class RecordingEditor : IEditorService
        {
            private readonly ConsoleIde ide;
            private readonly List<string> formats;

            public RecordingEditor(ConsoleIde ide, List<string> formats)
            {
                this.ide = ide;
                this.formats = formats;
            }

            public event EventHandler<FilePathEventArgs> FileActivated
            {
                // The events and text operations pass straight through to the console IDE, so the
                // assistants still edit the real buffer.
                add { this.ide.FileActivated += value; }
                remove { this.ide.FileActivated -= value; }
            }

            public event EventHandler<FilePathEventArgs> FileClosed
            {
                add { this.ide.FileClosed += value; }
                remove { this.ide.FileClosed -= value; }
            }

            public FilePath GetCurrentFile()
            {
                return this.ide.GetCurrentFile();
            }

            public string GetEditorFileContent(FilePath filePath, CodeSpan span)
            {
                return this.ide.GetEditorFileContent(filePath, span);
            }

            public void ReplaceTextRegion(FilePath filePath, CodeSpan span, string text)
            {
                this.ide.ReplaceTextRegion(filePath, span, text);
            }

            public ITextView GetOpenTextView(FilePath filePath)
            {
                return this.ide.GetOpenTextView(filePath);
            }

            public void FormatRegion(FilePath filePath, CodeSpan span, VsFormatterLanguage language)
            {
                // Records the language and the span's text form instead of formatting; these
                // strings are what the test compares.
                this.formats.Add(language + " " + span);
            }
        }

        [Fact]
        public void JavaScriptTokensKeepStringsWithEscapesAndCommentsWhole()
        {
            // The string contains an escaped quote, a ( inside a block comment and a ( inside the
            // trailing line comment.
            var manager = new JavaScriptTokenManager(FilePath.None, "s = \"a\\\"b\" /* c ( */ + f(g(1), 'x') // (\n");

            // s at 0, = at 2, the whole string from 4 (the escaped quote at 6 does not end it),
            // the block comment from 11, and + at 21.
            Assert.Equal(new[] { 0, 2, 4, 11, 21 }, Enumerable.Range(0, 5).Select(manager.GetTokenStart));
            Assert.True(manager.IsStringOrComment(2));
            Assert.True(manager.IsStringOrComment(3));
            // Token index 5 is f, which follows s, =, the string, the comment and +.
            Assert.Equal(manager.IdentifierToken, manager.GetTokenAt(5));
            // Tokens 6 to 13 are ( g ( 1 ) , 'x' ): the ) at 13 pairs with the ( at 6, skipping
            // g(1) and ignoring the parentheses in the comments.
            Assert.Equal(6, manager.GetMatchingOpeningParanthesisTokenIndex(13));
            // The last character falls inside the line comment.
            Assert.True(manager.IsInStringOrComment(manager.Content.Length - 1));
            // Offset 4, the string's opening quote, is reported as outside the string.
            Assert.False(manager.IsInStringOrComment(4));
            // Token 0 is s, which has no matching opener, so the result is -1.
            Assert.Equal(-1, manager.GetMatchingOpeningParanthesisTokenIndex(0));

            var loop = new JavaScriptTokenManager(FilePath.None, "for (var k in f(a, b)) for (i = 0; i in c; i++)");
            // Tokens are for ( var k in f ( a , b ) ), so 11 closes the for-in header, one past
            // the call's ) at 10. The last ) closes a three-part for whose middle clause uses in,
            // and that does not count as foreach.
            Assert.True(loop.IsClosingParanthesisOfForeachStatement(11));
            Assert.False(loop.IsClosingParanthesisOfForeachStatement(loop.Count - 1));
        }

        [Fact]
        public void VisualBasicTokensDoubleQuotesInStringsAndTakeRemInAnyCase()
        {
            var manager = new VBTokenManager(FilePath.None, "x = \"a\"\"b\" ' c (\nRem d \"\ny = \"open");

            // x at 0, = at 2, a string from 4 that keeps its doubled quote, a ' comment from 11
            // and a Rem comment from 17 (each ending at its line's end), then y at 25, = at 27 and
            // an unterminated string from 29.
            Assert.Equal(new[] { 0, 2, 4, 11, 17, 25, 27, 29 }, Enumerable.Range(0, manager.Count).Select(manager.GetTokenStart));
            Assert.True(manager.IsStringOrComment(2));
            Assert.True(manager.IsStringOrComment(3));
            Assert.True(manager.IsStringOrComment(4));
            // The position equal to the content length, after the unterminated string, still
            // counts as inside it.
            Assert.True(manager.IsInStringOrComment(manager.Content.Length));
        }
    }
}
