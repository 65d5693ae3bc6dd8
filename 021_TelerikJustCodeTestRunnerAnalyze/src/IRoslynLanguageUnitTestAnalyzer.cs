/*
 * Contract for a per-language test analyzer: names its languages, says whether its framework is
 * active, filters files and extracts test methods per class.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.TestRunner.Core;

namespace Telerik.JustCode.TestRunner.Analyzers.Core
{
    public interface IRoslynLanguageUnitTestAnalyzer
    {
        IEnumerable<string> SupportedLanguageNames { get; }

        bool IsActiveTestFramework();

        bool ShouldAnalyze(Telerik.JustCode.CommonLanguageModel.Core.FileEntry file);

        IEnumerable<TestMethodData> GetTestMethodsDatа(Document document, INamedTypeSymbol classSymbol);
    }
}
