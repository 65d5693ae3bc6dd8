/*
 * Connects the common language model to a compiler-platform Workspace. RoslynService finds
 * documents, syntax trees and semantic models by comparing FilePath values, and
 * RoslynEntityService wraps source symbols as RoslynClassType and RoslynMemberBase entities. Those
 * entities answer questions about inheritance, overriding and interface implementation by
 * comparing OriginalDefinition values. Before comparing, RoslynSymbolBinder maps a symbol into the
 * compilation of the context symbol's project, so symbols read from different projects can still
 * match. RoslynTypeDeclaration and RoslynMemberDeclarationBase present the entities as
 * declarations with modifiers and identifier spans. Asynchronous compiler calls are waited on
 * through Result, so every lookup here returns synchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.Core;

namespace Telerik.JustCode.LanguageFrontend.Roslyn
{
    /// <summary>The compiler-platform workspace of the open solution; the host adds its projects and documents.</summary>
    public class JustCodeRoslynWorkspace : Workspace
    {
        /// <summary>
        /// Shared instance, created when the class is first used; the public constructor still
        /// allows separate workspaces alongside it.
        /// </summary>
        private static readonly JustCodeRoslynWorkspace instance = new JustCodeRoslynWorkspace();

        /// <summary>
        /// Uses the default MEF host services of the compiler platform and the workspace kind
        /// "JustCode".
        /// </summary>
        public JustCodeRoslynWorkspace()
            : base(Microsoft.CodeAnalysis.Host.Mef.MefHostServices.DefaultHost, "JustCode")
        {
        }

        public static JustCodeRoslynWorkspace Instance
        {
            get { return instance; }
        }

        public override bool CanApplyChange(ApplyChangesKind feature)
        {
            // Every ApplyChangesKind is reported as supported, so no kind of change is refused
            // when a changed solution is applied to this workspace.
            return true;
        }

        public Project AddProject(ProjectInfo projectInfo)
        {
            // OnProjectAdded replaces CurrentSolution; the project is then read back from the new
            // solution, so the caller gets the instance the workspace now holds.
            this.OnProjectAdded(projectInfo);
            return this.CurrentSolution.GetProject(projectInfo.Id);
        }

        public Document AddDocument(DocumentInfo documentInfo)
        {
            // Same pattern as AddProject: add first, then read the document back from the new
            // CurrentSolution.
            this.OnDocumentAdded(documentInfo);
            return this.CurrentSolution.GetDocument(documentInfo.Id);
        }

        public new void ClearSolution()
        {
            // Exposes the protected base method publicly so the host can empty the workspace.
            base.ClearSolution();
        }
    }

    /// <summary>The compiler-platform service over the solution of a workspace: by default the IDE's, else <see cref="JustCodeRoslynWorkspace"/>.</summary>
    [Export(typeof(IRoslynService))]
    public class RoslynService : IRoslynService
    {
        /// <summary>
        /// Every lookup reads CurrentSolution at call time, so results follow later changes to the
        /// workspace.
        /// </summary>
        private readonly Workspace workspace;
        /// <summary>
        /// Created once per service and returned by EntityService; it keeps a reference back to
        /// this service for file lookups.
        /// </summary>
        private readonly RoslynEntityService entityService;

        /// <summary>
        /// Parameterless constructor used by the MEF export; it binds the service to the engine's
        /// workspace.
        /// </summary>
        public RoslynService()
            : this(Telerik.JustCode.CommonLanguageModel.Engine.CLMEngine.Workspace)
        {
        }

        public RoslynService(Workspace workspace)
        {
            this.workspace = workspace;
            this.entityService = new RoslynEntityService(this);
        }

        public Solution CurrentSolution
        {
            get { return this.workspace.CurrentSolution; }
        }

        public Document GetDocument(FileEntry file)
        {
            // A null file, or one whose path is the none value, has no document.
            if (file == null || file.Path.IsNone)
            {
                return null;
            }

            // Scans every document of every project in order. The first document whose path equals
            // file.Path wins, with its name used when FilePath is null, so a path shared by
            // several projects resolves to the earliest project.
            return this.workspace.CurrentSolution.Projects.SelectMany(p => p.Documents)
                .FirstOrDefault(d => new FilePath(d.FilePath ?? d.Name) == file.Path);
        }

        public T GetSyntaxTree<T>(FileEntry file) where T : class
        {
            var document = this.GetDocument(file);
            // Gives null when no document matches or when the tree is not a T.
            return document == null ? null : document.GetSyntaxTreeAsync().Result as T;
        }

        public Microsoft.CodeAnalysis.SyntaxTree GetSyntaxTree(FileModel fileModel)
        {
            // Goes through the model's file, so it gives null when that file has no document in
            // the workspace.
            return this.GetSyntaxTree<Microsoft.CodeAnalysis.SyntaxTree>(fileModel.File());
        }

        public SemanticModel GetSemanticModel(FileEntry file)
        {
            var document = this.GetDocument(file);
            // Null when no document matches the file; otherwise the document's semantic model.
            return document == null ? null : document.GetSemanticModelAsync().Result;
        }

        /// <summary>The language services the engine has: the syntax service of C#; null otherwise.</summary>
        public T GetService<T>(string languageName) where T : class
        {
            // The check is for this exact interface type, so asking for any other type, or for a
            // language other than C#, gives null.
            if (languageName == LanguageNames.CSharp && typeof(T) == typeof(IRoslynSyntaxService))
            {
                return CSharpRoslynSyntaxService.Instance as T;
            }

            return null;
        }

        public IRoslynEntityService EntityService()
        {
            return this.entityService;
        }

        /// <summary>The named types the document declares, nested ones included.</summary>
        public IEnumerable<INamedTypeSymbol> GetDeclaredClassesSymbols(Document document)
        {
            // BaseTypeDeclarationSyntax covers classes, structs, interfaces and enums, but not
            // delegates. The descendant walk also yields nested types in document order, and a
            // partial type declared twice in this document appears twice.
            var model = document.GetSemanticModelAsync().Result;
            var root = document.GetSyntaxRootAsync().Result;
            return root.DescendantNodes().OfType<BaseTypeDeclarationSyntax>()
                .Select(t => model.GetDeclaredSymbol(t))
                .Where(s => s != null)
                .ToList();
        }

        /// <summary>The symbol the token binds to; else, when asked, the candidate symbols.</summary>
        public IEnumerable<ISymbol> GetSymbols(SemanticModel semanticModel, SyntaxToken token, bool includeCandidates, CancellationToken cancellationToken)
        {
            // For a declaration identifier the parent is the declaration itself, so
            // GetDeclaredSymbol answers. For a name used in an expression, GetSymbolInfo does.
            var node = token.Parent;
            if (node == null)
            {
                return Enumerable.Empty<ISymbol>();
            }

            var declared = semanticModel.GetDeclaredSymbol(node, cancellationToken);
            if (declared != null)
            {
                return new[] { declared };
            }

            var info = semanticModel.GetSymbolInfo(node, cancellationToken);
            if (info.Symbol != null)
            {
                return new[] { info.Symbol };
            }

            // Candidate symbols come from binding that was ambiguous or failed, for example two
            // overloads that both fit the arguments.
            return includeCandidates ? info.CandidateSymbols.AsEnumerable() : Enumerable.Empty<ISymbol>();
        }

        internal FileEntry GetFile(ISymbol symbol)
        {
            // Uses the first source location, so a partial type maps to the file of its first
            // part. A symbol from metadata has no source location and gives null.
            var location = symbol.Locations.FirstOrDefault(l => l.IsInSource);
            return location == null ? null : new FileEntry(new FilePath(location.SourceTree.FilePath));
        }
    }

    /// <summary>
    /// Factory the language model uses to wrap symbols. When no file is passed, the file of the
    /// symbol's first source location is used.
    /// </summary>
    internal class RoslynEntityService : IRoslynEntityService
    {
        private readonly RoslynService service;

        public RoslynEntityService(RoslynService service)
        {
            this.service = service;
        }

        public Entity CreateMember(FileEntry file, SyntaxNode node, ISymbol symbol)
        {
            return new RoslynMemberBase(this.service, symbol, file ?? this.service.GetFile(symbol));
        }

        public Entity CreateClassType(FileEntry file, SyntaxNode node, ITypeSymbol symbol)
        {
            // The symbol must be an INamedTypeSymbol; an array or type-parameter symbol makes the
            // cast throw InvalidCastException.
            return new RoslynClassType(this.service, (INamedTypeSymbol)symbol, file ?? this.service.GetFile(symbol));
        }
    }

    /// <summary>A type declared in source.</summary>
    public class RoslynClassType : Entity
    {
        private readonly RoslynService service;

        internal RoslynClassType(RoslynService service, INamedTypeSymbol symbol, FileEntry file)
        {
            this.service = service;
            this.Symbol = symbol;
            this.File = file;
        }

        public INamedTypeSymbol Symbol { get; private set; }

        public FileEntry File { get; private set; }

        public FileEntry GetFile()
        {
            return this.File;
        }

        public override string GetIdentifier()
        {
            // Gives the simple name only, without namespace or type arguments, so List<T> and a
            // List class in another namespace share the identifier "List".
            return this.Symbol.Name;
        }

        /// <summary>The direct base type (not object) and the direct interfaces.</summary>
        public IEnumerable<Entity> GetSuperTypes()
        {
            // Only classes report a base type. Structs and enums, whose BaseType is ValueType or
            // Enum, are left out, and object is skipped because every class has it.
            var superTypes = new List<INamedTypeSymbol>();
            if (this.Symbol.BaseType != null && this.Symbol.BaseType.SpecialType != SpecialType.System_Object && this.Symbol.TypeKind == TypeKind.Class)
            {
                superTypes.Add(this.Symbol.BaseType);
            }

            // Interfaces holds only the interfaces listed directly on this type, not the ones
            // inherited from bases or other interfaces.
            superTypes.AddRange(this.Symbol.Interfaces);
            // Types declared in source become RoslynClassType; metadata types become
            // ClassTypeEntity built from their display string, for example System.IDisposable.
            return superTypes.Select(t => t.Locations.Any(l => l.IsInSource)
                ? (Entity)new RoslynClassType(this.service, t, this.service.GetFile(t))
                : new ClassTypeEntity(t.ToDisplayString()));
        }

        /// <summary>True when the other type is this type's direct base type or one of its own interfaces.</summary>
        public bool Inherits(RoslynClassType other)
        {
            // Both symbols are mapped into this type's project compilation first, because the same
            // type seen through two compilations does not compare equal.
            var target = this.Rebind(other.Symbol);
            if (target == null)
            {
                return false;
            }

            var self = this.Rebind(this.Symbol);
            // Comparing OriginalDefinition lets a constructed base such as Base<int> match the
            // generic definition Base<T>.
            if (self.BaseType != null && self.BaseType.OriginalDefinition.Equals(target.OriginalDefinition))
            {
                return true;
            }

            return self.Interfaces.Any(i => i.OriginalDefinition.Equals(target.OriginalDefinition));
        }

        /// <summary>The members of this type that implement the given interface member.</summary>
        public IEnumerable<RoslynMemberBase> FindImplementationsForInterfaceMember(RoslynMemberBase member)
        {
            // Both symbols are mapped into this type's compilation; if either cannot be resolved,
            // the sequence is empty.
            var self = this.Rebind(this.Symbol);
            var interfaceMember = this.Rebind(member.Symbol);
            if (self == null || interfaceMember == null)
            {
                yield break;
            }

            // FindImplementationForInterfaceMember can return an implementation inherited from a
            // base class. The containing-type check keeps only one declared in this type, so at
            // most one element is yielded.
            var implementation = self.FindImplementationForInterfaceMember(interfaceMember);
            if (implementation != null && implementation.ContainingType.OriginalDefinition.Equals(self.OriginalDefinition))
            {
                yield return new RoslynMemberBase(this.service, implementation, this.service.GetFile(implementation));
            }
        }

        /// <summary>The same symbol in the compilation of this type's project, so symbols from different projects compare.</summary>
        private T Rebind<T>(T symbol) where T : class, ISymbol
        {
            // The context is this type's symbol, so the lookup uses the project of this type's
            // first source file.
            return RoslynSymbolBinder.Rebind(this.service, this.Symbol, symbol);
        }
    }

    /// <summary>A member declared in source.</summary>
    public class RoslynMemberBase : Entity
    {
        private readonly RoslynService service;

        internal RoslynMemberBase(RoslynService service, ISymbol symbol, FileEntry file)
        {
            this.service = service;
            this.Symbol = symbol;
            this.File = file;
        }

        public ISymbol Symbol { get; private set; }

        public FileEntry File { get; private set; }

        public FileEntry GetFile()
        {
            return this.File;
        }

        /// <summary>The member name; the interface part of an explicit implementation is left out.</summary>
        public override string GetIdentifier()
        {
            // Explicit implementations carry a qualified name such as
            // "System.IDisposable.Dispose"; everything after the last dot is kept, giving
            // "Dispose". Names without a dot are returned unchanged.
            var name = this.Symbol.Name;
            int dot = name.LastIndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1) : name;
        }

        /// <summary>True when this member directly overrides the other one.</summary>
        public bool IsOverriding(RoslynMemberBase other)
        {
            // Only the member this one directly overrides is compared. With C.M overriding B.M and
            // B.M overriding A.M, C.M is overriding B.M but not A.M. Only the other member is
            // rebound, since this symbol is the context.
            var target = RoslynSymbolBinder.Rebind(this.service, this.Symbol, other.Symbol);
            var overridden = Overridden(this.Symbol);
            return target != null && overridden != null && overridden.OriginalDefinition.Equals(target.OriginalDefinition);
        }

        public Entity TryGetOverriddenMember()
        {
            var overridden = Overridden(this.Symbol);
            // An overridden member from metadata, such as object.ToString, gives null.
            // OriginalDefinition unwraps a member of a constructed generic base.
            return overridden == null || !overridden.Locations.Any(l => l.IsInSource) ? null : new RoslynMemberBase(this.service, overridden.OriginalDefinition, this.service.GetFile(overridden));
        }

        /// <summary>The first interface member this member implements.</summary>
        public Entity TryGetImplementedMember()
        {
            // A member with no containing type implements nothing.
            var type = this.Symbol.ContainingType;
            if (type == null)
            {
                return null;
            }

            // AllInterfaces includes inherited interfaces. Each interface member is asked which
            // member of this type implements it, and the first one that resolves to this symbol
            // and is declared in source wins.
            foreach (var interfaceType in type.AllInterfaces)
            {
                foreach (var interfaceMember in interfaceType.GetMembers())
                {
                    var implementation = type.FindImplementationForInterfaceMember(interfaceMember);
                    if (implementation != null && implementation.Equals(this.Symbol) && interfaceMember.Locations.Any(l => l.IsInSource))
                    {
                        return new RoslynMemberBase(this.service, interfaceMember.OriginalDefinition, this.service.GetFile(interfaceMember));
                    }
                }
            }

            return null;
        }

        private static ISymbol Overridden(ISymbol symbol)
        {
            // Only methods, properties (indexers included) and events can override; any other
            // symbol gives null.
            var method = symbol as IMethodSymbol;
            if (method != null)
            {
                return method.OverriddenMethod;
            }

            var property = symbol as IPropertySymbol;
            if (property != null)
            {
                return property.OverriddenProperty;
            }

            var eventSymbol = symbol as IEventSymbol;
            return eventSymbol != null ? eventSymbol.OverriddenEvent : null;
        }
    }

    /// <summary>
    /// Maps a symbol into another project's compilation so it can be compared with symbols from
    /// that project.
    /// </summary>
    internal static class RoslynSymbolBinder
    {
        /// <summary>Finds the symbol again in the compilation that holds the context symbol.</summary>
        public static T Rebind<T>(RoslynService service, ISymbol context, T symbol) where T : class, ISymbol
        {
            // A null symbol gives null. Otherwise the result is never null: the input symbol is
            // returned as it is whenever it cannot be mapped.
            if (symbol == null)
            {
                return null;
            }

            // The context's file comes from its first source location. For a metadata context
            // there is no file, GetDocument gives null, and the symbol is returned unmapped.
            var contextDocument = service.GetDocument(service.GetFile(context));
            if (contextDocument == null)
            {
                return symbol;
            }

            var compilation = contextDocument.Project.GetCompilationAsync().Result;
            // FindSimilarSymbols looks the symbol up by its identity in the target compilation;
            // the first match is used, and the original symbol is kept when none is found.
            return Microsoft.CodeAnalysis.FindSymbols.SymbolFinder.FindSimilarSymbols(symbol, compilation).FirstOrDefault() ?? symbol;
        }
    }

    /// <summary>A type declaration of a file.</summary>
    public class RoslynTypeDeclaration : IClassDeclaration
    {
        /// <summary>
        /// Token of the type's name; it only supplies the identifier span.
        /// </summary>
        private readonly SyntaxToken identifier;

        public RoslynTypeDeclaration(RoslynClassType classType, SyntaxToken identifier)
        {
            this.Classtype = classType;
            this.identifier = identifier;
            var symbol = classType.Symbol;
            var modifiers = Telerik.JustCode.CommonLanguageModel.Core.Modifiers.None;
            // Final marks types nothing can derive from: sealed and static classes, structs, enums
            // and delegates. A static class therefore gets both Final and Static.
            if (symbol.IsSealed || symbol.IsStatic || symbol.TypeKind == TypeKind.Struct || symbol.TypeKind == TypeKind.Enum || symbol.TypeKind == TypeKind.Delegate)
            {
                modifiers |= Telerik.JustCode.CommonLanguageModel.Core.Modifiers.Final;
            }

            // Interfaces report IsAbstract as true, so they get Abstract as well.
            if (symbol.IsAbstract)
            {
                modifiers |= Telerik.JustCode.CommonLanguageModel.Core.Modifiers.Abstract;
            }

            if (symbol.IsStatic)
            {
                modifiers |= Telerik.JustCode.CommonLanguageModel.Core.Modifiers.Static;
            }

            this.Modifiers = new ModifierSet(modifiers);
        }

        public RoslynClassType Classtype { get; private set; }

        public bool IsNone
        {
            // A declaration built with a null class type stands for the none value of the model.
            get { return this.Classtype == null; }
        }

        public ModifierSet Modifiers { get; private set; }

        Entity ITypeDeclaration.Classtype()
        {
            return this.Classtype;
        }

        public CodeSpan IdentifierCodeSpan()
        {
            // Gives zero-based line and character positions of the identifier token passed to the
            // constructor.
            return this.identifier.GetLocation().ToCodeSpan();
        }
    }

    /// <summary>A member declaration of a file.</summary>
    public class RoslynMemberDeclarationBase : IMemberDeclaration
    {
        public RoslynMemberDeclarationBase(RoslynMemberBase member)
        {
            this.Member = member;
        }

        public RoslynMemberBase Member { get; private set; }

        public bool IsNone
        {
            get { return this.Member == null; }
        }

        Entity IMemberDeclaration.Member()
        {
            return this.Member;
        }

        public CodeSpan IdentifierCodeSpan()
        {
            // A symbol's first source location is its name, so this is the identifier span. A
            // member with no source location gives CodeSpan.None.
            var location = this.Member.Symbol.Locations.FirstOrDefault(l => l.IsInSource);
            return location == null ? CodeSpan.None : location.ToCodeSpan();
        }
    }
}
