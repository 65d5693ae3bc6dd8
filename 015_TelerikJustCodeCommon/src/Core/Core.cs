/*
 * Gives the engine its picture of the solution: files known by path, named code entities, and a
 * Model that bundles the compiler-platform service with three views built over it. Index scans
 * every C# syntax tree of the solution the delegate currently returns, maps names under three
 * classifications to the files holding them, keeps the set of files that declare types with a base
 * list, and rebuilds only when the delegate hands back a different Solution object.
 * DeclarationSpace asks the service for a file's document and turns its declared types and their
 * in-file members into entities. SyntaxTrees chooses XML-family parsers by extension and reads
 * file text from a host provider or from disk. FileEntry's path-only equality lets entries built
 * in different places match in the index's sets and lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonLanguageModel.KeyBindings;

namespace Telerik.JustCode.CommonLanguageModel.Core
{
    /// <summary>A file of the solution, known by its path.</summary>
    public sealed class FileEntry : IEquatable<FileEntry>
    {
        /// <summary>
        /// Two nulls count as equal, and null never equals a non-null entry; null hashes to 0.
        /// Otherwise it defers to path equality, so it can key sets that may hold null entries.
        /// </summary>
        public static readonly IEqualityComparer<FileEntry> SameFileComparer = new FileEntryComparer();

        public FileEntry(FilePath path)
        {
            // A null path becomes FilePath.None, so Equals, GetHashCode and ToString never have a
            // null path to dereference.
            this.Path = path ?? FilePath.None;
        }

        public FilePath Path { get; private set; }

        public FilePath GetFilePath()
        {
            return this.Path;
        }

        /// <summary>
        /// Equality is by path alone through FilePath's == operator. Two entries made separately
        /// for the same path are equal, which Index's HashSets and the Contains check in
        /// FilterFilesByClassification depend on.
        /// </summary>
        public bool Equals(FileEntry other)
        {
            return other != null && this.Path == other.Path;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as FileEntry);
        }

        public override int GetHashCode()
        {
            return this.Path.GetHashCode();
        }

        public override string ToString()
        {
            return this.Path.ToString();
        }

        private class FileEntryComparer : IEqualityComparer<FileEntry>
        {
            public bool Equals(FileEntry x, FileEntry y)
            {
                // ReferenceEquals handles the case where both are null; after that, x.Equals
                // returns false when y is null.
                return ReferenceEquals(x, y) || (x != null && x.Equals(y));
            }

            public int GetHashCode(FileEntry obj)
            {
                return obj == null ? 0 : obj.GetHashCode();
            }
        }
    }

    /// <summary>A code element the engine knows: a type or a member.</summary>
    public abstract class Entity
    {
        public abstract string GetIdentifier();
    }

    /// <summary>A type known only by name, such as one from a referenced assembly.</summary>
    public class ClassTypeEntity : Entity
    {
        public ClassTypeEntity(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public override string GetIdentifier()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// The engine's model of the solution: the compiler-platform service, the index of names, the
    /// declarations of each file and the generic syntax trees.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Index and trees take the solution delegate and call it on each use, so they see whatever
        /// solution it returns at that moment; space goes through the service instead.
        /// </summary>
        public readonly DeclarationSpace space;
        public readonly SyntaxTrees trees;

        public Model(IRoslynService roslynService, Func<Microsoft.CodeAnalysis.Solution> solution)
        {
            this.RoslynService = roslynService;
            this.Index = new Index(solution);
            this.space = new DeclarationSpace(roslynService);
            this.trees = new SyntaxTrees(solution);
        }

        public IRoslynService RoslynService { get; private set; }

        public Index Index { get; private set; }
    }

    /// <summary>
    /// Which files hold which names: base-list names ("baseType"), names of override members
    /// ("overrideMember"), member names of types with a base list ("implementingMember"); and the
    /// files that declare types with a base list ("inheritor").
    /// </summary>
    public class Index
    {
        private readonly Func<Microsoft.CodeAnalysis.Solution> solution;
        private readonly object sync = new object();
        private Microsoft.CodeAnalysis.Solution indexedSolution;
        private Dictionary<string, Dictionary<string, HashSet<FileEntry>>> entries;
        private HashSet<FileEntry> inheritorFiles;

        public Index(Func<Microsoft.CodeAnalysis.Solution> solution)
        {
            this.solution = solution;
        }

        /// <summary>
        /// Update runs first, so the result reflects the current solution. The set is copied with
        /// ToList, so callers cannot change the index and a later rebuild does not change what they
        /// hold. A null identifier or an unknown classification gives an empty result; "inheritor"
        /// also gives an empty result here, because it is not a key of entries.
        /// </summary>
        public IEnumerable<FileEntry> GetFilesContaining(string identifier, string classification)
        {
            this.Update();
            Dictionary<string, HashSet<FileEntry>> byName;
            HashSet<FileEntry> files;
            if (identifier != null && this.entries.TryGetValue(classification, out byName) && byName.TryGetValue(identifier, out files))
            {
                return files.ToList();
            }

            return Enumerable.Empty<FileEntry>();
        }

        public IEnumerable<FileEntry> FilterFilesByClassification(IEnumerable<FileEntry> files, string classification)
        {
            this.Update();
            // Any classification other than "inheritor" returns the input sequence itself,
            // unfiltered and uncopied. "inheritor" keeps only the files that declare a type with a
            // base list.
            if (classification != "inheritor")
            {
                return files;
            }

            return files.Where(f => this.inheritorFiles.Contains(f)).ToList();
        }

        private void Update()
        {
            // The lock makes rebuilds one at a time. The cache check compares Solution objects, so
            // any new snapshot from the workspace causes a full rescan.
            lock (this.sync)
            {
                var current = this.solution();
                if (current == this.indexedSolution && this.entries != null)
                {
                    return;
                }

                // The new maps are built in locals and assigned at the end, so the fields never
                // hold a half-built index.
                var entries = new Dictionary<string, Dictionary<string, HashSet<FileEntry>>>();
                var inheritors = new HashSet<FileEntry>();
                foreach (var document in current.Projects.SelectMany(p => p.Documents))
                {
                    // Result waits synchronously for the tree. A root that is not C# (a VB
                    // document, for example) fails the cast and is skipped.
                    var root = document.GetSyntaxRootAsync().Result as Microsoft.CodeAnalysis.CSharp.CSharpSyntaxNode;
                    if (root == null)
                    {
                        continue;
                    }

                    // A document with no file path is keyed by its name instead.
                    var file = new FileEntry(new FilePath(document.FilePath ?? document.Name));
                    foreach (var node in root.DescendantNodes())
                    {
                        var type = node as Microsoft.CodeAnalysis.CSharp.Syntax.TypeDeclarationSyntax;
                        // Covers class, struct and interface declarations that have a base list. A
                        // type without a base list adds nothing under baseType or
                        // implementingMember.
                        if (type != null && type.BaseList != null)
                        {
                            inheritors.Add(file);
                            foreach (var baseType in type.BaseList.Types)
                            {
                                // Qualified and generic bases reduce to their last simple name:
                                // "System.IDisposable" gives "IDisposable" and "List<int>" gives
                                // "List". Forms that SimpleName cannot name give null, and Add
                                // drops them.
                                Add(entries, "baseType", SimpleName(baseType.Type), file);
                            }

                            foreach (var member in type.Members)
                            {
                                // Every member is offered, but fields, constructors and nested
                                // types map to null in MemberName and are dropped by Add.
                                Add(entries, "implementingMember", MemberName(member), file);
                            }
                        }

                        var declaration = node as Microsoft.CodeAnalysis.CSharp.Syntax.MemberDeclarationSyntax;
                        // Applies to any member declaration in the file, whether or not its type
                        // has a base list.
                        if (declaration != null && Telerik.JustCode.LanguageFrontend.Roslyn.RoslynExtensions.GetModifiers(declaration).Any(m => m.ValueText == "override"))
                        {
                            Add(entries, "overrideMember", MemberName(declaration), file);
                        }
                    }
                }

                this.entries = entries;
                this.inheritorFiles = inheritors;
                this.indexedSolution = current;
            }
        }

        /// <summary>
        /// Null or empty names are ignored, and inner maps are created on first use. The HashSet
        /// stores a file once per name: two overloads of Foo in a.cs record a.cs a single time.
        /// </summary>
        private static void Add(Dictionary<string, Dictionary<string, HashSet<FileEntry>>> entries, string classification, string name, FileEntry file)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            Dictionary<string, HashSet<FileEntry>> byName;
            if (!entries.TryGetValue(classification, out byName))
            {
                entries[classification] = byName = new Dictionary<string, HashSet<FileEntry>>();
            }

            HashSet<FileEntry> files;
            if (!byName.TryGetValue(name, out files))
            {
                byName[name] = files = new HashSet<FileEntry>();
            }

            files.Add(file);
        }

        /// <summary>
        /// Recurses into the right side, so "A.B.C" gives "C". Any type syntax that is neither
        /// qualified nor a simple name gives null.
        /// </summary>
        private static string SimpleName(Microsoft.CodeAnalysis.CSharp.Syntax.TypeSyntax type)
        {
            var qualified = type as Microsoft.CodeAnalysis.CSharp.Syntax.QualifiedNameSyntax;
            if (qualified != null)
            {
                return SimpleName(qualified.Right);
            }

            var simple = type as Microsoft.CodeAnalysis.CSharp.Syntax.SimpleNameSyntax;
            return simple != null ? simple.Identifier.ValueText : null;
        }

        /// <summary>
        /// Gives the declared name of methods, properties and events. For an event field it gives
        /// only the first declarator: "event EventHandler A, B;" gives "A". Every indexer gets the
        /// fixed key "this[]". All other members give null.
        /// </summary>
        private static string MemberName(Microsoft.CodeAnalysis.CSharp.Syntax.MemberDeclarationSyntax member)
        {
            var method = member as Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax;
            if (method != null)
            {
                return method.Identifier.ValueText;
            }

            var property = member as Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax;
            if (property != null)
            {
                return property.Identifier.ValueText;
            }

            var eventDeclaration = member as Microsoft.CodeAnalysis.CSharp.Syntax.EventDeclarationSyntax;
            if (eventDeclaration != null)
            {
                return eventDeclaration.Identifier.ValueText;
            }

            var eventField = member as Microsoft.CodeAnalysis.CSharp.Syntax.EventFieldDeclarationSyntax;
            if (eventField != null && eventField.Declaration.Variables.Count > 0)
            {
                return eventField.Declaration.Variables[0].Identifier.ValueText;
            }

            return member is Microsoft.CodeAnalysis.CSharp.Syntax.IndexerDeclarationSyntax ? "this[]" : null;
        }
    }

    /// <summary>The types and members each file declares.</summary>
    public class DeclarationSpace
    {
        private readonly IRoslynService roslynService;

        public DeclarationSpace(IRoslynService roslynService)
        {
            this.roslynService = roslynService;
        }

        /// <summary>
        /// A file the service has no document for yields no entities. Otherwise each type entity is
        /// followed by its members' entities.
        /// </summary>
        public IEnumerable<Entity> GetDeclaredEntitiesOfFile(FileEntry file)
        {
            var document = this.roslynService.GetDocument(file);
            if (document == null)
            {
                return Enumerable.Empty<Entity>();
            }

            var entities = new List<Entity>();
            var entityService = this.roslynService.EntityService();
            foreach (var type in this.roslynService.GetDeclaredClassesSymbols(document))
            {
                // Picks the type's declaration in this document; for a type declared only
                // elsewhere this is null.
                var typeNode = type.DeclaringSyntaxReferences.Select(r => r.GetSyntax()).FirstOrDefault(n => n.SyntaxTree.FilePath == document.FilePath);
                entities.Add(entityService.CreateClassType(file, typeNode, type));
                // Keeps explicitly declared members with a source location in this document, so a
                // partial type contributes only the members written in this file.
                foreach (var member in type.GetMembers().Where(m => !m.IsImplicitlyDeclared && m.Locations.Any(l => l.IsInSource && l.SourceTree.FilePath == document.FilePath)))
                {
                    // Unlike typeNode, this takes the first declaring reference without checking
                    // its file.
                    var memberNode = member.DeclaringSyntaxReferences.Select(r => r.GetSyntax()).FirstOrDefault();
                    entities.Add(entityService.CreateMember(file, memberNode, member));
                }
            }

            return entities;
        }
    }

    /// <summary>The generic syntax trees of the XML-family files (XML, XAML, config, resx).</summary>
    public class SyntaxTrees
    {
        private readonly Func<Microsoft.CodeAnalysis.Solution> solution;

        public SyntaxTrees(Func<Microsoft.CodeAnalysis.Solution> solution)
        {
            this.solution = solution;
        }

        /// <summary>The host hands the text of the files the workspace does not hold.</summary>
        public Func<FilePath, string> FileTextProvider { get; set; }

        /// <summary>
        /// Looks only at the first tree (for .xaml, the XAML tree when it parsed). The tree is
        /// returned only when the location falls on a node other than Node.None.
        /// </summary>
        public SyntaxTree GetSyntaxTreeAt(FileEntry file, CodeSpan location)
        {
            var tree = this.GetSyntaxTrees(file).FirstOrDefault();
            return tree != null && tree.GetNodeAt(location) != Node.None ? tree : null;
        }

        public IEnumerable<SyntaxTree> GetSyntaxTrees(FileEntry file)
        {
            // A null path becomes empty, so its extension is empty and falls to the default
            // branch.
            var path = file.Path.Path ?? string.Empty;
            // Lower-casing makes ".XAML" and ".xaml" match the same case.
            var extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            string[] languages;
            switch (extension)
            {
                case ".xaml":
                    // A .xaml file gives up to two trees, XAML first and then XML.
                    languages = new[] { "XAML", "XML" };
                    break;
                case ".xml":
                case ".config":
                case ".resx":
                case ".csproj":
                case ".vbproj":
                    languages = new[] { "XML" };
                    break;
                default:
                    return Enumerable.Empty<SyntaxTree>();
            }

            // When a provider is set it is always used and the disk is never read, even if the
            // provider returns null. Null text gives no trees.
            var text = this.FileTextProvider != null ? this.FileTextProvider(file.Path) : (System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null);
            // Languages whose parse returns null are dropped, and ToList runs each parse once.
            return text == null ? Enumerable.Empty<SyntaxTree>() : languages.Select(l => SyntaxTree.ParseXml(text, l)).Where(t => t != null).ToList();
        }
    }
}
