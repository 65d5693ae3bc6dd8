/*
 * Exported through MEF as the C# analyzer for the test runner. IsActiveTestFramework looks up the
 * listed attribute names in the references of every C# project. GetTestMethodsDatа keeps the
 * class's methods that IsTestMethod accepts and yields one TestMethodData for each declaration in
 * the given document. Roslyn's async calls are awaited by blocking on Result.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Engine;
using Telerik.JustCode.TestRunner.Core;

namespace Telerik.JustCode.TestRunner.Analyzers.Core
{
    /// <summary>
    /// Finds the test methods of C# classes for the test frameworks the solution references
    /// (MSTest, NUnit, xUnit): a method is a test when it carries the framework's test attribute
    /// or one derived from it.
    /// </summary>
    [Export(typeof(IRoslynLanguageUnitTestAnalyzer))]
    public class CSharpUnitTestAnalyzer : IRoslynLanguageUnitTestAnalyzer
    {
        /// <summary>
        /// Full metadata names of top-level, non-generic types: they serve both for
        /// GetTypeByMetadataName and for comparing with ToDisplayString, which gives the same text
        /// for such types.
        /// </summary>
        private static readonly string[] TestAttributes =
        {
            "Microsoft.VisualStudio.TestTools.UnitTesting.TestMethodAttribute",
            "NUnit.Framework.TestAttribute",
            "NUnit.Framework.TestCaseAttribute",
            "Xunit.FactAttribute",
        };

        public IEnumerable<string> SupportedLanguageNames
        {
            get { return new[] { LanguageNames.CSharp }; }
        }

        /// <summary>True when an assembly that a C# project of the solution references holds a test attribute.</summary>
        public bool IsActiveTestFramework()
        {
            foreach (var project in CLMEngine.Workspace.CurrentSolution.Projects.Where(p => p.Language == LanguageNames.CSharp))
            {
                // Result blocks until the project's whole compilation is built, so the first call
                // on a large solution can be slow.
                var compilation = project.GetCompilationAsync().Result;
                foreach (var reference in compilation.References)
                {
                    // A reference that binds to a module rather than an assembly gives null here
                    // and is skipped.
                    var assembly = compilation.GetAssemblyOrModuleSymbol(reference) as IAssemblySymbol;
                    if (assembly != null && TestAttributes.Any(name => assembly.GetTypeByMetadataName(name) != null))
                    {
                        // Returns at the first match, so the remaining projects are never
                        // compiled.
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ShouldAnalyze(FileEntry file)
        {
            // A null file gives false without GetFilePath being called.
            return file != null && FileModel.GetLanguageName(file.GetFilePath()) == LanguageNames.CSharp;
        }

        /// <summary>The class's test methods declared in the document, with the place of their names.</summary>
        public IEnumerable<TestMethodData> GetTestMethodsDatа(Document document, INamedTypeSymbol classSymbol)
        {
            var tree = document.GetSyntaxTreeAsync().Result;
            foreach (var method in classSymbol.GetMembers().OfType<IMethodSymbol>().Where(IsTestMethod))
            {
                // For a partial class split across A.cs and B.cs, a call with A's document yields
                // only the test methods declared in A.
                foreach (var location in method.Locations.Where(l => l.SourceTree == tree))
                {
                    // Line and character are zero-based and are copied as they are into CodeSpan.
                    var span = location.GetLineSpan();
                    yield return new TestMethodData
                    {
                        ClassName = classSymbol.Name,
                        MethodName = method.Name,
                        CodeSpan = new CodeSpan(span.StartLinePosition.Line, span.StartLinePosition.Character, span.EndLinePosition.Line, span.EndLinePosition.Character),
                    };
                }
            }
        }

        private static bool IsTestMethod(IMethodSymbol method)
        {
            return method.GetAttributes().Any(attribute =>
            {
                // A custom attribute derived from NUnit.Framework.TestAttribute matches on its
                // second step. The loop ends when BaseType returns null above System.Object.
                for (var type = attribute.AttributeClass; type != null; type = type.BaseType)
                {
                    if (TestAttributes.Contains(type.ToDisplayString()))
                    {
                        return true;
                    }
                }

                return false;
            });
        }
    }
}
