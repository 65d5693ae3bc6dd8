/*
 * Runs a ConsoleSession over a small C# sample for each analyzer and checks both its reports and
 * its code fix. A session is built from a file name and the source text. Its "diagnostics" command
 * returns report lines of the form "file(line,col): id message", and each test filters them by
 * part of the id. The "open", "caret line:col" and "fix id" commands apply a fix and return the
 * fix title, followed by each changed line as "line: text". Some tests first change a code-style
 * setting through the session's settings service, so the same sample gives different reports.
 * Every test makes its own session in a using block.
 */
using System.Linq;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.General;
using Xunit;

namespace Extension.Tests.Part020
{
    public class ReadonlyFieldTests
    {
        private const string Sample =
@"class Counter
{
    private int start;
    private int current;
    private int shared;
    private int late;
    public int open;

    public Counter(int value)
    {
        start = value;
        System.Action reset = () => late = 0;
    }

    public void Next() { current++; Bump(ref shared); }

    private static void Bump(ref int value) { value++; }
}
";

        [Fact]
        public void FieldSetOnlyInTheConstructorIsReportedAndTheFixAddsReadonly()
        {
            using (var session = new ConsoleSession("Counter.cs", Sample))
            {
                var lines = session.Run("diagnostics");
                // Filtering on "Readonly" keeps other analyzers' reports on the same sample out of
                // the comparison, and the test expects exactly one line.
                Assert.Equal(new[] { "Counter.cs(3,5): JustCode_FieldCanBeMadeReadonly Field declaration can be made readonly" }, lines.Where(l => l.Contains("Readonly")));

                // Caret 3:5 is the position the diagnostic gave for start, which is where the fix
                // is offered.
                lines = session.Run("open Counter.cs", "caret 3:5", "fix JustCode_FieldCanBeMadeReadonly");
                Assert.Equal(new[] { "fix: Make field declaration 'readonly'", "3:     private readonly int start;" }, lines);
            }
        }
    }

    public class LiteralArgumentTests
    {
        private const string Sample =
@"class Calls
{
    void Show(int count, string text) { }

    void Sum(int first, params int[] rest) { }

    void Run()
    {
        Show(1, ""a"");
        Show(1, text: ""b"");
        Sum(1, 2, 3);
        Nowhere.Call(5);
        Show(1, ""c"", 2);
    }
}
";

        [Fact]
        public void EachPositionalLiteralIsReportedAndNamedOnesAndUnboundCallsAreNot()
        {
            using (var session = new ConsoleSession("Calls.cs", Sample))
            {
                // The text before the first colon is the "Calls.cs(line,col)" location, so the
                // messages drop out of the comparison.
                var lines = session.Run("diagnostics").Where(l => l.Contains("LiteralArgument")).Select(l => l.Substring(0, l.IndexOf(':'))).ToArray();
                Assert.Equal(new[] { "Calls.cs(9,14)", "Calls.cs(9,17)", "Calls.cs(10,14)", "Calls.cs(11,13)", "Calls.cs(11,16)", "Calls.cs(11,19)" }, lines);
            }
        }

        [Fact]
        public void FixNamesTheArgumentAndThoseAfterIt()
        {
            using (var session = new ConsoleSession("Calls.cs", Sample))
            {
                // The caret is on the literal 1. The fix names that argument and also the "a"
                // after it, giving count: 1, text: "a".
                Assert.Equal(new[] { "fix: Use named argument", "9:         Show(count: 1, text: \"a\");" }, session.Run("open Calls.cs", "caret 9:14", "fix JustCode_LiteralArgumentIsNotNamedDiagnostic"));
            }
        }

        [Fact]
        public void FixGathersParamsItemsIntoAnArray()
        {
            using (var session = new ConsoleSession("Calls.cs", Sample))
            {
                // Caret 11:16 is on 2, the first item of the params list. The expected line leaves
                // the earlier argument 1 positional and wraps 2 and 3 into a new int[] named rest.
                var lines = session.Run("open Calls.cs", "caret 11:16", "fix JustCode_LiteralArgumentIsNotNamedDiagnostic");
                Assert.Equal("fix: Use named argument", lines[0]);
                Assert.Equal("11:         Sum(1, rest: new int[] { 2, 3 });", lines[1]);
            }
        }

        [Fact]
        public void FixNamesAnArrayPassedForParamsAsItStands()
        {
            // Here the params argument is an int[] variable, not a literal. Caret 5:34 is on the
            // literal 1, and the expected fix names values as rest without wrapping it in an
            // array.
            using (var session = new ConsoleSession("Calls.cs", "class Calls\n{\n    void Sum(int first, params int[] rest) { }\n\n    void Run(int[] values) { Sum(1, values); }\n}\n"))
            {
                Assert.Equal(new[] { "fix: Use named argument", "5:     void Run(int[] values) { Sum(first: 1, rest: values); }" }, session.Run("open Calls.cs", "caret 5:34", "fix JustCode_LiteralArgumentIsNotNamedDiagnostic"));
            }
        }
    }

    public class RedundantThisQualifierTests
    {
        private const string Sample =
@"class Box
{
    private int size;

    public int Grow(int size)
    {
        this.size = this.size + 1;
        return this.size + size;
    }

    public int Twice() { return this.Size() * 2; }

    private int Size() { return this.size; }
}
";

        /// <summary>
        /// Writes the ArrangeThisQualifier setting and then calls OnSettingsChanged, so later
        /// commands in the same session run under the new behavior.
        /// </summary>
        private static void SetBehavior(ConsoleSession session, ArrangeThisQualifierBehavior behavior)
        {
            session.Ide.Startup.SettingsService.Get<CSharpCodeStyleSettings>().General.ArrangeThisQualifier.Value = behavior;
            session.Ide.Startup.SettingsService.OnSettingsChanged();
        }

        [Fact]
        public void ThisIsReportedOnlyWhereTheBareNameMeansTheSameMember()
        {
            using (var session = new ConsoleSession("Box.cs", Sample))
            {
                // Under the session's starting setting, no redundant-this report is expected at
                // all.
                Assert.DoesNotContain(session.Run("diagnostics"), l => l.Contains("RedundantThis"));

                SetBehavior(session, ArrangeThisQualifierBehavior.RemoveAllThis);
                var lines = session.Run("diagnostics").Where(l => l.Contains("RedundantThis")).ToArray();
                Assert.Equal(new[] { "Box.cs(11,33): JustCode_RedundantThisQualifier This qualifier can be safely removed", "Box.cs(13,33): JustCode_RedundantThisQualifier This qualifier can be safely removed" }, lines);
            }
        }

        [Fact]
        public void FixRemovesTheQualifier()
        {
            using (var session = new ConsoleSession("Box.cs", Sample))
            {
                SetBehavior(session, ArrangeThisQualifierBehavior.RemoveAllThis);
                Assert.Equal(new[] { "fix: Remove this qualifier", "13:     private int Size() { return size; }" }, session.Run("open Box.cs", "caret 13:33", "fix JustCode_RedundantThisQualifier"));
            }
        }

        [Fact]
        public void TheIdeQualifyOptionIsForcedWhileStartedAndRestoredOnStop()
        {
            using (var session = new ConsoleSession("Box.cs", Sample))
            {
                // Reads the IDE's QualifyMemberAccessWithThisOrMe option from the TextEditor /
                // CSharp-Specific property page of the application object.
                var option = session.Ide.ApplicationObject.get_Properties("TextEditor", "CSharp-Specific").Item("QualifyMemberAccessWithThisOrMe");
                // Before any command runs, the option reads 0. After the first diagnostics run it
                // reads true, and after session.Ide.Stop it reads false.
                Assert.Equal(0, option.Value);

                session.Run("diagnostics");
                Assert.Equal(true, option.Value);

                session.Ide.Stop();
                Assert.Equal(false, option.Value);
            }
        }
    }

    public class TypeFileNameTests
    {
        /// <summary>
        /// In Shape.cs, Square (3,11) is a top-level mismatch, nested Corner sits at (5,15) and
        /// delegate Moved at (7,23). Circle is partial and Shape matches the file name, and neither
        /// is expected in the report.
        /// </summary>
        private const string Sample =
@"namespace Shapes
{
    class Square
    {
        class Corner { }

        delegate void Moved();
    }

    partial class Circle { }

    class Shape { }
}
";

        [Fact]
        public void TopLevelNestedAndDelegateMismatchesHaveTheirOwnIds()
        {
            using (var session = new ConsoleSession("Shape.cs", Sample))
            {
                // Cuts each line at the second space, keeping the location and the id and dropping
                // the message.
                var lines = session.Run("diagnostics").Where(l => l.Contains("FileNameMismatch")).Select(l => l.Substring(0, l.IndexOf(' ', l.IndexOf(' ') + 1))).ToArray();
                Assert.Equal(new[]
                {
                    "Shape.cs(3,11): JustCode_CSharp_TypeFileNameMismatch",
                    "Shape.cs(5,15): JustCode_CSharp_InnerTypeFileNameMismatch",
                    "Shape.cs(7,23): JustCode_CSharp_DelegateTypeFileNameMismatch",
                }, lines);
            }
        }

        [Fact]
        public void FixRenamesTheFileOfATopLevelTypeOnly()
        {
            using (var session = new ConsoleSession("Shape.cs", Sample))
            {
                // For a nested type the fix command prints "no fix".
                Assert.Equal(new[] { "no fix" }, session.Run("open Shape.cs", "caret 5:15", "fix JustCode_CSharp_InnerTypeFileNameMismatch"));
                // No "open" is needed because Shape.cs is still open from the previous Run in this
                // session. The rename message is printed before the fix title.
                Assert.Equal(new[] { "renamed Shape.cs -> Square.cs", "fix: Rename file to 'Square.cs'" }, session.Run("caret 3:11", "fix JustCode_CSharp_TypeFileNameMismatch"));
                // After the rename, the Roslyn workspace singleton, the IDE's file list and the
                // current file are each expected to carry only the new name.
                var names = Telerik.JustCode.LanguageFrontend.Roslyn.JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.SelectMany(p => p.Documents).Select(d => d.Name);
                Assert.Equal(new[] { "Square.cs" }, names);
                Assert.Equal(new[] { "Square.cs" }, session.Ide.Files.Select(f => System.IO.Path.GetFileName(f.Path)));
                Assert.Equal("Square.cs", System.IO.Path.GetFileName(session.Ide.CurrentFile.Path));
            }
        }
    }

    public class ImplicitExplicitDeclarationTests
    {
        /// <summary>
        /// Locals declares a as int from a literal, b as var from a method call, c as var from a
        /// constructor call, and d as object from a string literal.
        /// </summary>
        private const string Sample =
@"class Locals
{
    int Count() { return 1; }

    void Run()
    {
        int a = 1;
        var b = Count();
        var c = new System.Text.StringBuilder();
        object d = ""x"";
    }
}
";

        /// <summary>
        /// Only writes the setting value; unlike the Box tests, it does not call OnSettingsChanged.
        /// </summary>
        private static void SetBehavior(ConsoleSession session, UseImplicitlyTypedVariableBehavior behavior)
        {
            session.Ide.Startup.SettingsService.Get<CSharpCodeStyleSettings>().General.UseImplicitlyTypedVariable.Value = behavior;
        }

        private static string[] Reported(ConsoleSession session)
        {
            // Uses the same cut at the second space as the file-name tests, so only location and
            // id are compared.
            return session.Run("diagnostics").Where(l => l.Contains("VariableDeclarationMisused")).Select(l => l.Substring(0, l.IndexOf(' ', l.IndexOf(' ') + 1))).ToArray();
        }

        [Fact]
        public void OnlyIfObviousWantsAnExplicitTypeForAnUnclearInitializer()
        {
            using (var session = new ConsoleSession("Locals.cs", Sample))
            {
                SetBehavior(session, UseImplicitlyTypedVariableBehavior.OnlyIfObvious);
                // With OnlyIfObvious, only var b = Count() is reported, because its type is not
                // visible in the initializer. var c = new ... is left alone.
                Assert.Equal(new[] { "Locals.cs(8,9): JustCode_ExplicitTypedVariableDeclarationMisused" }, Reported(session));
                Assert.Equal(new[] { "fix: Use explicitly typed local variable", "8:         int b = Count();" }, session.Run("open Locals.cs", "caret 8:9", "fix JustCode_ExplicitTypedVariableDeclarationMisused"));
            }
        }

        [Fact]
        public void AlwaysWantsVarWhereTheTypeIsTheInitializers()
        {
            using (var session = new ConsoleSession("Locals.cs", Sample))
            {
                SetBehavior(session, UseImplicitlyTypedVariableBehavior.Always);
                // With Always, only int a = 1 is reported. object d is not, since its declared
                // type differs from the string initializer's type.
                Assert.Equal(new[] { "Locals.cs(7,9): JustCode_ImplicitTypedVariableDeclarationMisused" }, Reported(session));
                Assert.Equal(new[] { "fix: Use 'var'", "7:         var a = 1;" }, session.Run("open Locals.cs", "caret 7:9", "fix JustCode_ImplicitTypedVariableDeclarationMisused"));
            }
        }
    }

    public class NamingConventionTests
    {
        private const string Sample =
@"namespace Tools
{
    interface Shape { }

    interface IColor { }

    class Painter : Shape
    {
        public void Paint_Now(Shape shape) { }
    }
}
";

        [Fact]
        public void NamesBreakingThePrimaryRuleAreReportedUnlessASecondaryRuleAccepts()
        {
            using (var session = new ConsoleSession("Tools.cs", Sample))
            {
                Assert.Equal(new[] { "Tools.cs(3,15): JustCode_NamingConventions Name 'Shape' does not match the naming convention." }, session.Run("diagnostics").Where(l => l.Contains("Naming")));
            }
        }

        [Fact]
        public void FixRenamesTheDeclarationAndItsReferences()
        {
            using (var session = new ConsoleSession("Tools.cs", Sample))
            {
                Assert.Equal(
                    new[] { "fix: Rename to 'IShape'", "3:     interface IShape { }", "7:     class Painter : IShape", "9:         public void Paint_Now(IShape shape) { }" },
                    session.Run("open Tools.cs", "caret 3:15", "fix JustCode_NamingConventions"));
            }
        }
    }
}
