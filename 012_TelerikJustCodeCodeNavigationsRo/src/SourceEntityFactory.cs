/*
 * Builds the source entities shown in the find-results list. Each reference gets one line-content
 * entity, with the reference span highlighted and the surrounding member and type attached by
 * RoslynSourceEntityHelper. Individual symbols get plain entities carrying their short name,
 * identifier span and classification properties.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis.FindSymbols;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using ISymbolExtension = Telerik.JustCode.LanguageFrontend.Roslyn.ISymbolExtension;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    internal static class SourceEntityFactory
    {
        public static LineContentSourceEntity CreateLineContentSourceEntity(this IRoslynService roslynService, ReferenceLocation location)
        {
            // The reference's own span serves both as the entity's extent and as its single
            // Reference highlighting.
            var lineContentExtent = location.Location.ToCodeSpan();
            var lineContentHighlightings = new List<HighlightingCodeSpan>() 
            {
                new HighlightingCodeSpan() 
                { 
                    CodeSpan = lineContentExtent, 
                    HighlightingKind = HighlightingKind.Reference
                }
            };

            // The text is the whole document line that contains the reference start, and it is
            // read by blocking on the asynchronous document text.
            var lineContent = location.Document.GetTextAsync().Result.Lines.GetLineFromPosition(location.Location.SourceSpan.Start).ToString();
            var filePath = location.Document.GetFilePath();
            var lineContentSourceEntity = new LineContentSourceEntity(lineContent, filePath, lineContentExtent)
            {
                Project = location.Document.Project.FilePath,
                Highlighting = lineContentHighlightings,
                AccessType = roslynService.GetLineContentAccessType(location)
            };

            // Enclosing member and type entities are added only after construction, because that
            // step fills the new entity's file path and container.
            RoslynSourceEntityHelper.SetLineContentSourceEntityEnclosingEntitiesProperties(location, lineContentSourceEntity);

            return lineContentSourceEntity;
        }

        public static SourceEntity CreateSourceEntity(this Microsoft.CodeAnalysis.ISymbol symbol, FilePath filePath)
        {
            var entity = new SourceEntity()
            {
                Name = symbol.GetSourceEntityName(false),
                Filepath = filePath,
                IdentifierSpan = symbol.IdentifierCodeSpan(filePath),                
                Children = new List<SourceEntity>()
            };

            symbol.SetSourceEntityProperties(entity);

            return entity;
        }
    }
}
