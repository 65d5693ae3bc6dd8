/*
 * Drives the navigation commands of a console-hosted IDE against a temporary folder. The folder
 * holds a small C# type hierarchy, a class that uses it, an XML file and a Visual Basic file.
 * xUnit builds a new instance for each test, so each test gets its own files, IDE and output. The
 * constructor writes the files, starts the IDE, opens the folder as a solution and only then wraps
 * it in ConsoleCommands. Dispose stops the IDE and deletes the folder. Tests send console lines
 * and assert on the slice of the shared StringWriter that those lines produced. Usage searches
 * finish asynchronously, so RunSearch polls that output until the search reports its end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IdeConsole;
using Telerik.JustCode;
using Telerik.JustCode.CodeNavigation;
using Telerik.JustCode.CommonLanguageModel;
using Xunit;

namespace Extension.Tests.Part011
{
    /// <summary>The navigation commands, run in the console IDE on a small C# solution.</summary>
    public class NavigationTests : IDisposable
    {
        /// <summary>
        /// The trailing numbers count the rows that caret positions refer to; positions are
        /// row:column with one-based columns, so Mid's Area starts at 12:28 as the popups print.
        /// IShape, Base, Mid and Leaf form a single chain, while Fault is sealed and reaches IShape
        /// through a base class that lives outside the source.
        /// </summary>
        private const string Shapes =
            "using System;\n" +                                             // 1
            "interface IShape\n" +                                          // 2
            "{\n" +                                                         // 3
            "    double Area();\n" +                                        // 4
            "}\n" +                                                         // 5
            "class Base : IShape\n" +                                       // 6
            "{\n" +                                                         // 7
            "    public virtual double Area() { return 0; }\n" +            // 8
            "}\n" +                                                         // 9
            "class Mid : Base\n" +                                          // 10
            "{\n" +                                                         // 11
            "    public override double Area() { return 1; }\n" +           // 12
            "}\n" +                                                         // 13
            "class Leaf : Mid\n" +                                          // 14
            "{\n" +                                                         // 15
            "    public override double Area() { return 2; }\n" +           // 16
            "}\n" +                                                         // 17
            "sealed class Fault : Exception, IShape\n" +                    // 18
            "{\n" +                                                         // 19
            "    public double Area() { return 3; }\n" +                    // 20
            "}\n";                                                          // 21

        /// <summary>
        /// Use supplies usage cases. The x and y fields are written, read and compound-assigned,
        /// and Run calls Area through the interface. Run also names Base and Leaf in a declaration,
        /// Unused is never called, and Text calls ToString, which has no implementation in the
        /// solution's source.
        /// </summary>
        private const string Use =
            "class Use\n" +                                                 // 1
            "{\n" +                                                         // 2
            "    int x;\n" +                                                // 3
            "    int y;\n" +                                                // 4
            "    int Sum(int a, int b) { return a + b; }\n" +               // 5
            "    void Run(IShape shape)\n" +                                // 6
            "    {\n" +                                                     // 7
            "        x = 1;\n" +                                            // 8
            "        y = x;\n" +                                            // 9
            "        x += 2;\n" +                                           // 10
            "        var local = shape.Area();\n" +                         // 11
            "        Base b = new Leaf();\n" +                              // 12
            "    }\n" +                                                     // 13
            "    void Unused() { }\n" +                                     // 14
            "    string Text() { return x.ToString(); }\n" +               // 15
            "}\n";                                                          // 16

        /// <summary>
        /// Caret 3:10 falls inside the text of the innermost &lt;to&gt; element, two levels below
        /// the &lt;notes&gt; root.
        /// </summary>
        private const string Notes = "<notes>\n  <note>\n    <to>me</to>\n  </note>\n</notes>\n";

        /// <summary>
        /// A fresh GUID-named folder keeps concurrently running test instances from sharing files
        /// or caches.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Part011-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects everything the IDE prints for the life of the instance; Run and RunSearch read
        /// only what was appended after their start.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        private readonly ConsoleIde ide;
        private readonly ConsoleCommands commands;

        public NavigationTests()
        {
            Directory.CreateDirectory(this.folder);
            File.WriteAllText(Path.Combine(this.folder, "Shapes.cs"), Shapes);
            File.WriteAllText(Path.Combine(this.folder, "Use.cs"), Use);
            File.WriteAllText(Path.Combine(this.folder, "notes.xml"), Notes);
            // A Visual Basic file lets tests check that C#-only commands decline in another
            // language.
            File.WriteAllText(Path.Combine(this.folder, "Old.vb"), "Class Old\nEnd Class\n");
            this.ide = new ConsoleIde(this.output);
            // The cache path lies inside the temporary folder, so the recursive delete in Dispose
            // removes it with the sources.
            this.ide.Start(true, AppDomain.CurrentDomain.BaseDirectory, Path.Combine(this.folder, "cache"));
            this.ide.OpenSolution(this.folder);
            this.commands = new ConsoleCommands(this.ide);
        }

        public void Dispose()
        {
            // Stop is called only while the application still reports being started.
            if (JustCodeApplication.Instance.IsApplicationStarted)
            {
                this.ide.Stop();
            }

            Directory.Delete(this.folder, true);
        }

        /// <summary>Runs the console lines and gives what they printed.</summary>
        private string Run(params string[] lines)
        {
            var before = this.output.ToString().Length;
            foreach (var line in lines)
            {
                this.commands.Execute(line);
            }

            // Line endings are normalised to \n so the expected strings match whatever newline the
            // writer emits.
            return this.output.ToString().Substring(before).Replace("\r\n", "\n");
        }

        /// <summary>Runs the lines, then waits for the search that they started to show its end.</summary>
        private string RunSearch(params string[] lines)
        {
            var before = this.output.ToString().Length;
            this.Run(lines);
            var watch = Stopwatch.StartNew();
            string printed;
            // Stops waiting once the new output contains the search's "find results:" header or an
            // "error:" line. After 30 seconds it stops anyway, so a stuck search fails its asserts
            // instead of hanging the run.
            while (!(printed = this.output.ToString().Substring(before)).Contains("find results:") && !printed.Contains("error:") && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(20);
            }

            // The header is written before the result lines, so a short pause lets those lines
            // reach the writer before it is read.
            Thread.Sleep(100);
            return this.output.ToString().Substring(before).Replace("\r\n", "\n");
        }

        [Fact]
        public void ExpandSelectionGrowsFromTheTokenToTheBlock()
        {
            // Caret 5:36 sits on the a of "a + b"; each ExpandSelection run widens by one syntax
            // level.
            var printed = this.Run("open Use.cs", "caret 5:36", "run ExpandSelection", "run ExpandSelection", "run ExpandSelection", "run ExpandSelection");

            // Exactly one selection line is printed before the four ExpandSelection results, and
            // Skip(1) drops it.
            Assert.Equal(new[] { "'a'", "'a + b'", "'return a + b;'", "'{ return a + b; }'" }, Selections(printed).Skip(1));
        }

        [Fact]
        public void ExpandSelectionInAVisualBasicFileKeepsTheCaret()
        {
            // In the Visual Basic file the selection stays empty at the caret, 1:3-1:3.
            Assert.EndsWith("selection: 1:3-1:3 ''\n", this.Run("open Old.vb", "caret 1:3", "run ExpandSelection"));
        }

        [Fact]
        public void ExpandSelectionClimbsTheXmlTreeBelowTheRoot()
        {
            var printed = this.Run("open notes.xml", "caret 3:10", "run ExpandSelection", "run ExpandSelection", "run ExpandSelection");

            // The third expansion repeats the <note> element instead of taking in the <notes>
            // root.
            Assert.Equal(new[] { "'<to>me</to>'", "'<note>\n    <to>me</to>\n  </note>'", "'<note>\n    <to>me</to>\n  </note>'" }, Selections(printed).Skip(1));

            // An inverted selection comes back forward.
            var component = new ExpandSelectionComponent { Model = this.ide.Startup.Engine.Engine.Model };
            // The file model for the open notes.xml is taken from the same engine the console
            // commands use.
            var file = this.ide.Startup.Engine.Engine.SolutionModel.GetFileModel(this.ide.CurrentFile);
            var result = component.ExpandSelection(file, new CodeSpan(2, 4, 1, 2), 0, 0);
            Assert.False(result.IsInverted);
        }

        [Fact]
        public void FindOverriddenShowsTheBaseAndInterfaceMembers()
        {
            // Caret 12:32 is on Mid.Area and 8:31 on Base.Area. Each popup lists the chosen member
            // with the member it overrides or implements indented below it: Mid to Base, and Base
            // to IShape.
            var printed = this.Run("open Shapes.cs", "caret 12:32", "run FindOverridden", "caret 8:31", "run FindOverridden");

            Assert.Contains("popup: Overridden Methods of 'Area()'\n  Area() (Method) Shapes.cs:12:28\n    Area() (Method) Shapes.cs:8:27\n", printed);
            Assert.Contains("popup: Overridden Methods of 'Area()'\n  Area() (Method) Shapes.cs:8:27\n    Area() (Method) Shapes.cs:4:12\n", printed);
        }

        [Fact]
        public void FindOverriddenIsNotAvailableOnACallOrInAVisualBasicFile()
        {
            // Splitting into at most three pieces leaves the first two printed lines apart and
            // everything after them whole. That remainder must be exactly "not available", since
            // caret 11:28 is on the call shape.Area(), not a declaration.
            Assert.Equal("not available\n", this.Run("open Use.cs", "caret 11:28", "run FindOverridden").Split(new[] { "\n" }, 3, StringSplitOptions.None)[2]);
            Assert.EndsWith("not available\n", this.Run("open Old.vb", "caret 1:8", "run FindOverridden"));
        }

        [Fact]
        public void FindOverridingShowsTheChainAndTheImplementers()
        {
            // From Base.Area the popup nests Mid and then Leaf one level deeper each. From
            // IShape.Area it shows that chain plus Fault's Area at Base's depth, because Fault
            // implements IShape directly.
            var printed = this.Run("open Shapes.cs", "caret 8:31", "run FindOverriding", "caret 4:13", "run FindOverriding");

            Assert.Contains("popup: Methods Overriding 'Area()'\n  Area() (Method) Shapes.cs:8:27\n    Area() (Method) Shapes.cs:12:28\n      Area() (Method) Shapes.cs:16:28\nselection:", printed);
            Assert.EndsWith("popup: Methods Overriding 'Area()'\n  Area() (Method) Shapes.cs:4:12\n    Area() (Method) Shapes.cs:8:27\n      Area() (Method) Shapes.cs:12:28\n        Area() (Method) Shapes.cs:16:28\n    Area() (Method) Shapes.cs:20:19\n", printed);
        }

        [Fact]
        public void FindInheritorsShowsTheTreeAndSkipsSealedTypes()
        {
            // Caret 6:8 is on Base and 18:15 on the sealed Fault. Fault can have no inheritors, so
            // the command reports "not available" for it.
            var printed = this.Run("open Shapes.cs", "caret 6:8", "run FindInheritors", "caret 18:15", "run FindInheritors");

            Assert.Contains("popup: Inheritors of 'Base'\n  Base (Class) Shapes.cs:6:7\n    Mid (Class) Shapes.cs:10:7\n      Leaf (Class) Shapes.cs:14:7\nselection: 18:15", printed);
            Assert.EndsWith("not available\n", printed);
        }

        [Fact]
        public void BaseTypesListOnlySourceTypes()
        {
            // Fault's base types list only IShape, because Exception is not defined in the
            // solution's source. IShape itself has no base types and gets "not available".
            var printed = this.Run("open Shapes.cs", "caret 18:15", "run FindBaseTypes", "caret 2:12", "run FindBaseTypes");

            Assert.Contains("popup: Base Types of 'Fault'\n  Fault (Class) Shapes.cs:18:14\n    IShape (Interface) Shapes.cs:2:11\n", printed);
            Assert.DoesNotContain("Exception", printed);
            Assert.EndsWith("not available\n", printed);
        }

        [Fact]
        public void UsagesFlagReadsAndWrites()
        {
            // Caret 3:9 is on the field x. Each hit is tagged by access, and the compound
            // assignment x += 2 counts as both a read and a write.
            var printed = this.RunSearch("open Use.cs", "caret 3:9", "usages");

            Assert.Contains("find results: Usages of Use.x:", printed);
            Assert.Contains("  Use.cs(8): x = 1; [Write]\n", printed);
            Assert.Contains("  Use.cs(9): y = x; [Read]\n", printed);
            Assert.Contains("  Use.cs(10): x += 2; [Read, Write]\n", printed);
        }

        [Fact]
        public void UsagesOfATypeIncludeBaseListsAndKeepToTheFileWhenAsked()
        {
            // With the caret on Base, both the base-list mention in Mid and the declared type in
            // Use count as reads.
            var all = this.RunSearch("open Shapes.cs", "caret 6:8", "usages");
            Assert.Contains("  Shapes.cs(10): class Mid : Base [Read]\n", all);
            Assert.Contains("  Use.cs(12): Base b = new Leaf(); [Read]\n", all);

            // No caret move is sent, so the search stays on Base and the true argument limits
            // results to the open Shapes.cs.
            var inFile = this.RunSearch("usages true");
            Assert.Contains("  Shapes.cs(10): class Mid : Base [Read]\n", inFile);
            Assert.DoesNotContain("Use.cs", inFile);
        }

        [Fact]
        public void UsagesReportWhenNoneIsFound()
        {
            // Caret 14:12 is on Unused, which nothing calls.
            Assert.Contains("error: No usages found", this.RunSearch("open Use.cs", "caret 14:12", "usages"));
        }

        [Fact]
        public void GoToImplementationIsOfferedOnMembersAndTakesToTheImplementers()
        {
            // gotoimpl reports availability. It is offered on the interface declaration and on the
            // interface call. Caret 11:15 falls on the local variable's name, where it is refused.
            Assert.Contains("go to implementation: available", this.Run("open Shapes.cs", "caret 4:13", "gotoimpl"));
            Assert.Contains("go to implementation: available", this.Run("open Use.cs", "caret 11:28", "gotoimpl"));
            Assert.Contains("go to implementation: not available", this.Run("caret 11:15", "gotoimpl"));

            var printed = this.Run("caret 11:28", "run GoToImplementation");
            // Unlike FindOverriding, the implementers sit flat at one depth under the interface
            // member, however deep their own override chain.
            Assert.EndsWith("popup: Implementations of 'Area()'\n  Area() (Method) Shapes.cs:4:12\n    Area() (Method) Shapes.cs:8:27\n    Area() (Method) Shapes.cs:12:28\n    Area() (Method) Shapes.cs:16:28\n    Area() (Method) Shapes.cs:20:19\n", printed);

            // A member outside the solution's source has none to go to.
            Assert.Contains("error: No implementation found", this.Run("caret 15:32", "run GoToImplementation"));

            // A single implementation is selected in its file.
            Assert.Contains("selection: 16:28-16:32 'Area'", this.Run("open Shapes.cs", "caret 16:30", "run GoToImplementation"));
        }

        [Fact]
        public void ArrowMarkersMarkTheHierarchy()
        {
            var printed = this.Run("open Shapes.cs", "markers");

            // Expected markers are sorted by row. Within a row, Inheriting and Overriding markers
            // come first, because OrderBy places false before true. A type with a base in the
            // source gets InheritingTypeMarker and a type with derived types gets
            // InheritedTypeMarker. That is why Base and Mid carry both while IShape, Leaf and
            // Fault carry one each, and the member markers follow the same pattern.
            Assert.Equal(
                new[]
                {
                    "2:11 InheritedTypeMarker", "4:12 OverriddenMembersMarker",
                    "6:7 InheritingTypeMarker", "6:7 InheritedTypeMarker", "8:27 OverridingMembersMarker", "8:27 OverriddenMembersMarker",
                    "10:7 InheritingTypeMarker", "10:7 InheritedTypeMarker", "12:28 OverridingMembersMarker", "12:28 OverriddenMembersMarker",
                    "14:7 InheritingTypeMarker", "16:28 OverridingMembersMarker",
                    "18:14 InheritingTypeMarker", "20:19 OverridingMembersMarker",
                },
                printed.Split('\n').Where(l => l.Contains("Marker")).OrderBy(l => int.Parse(l.Split(':')[0])).ThenBy(l => l.Contains("Inherited") || l.Contains("Overridden")));

            // The up-arrow groups are marker group definitions, as the down-arrow ones.
            Assert.Contains(this.commands.GetExports("ICodeMarkerGroupDefinition"), e => e.GetType().Name == "UpArrowsAnalyzer");
        }

        /// <summary>
        /// Cuts the output at each "selection: " prefix and drops the text before the first one.
        /// From each remaining piece it drops the position up to the first space and trims trailing
        /// newlines, so "selection: 1:3-1:3 ''\n" yields "''".
        /// </summary>
        private static string[] Selections(string printed)
        {
            return printed.Split(new[] { "selection: " }, StringSplitOptions.None).Skip(1)
                .Select(s => s.Substring(s.IndexOf(' ') + 1).TrimEnd('\n')).ToArray();
        }
    }
}
