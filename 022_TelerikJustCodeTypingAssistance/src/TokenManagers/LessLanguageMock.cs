/*
 * Implements ILanguage for Less by forwarding most queries to a LessLanguage created with null
 * arguments. It answers GetSyntax with its own LessSyntax and builds SourceInfo objects itself.
 */
using System.Collections.Generic;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Util;
using Telerik.JustCode.LanguageFrontend.Less;

namespace Telerik.JustCode.TypingAssistance.TokenManagers
{
    internal class LessLanguageMock: ILanguage
    {
        /// <summary>
        /// Built once in the constructor, and every GetSyntax call returns this same instance.
        /// </summary>
        private readonly LessSyntax syntax;
        /// <summary>
        /// Target of the forwarded calls; its two constructor arguments are null.
        /// </summary>
        private readonly LessLanguage lessLanguage;
        public LessLanguageMock()
        {
            lessLanguage = new LessLanguage(null, null);
            syntax = new LessSyntax();
        }
        #region Public Methods
        public string GetNameString()
        {
            return lessLanguage.GetNameString();
        }

        public LanguageFamily GetFamily()
        {
            return lessLanguage.GetFamily();
        }

        public bool IsCaseSensitive()
        {
            return lessLanguage.IsCaseSensitive();
        }

        public ICodeMarkerGroupDefinition GetCodeMarkerGroupDefinition()
        {
            return lessLanguage.GetCodeMarkerGroupDefinition();
        }

        public ICodeAnalysisUtility GetCodeAnalysisUtility()
        {
            return lessLanguage.GetCodeAnalysisUtility();
        }

        public ICodeAnalyzer GetCodeAnalyzer()
        {
            return lessLanguage.GetCodeAnalyzer();
        }

        public ICodeRenderer GetRenderer()
        {
            return lessLanguage.GetRenderer();
        }

        public ISignatureAnalyzer GetSignatureAnalyzer()
        {
            return lessLanguage.GetSignatureAnalyzer();
        }

        public ITypeSystem GetTypeSystem()
        {
            return lessLanguage.GetTypeSystem();
        }

        public IConfigAnalyzer GetConfigAnalyzer()
        {
            return lessLanguage.GetConfigAnalyzer();
        }

        public IEnumerable<IMatchesAnalyzer> GetMatchesAnalyzers()
        {
            return lessLanguage.GetMatchesAnalyzers();
        }

        /// <summary>
        /// Builds the SourceInfo directly instead of delegating, with null in the first and third
        /// arguments and the given file and id.
        /// </summary>
        public SourceInfo CreateSourceInfo(FileEntry file, int id)
        {
            return new SourceInfo(null, file, null, id);
        }

        /// <summary>
        /// Also bypasses lessLanguage; only the id and stream are supplied, with null in the first
        /// argument.
        /// </summary>
        public SourceInfo CreateSourceInfo(int id, EngineDataStream stream)
        {
            return new SourceInfo(null, id, stream);
        }

        public void Shrink()
        {
            lessLanguage.Shrink();
        }

        /// <summary>
        /// Returns this class's own LessSyntax, not one obtained from lessLanguage.
        /// </summary>
        public ISyntax GetSyntax()
        {
            return syntax;
        }
        #endregion
    }
}
