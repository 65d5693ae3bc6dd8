/*
 * Checks the "tests" command on a file with two [Fact] methods and one plain method. Without a
 * test framework it reports that none is active. After the xUnit assembly is referenced, it lists
 * each test method with its declaration line, and Skip(1) drops the first printed line. Helper has
 * no [Fact] and is not listed.
 */
using System.Linq;
using Xunit;

namespace Extension.Tests.Part020
{
    public class TestMethodsTests
    {
        private const string Sample =
@"using Xunit;

public class MathTests
{
    [Fact]
    public void Adds() { }

    [Fact]
    public void Subtracts() { }

    public void Helper() { }
}
";

        [Fact]
        public void WithoutATestFrameworkNoAnalyzerIsActive()
        {
            using (var session = new ConsoleSession("MathTests.cs", Sample))
            {
                Assert.Equal(new[] { "test framework: none active" }, session.Run("tests"));
            }
        }

        [Fact]
        public void TheFilesTestMethodsAreListed()
        {
            using (var session = new ConsoleSession("MathTests.cs", Sample))
            {
                Assert.Equal(new[] { "MathTests.Adds (6)", "MathTests.Subtracts (9)" }, session.Run("reference " + typeof(FactAttribute).Assembly.Location, "tests").Skip(1));
            }
        }
    }
}
