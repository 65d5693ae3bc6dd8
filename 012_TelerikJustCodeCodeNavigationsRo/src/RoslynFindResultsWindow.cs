/*
 * Turns each Roslyn reference location into a line-content result and appends it to the inherited
 * results window, routing both appends and the finish of a search through one private lock so that
 * results added from other threads cannot interleave with finishing. A location that fails to
 * convert is logged and skipped, and the search goes on.
 */
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Compontents;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using Microsoft.CodeAnalysis.FindSymbols;
using Telerik.JustCode.Common;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    internal sealed class RoslynFindResultsWindow : FindResultsWindow
    {
        private readonly object instanceLock = new object();

        public IRoslynService RoslynService { get; set; }

        public void AddResult(ReferenceLocation location)
        {
            try
            {
                var entity = SourceEntityFactory.CreateLineContentSourceEntity(RoslynService, location);
                lock (instanceLock)
                {
                    base.AddResult(entity);
                }
            }
            catch (System.Exception e)
            {
                Logger.LogException(e);
            }
        }

        public override void FinishSearch()
        {
            lock (instanceLock)
            {
                base.FinishSearch();
            }
        }
    }
}
