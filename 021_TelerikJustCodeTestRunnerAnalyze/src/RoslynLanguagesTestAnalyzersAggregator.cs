/*
 * Merges all imported per-language test analyzers behind one exported IUnitTestAnalyzer.
 * IsActiveTestFramework fills, once, the list of analyzers whose framework is active, and
 * GetTestMethods reads that list, so it needs that call first. For each file, the analyzers that
 * accept it share one Roslyn document and are asked for test methods of every declared class.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Telerik.JustCode.TestRunner.Core;

namespace Telerik.JustCode.TestRunner.Analyzers.Core
{
    [Export(typeof(IUnitTestAnalyzer))]
    public class RoslynLanguagesTestAnalyzersAggregator : IUnitTestAnalyzer
    {
        /// <summary>
        /// Union of all analyzers' language names, built on first read and then kept.
        /// </summary>
        private HashSet<string> supportedLanguages;
        private List<IRoslynLanguageUnitTestAnalyzer> activeTestAnalyzers;
        
        [Import]
        public Model Model { get; set; }

        [ImportMany]
        public IEnumerable<IRoslynLanguageUnitTestAnalyzer> UnitTestAnalyzers { get; set; }

        public IEnumerable<string> SupportedLanguageNames
        {
            get
            {
                // Built only once; the set collapses duplicates, so two analyzers both listing the
                // same language give one entry.
                if (this.supportedLanguages == null)
                {
                    this.supportedLanguages = new HashSet<string>();
                    foreach (var language in this.UnitTestAnalyzers.SelectMany(analyzer => analyzer.SupportedLanguageNames))
                    {
                        this.supportedLanguages.Add(language);
                    }
                }

                return this.supportedLanguages;
            }
        }

        public IEnumerable<TestMethodData> GetTestMethods(FileEntry file)
        {
            List<TestMethodData> testMethods = new List<TestMethodData>();

            // Only analyzers accepting this file take part; with none, the document is never
            // looked up and an empty list returns.
            var processingAnalyzers = this.activeTestAnalyzers.Where(a => a.ShouldAnalyze(file)).ToList();

            if (processingAnalyzers.Count > 0)
            {
                var document = Model.RoslynService.GetDocument(file);
                // A file without a document gives an empty result.
                if (document != null)
                {
                    var classesSymbols = Model.RoslynService.GetDeclaredClassesSymbols(document);
                    foreach (var classSymbol in classesSymbols)
                    {
                        // Results append class by class, and within a class in analyzer order.
                        testMethods.AddRange(processingAnalyzers.SelectMany(a => a.GetTestMethodsDatа(document, classSymbol)));
                    }
                }
            }

            return testMethods;
        }

        public bool IsActiveTestFramework()
        {
            this.RefreshActiveAnalyzers();
            return this.activeTestAnalyzers.Count > 0;
        }

        private void RefreshActiveAnalyzers()
        {
            // The null check makes the active filter run only on the first call; later calls reuse
            // the same list.
            if (this.activeTestAnalyzers == null)
            {
                this.activeTestAnalyzers = new List<IRoslynLanguageUnitTestAnalyzer>();
                foreach (var analyzer in this.UnitTestAnalyzers)
                {
                    if (analyzer.IsActiveTestFramework())
                    {
                        this.activeTestAnalyzers.Add(analyzer);
                    }
                }
            }
        }
    }
}
