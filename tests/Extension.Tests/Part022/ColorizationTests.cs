/*
 * Tests C# identifier colouring and classification tags through a console IDE. The constructor
 * writes Shop.cs and notes.xml into a fresh temporary folder, starts a ConsoleIde that prints into
 * a StringWriter, and opens that folder as the solution. ConsoleCommands then runs commands
 * against that IDE. Since output keeps accumulating from start-up on, tests either compare its end
 * or only the text after a recorded length. Dispose stops the IDE if the application is still
 * started and deletes the folder, cache included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IdeConsole;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Telerik.JustCode;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.VS10Integration.Editor.Tagging;
using Telerik.JustCode.VS14SpecificIntegration.Colorization;
using Xunit;

namespace Extension.Tests.Part022
{
    /// <summary>The identifier colouring of a C# file in the console IDE, and its tags across edits.</summary>
    public class ColorizationTests : IDisposable
    {
        /// <summary>
        /// The trailing comments number the lines; the "line:column" keys in the colouring test
        /// count from them.
        /// </summary>
        private const string Shop =
            "using System;\n" +                                                   // 1
            "static class Ext\n" +                                                // 2
            "{\n" +                                                               // 3
            "    public static int Twice(this int value) { return value * 2; }\n" + // 4
            "}\n" +                                                               // 5
            "class Shop\n" +                                                      // 6
            "{\n" +                                                               // 7
            "    const int Max = 3;\n" +                                          // 8
            "    int count;\n" +                                                  // 9
            "    event EventHandler Changed;\n" +                                 // 10
            "    int Total(int price)\n" +                                        // 11
            "    {\n" +                                                           // 12
            "        var sum = price * Max + count;\n" +                          // 13
            "        Changed(this, EventArgs.Empty);\n" +                         // 14
            "        return sum.Twice() + Missing;\n" +                           // 15
            "    }\n" +                                                           // 16
            "}\n";                                                                // 17

        /// <summary>
        /// A new GUID per fixture instance keeps folders of separate test runs apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Part022-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter output = new StringWriter();
        private readonly ConsoleIde ide;
        private readonly ConsoleCommands commands;

        public ColorizationTests()
        {
            Directory.CreateDirectory(this.folder);
            File.WriteAllText(Path.Combine(this.folder, "Shop.cs"), Shop);
            File.WriteAllText(Path.Combine(this.folder, "notes.xml"), "<notes />\n");
            this.ide = new ConsoleIde(this.output);
            // The cache lives inside the test folder, so deleting the folder in Dispose removes it
            // as well.
            this.ide.Start(true, AppDomain.CurrentDomain.BaseDirectory, Path.Combine(this.folder, "cache"));
            this.ide.OpenSolution(this.folder);
            this.commands = new ConsoleCommands(this.ide);
        }

        public void Dispose()
        {
            if (JustCodeApplication.Instance.IsApplicationStarted)
            {
                this.ide.Stop();
            }

            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void ColorizeSaysThereIsNothingToColourInAFileThatIsNotCSharp()
        {
            this.commands.Execute("open notes.xml");
            this.commands.Execute("colorize");

            // Only the end is compared because the writer also holds everything printed since
            // start-up.
            Assert.EndsWith("file: notes.xml (XML)\nnot available: nothing to colour in notes.xml\n", this.output.ToString().Replace("\r", string.Empty));
        }

        [Fact]
        public void ColorizeGivesTheKindOfEachDeclaredAndUsedIdentifier()
        {
            var before = this.output.ToString().Length;
            this.commands.Execute("colorize");
            // Each output line is split on spaces. The text before '+' in the first word becomes
            // the key, the second word is the kind, and ToDictionary throws if a key repeats.
            var spans = this.output.ToString().Substring(before).Replace("\r", string.Empty)
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split(' ')).ToDictionary(p => p[0].Split('+')[0], p => p[1]);

            var expected = new Dictionary<string, string>
            {
                { "4:23", "ExtensionMethod" }, { "4:38", "Parameter" }, { "4:54", "Parameter" },
                { "8:15", "Constant" }, { "9:9", "Field" }, { "10:24", "Event" },
                { "11:9", "Method" }, { "11:19", "Parameter" },
                { "13:13", "LocalVariable" }, { "13:19", "Parameter" }, { "13:27", "Constant" }, { "13:33", "Field" },
                { "14:9", "Event" }, { "14:33", "Field" },
                { "15:16", "LocalVariable" }, { "15:20", "ExtensionMethod" },
            };
            // Compares only the expected keys, both sides ordered by key, so the order of output
            // lines does not matter.
            Assert.Equal(expected.OrderBy(p => p.Key), spans.Where(p => expected.ContainsKey(p.Key)).OrderBy(p => p.Key));

            // Types, namespaces and a name that binds to nothing get no colour.
            Assert.DoesNotContain("15:30", spans.Keys);
            // 14:23 is EventArgs, 10:11 is EventHandler and 15:30 is Missing, which binds to
            // nothing.
            Assert.DoesNotContain("14:23", spans.Keys);
            Assert.DoesNotContain("10:11", spans.Keys);
            // Matching counts mean no span was coloured beyond the sixteen expected ones.
            Assert.Equal(expected.Count, spans.Count);
        }

        [Fact]
        public void ColorizingStopsWhenCancelled()
        {
            var service = (IDocumentColorizationService)this.commands.GetExports("IDocumentColorizationService").Single();
            var document = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.Single().Documents.Single();

            // The token is already cancelled, so the returned task is expected to fail with an
            // OperationCanceledException when its result is read.
            var task = service.GetColorizedSpans(this.ide.Startup.Engine.Engine.Model.RoslynService, document, new CancellationToken(true));

            Assert.ThrowsAny<OperationCanceledException>(() => task.GetAwaiter().GetResult());
        }

        [Fact]
        public void TagsFollowTheEditsMadeAfterThem()
        {
            var file = this.ide.FindFile("Shop.cs");
            var view = this.ide.GetOpenTextView(file);
            var first = view.TextSnapshot;
            var tags = new TagSpanCollection<JcClassificationTag>();
            // The tag covers offsets 100 to 104 of the first snapshot.
            tags.Add(new JcClassificationTag(new TestClassification(), new SnapshotSpan(first, 100, 5)));

            // Prepending "// new\n" adds 7 characters, so offset 100 moves to 107 in the new
            // snapshot.
            this.ide.SetText(file, "// new\n" + Shop);
            var second = view.TextSnapshot;

            // The query covers 106–107 and overlaps the moved tag at 107–111. The tag is expected
            // to come back translated into the second snapshot.
            var found = tags.IntersectWith(new NormalizedSnapshotSpanCollection(new SnapshotSpan(second, 106, 2))).Single();
            Assert.Equal(new Span(107, 5), found.Span.Span);
            Assert.Same(second, found.Span.Snapshot);
            // 100–104 in the new snapshot no longer overlaps the tag, so nothing is found.
            Assert.Empty(tags.IntersectWith(new NormalizedSnapshotSpanCollection(new SnapshotSpan(second, 100, 5))));
        }

        /// <summary>
        /// A minimal classification type named "test" with no base types, used only to build a tag.
        /// </summary>
        private class TestClassification : IClassificationType
        {
            public string Classification
            {
                get { return "test"; }
            }

            public IEnumerable<IClassificationType> BaseTypes
            {
                get { return Enumerable.Empty<IClassificationType>(); }
            }

            public bool IsOfType(string type)
            {
                return type == "test";
            }
        }
    }
}
