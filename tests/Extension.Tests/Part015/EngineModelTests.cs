/*
 * Tests the language model over Roslyn. CreateModel builds a new workspace for each test that
 * references the core library, fills it with the given path and source pairs, and wraps it in a
 * RoslynService and a Model. The first test queries the index for files by name and
 * classification, then checks inheritance and override relations on the declared entities. The
 * other tests cover file declarations and their code markers through a SolutionModel,
 * naming-policy checks, spans in the XML key-binding tree, and rendering compiled metadata as C#
 * declarations.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Extensions;
using Node = Telerik.JustCode.CommonLanguageModel.KeyBindings.Node;
using XmlTree = Telerik.JustCode.CommonLanguageModel.KeyBindings.SyntaxTree;
using Telerik.JustCode.LanguageFrontend.Dotnet.Pereader;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Xunit;

namespace Extension.Tests.Part015
{
    public class EngineModelTests
    {
        private const string BaseFile = "/src/Shapes.cs";
        private const string DerivedFile = "/src/Circle.cs";
        /// <summary>
        /// Declares a class whose name is "Shapes", close to "Shape", with an Area that overrides
        /// nothing; it shows that lookups match whole names and roles.
        /// </summary>
        private const string OtherFile = "/src/Other.cs";

        [Fact]
        public void IndexFindsInheritorsAndOverridesAndTheEntitiesConfirmThem()
        {
            var model = CreateModel(
                new[] { BaseFile, "namespace N { public abstract class Shape { public abstract double Area(); public virtual string Name() { return null; } } public interface IDrawable { void Draw(); } }" },
                new[] { DerivedFile, "namespace N { public class Circle : Shape, IDrawable { public override double Area() { return 1; } public void Draw() { } } public class Ring : Circle { public override double Area() { return 2; } } }" },
                new[] { OtherFile, "namespace N { public class Shapes { public double Area() { return 0; } } }" });

            // "Shape" appears as a base type only in Circle.cs, and filtering those files to the
            // "inheritor" classification leaves just that one file.
            var inheritorFiles = model.Index.FilterFilesByClassification(model.Index.GetFilesContaining("Shape", "baseType"), "inheritor").ToList();
            Assert.Equal(new[] { new FileEntry(new FilePath(DerivedFile)) }, inheritorFiles);
            // Single counts files: both Circle.Area and Ring.Area are overrides, but both live in
            // Circle.cs, and Other.cs's Area overrides nothing.
            Assert.Single(model.Index.GetFilesContaining("Area", "overrideMember"));
            Assert.Single(model.Index.GetFilesContaining("Draw", "implementingMember"));
            // Shapes is declared in Other.cs but is never used as a base type, so the query is
            // empty.
            Assert.Empty(model.Index.GetFilesContaining("Shapes", "baseType"));

            var baseEntities = model.space.GetDeclaredEntitiesOfFile(new FileEntry(new FilePath(BaseFile))).ToList();
            var shape = baseEntities.OfType<RoslynClassType>().Single(t => t.GetIdentifier() == "Shape");
            var area = baseEntities.OfType<RoslynMemberBase>().Single(m => m.GetIdentifier() == "Area");
            var draw = baseEntities.OfType<RoslynMemberBase>().Single(m => m.GetIdentifier() == "Draw");
            var derivedEntities = model.space.GetDeclaredEntitiesOfFile(inheritorFiles[0]).ToList();
            var circle = derivedEntities.OfType<RoslynClassType>().Single(t => t.GetIdentifier() == "Circle");
            // Circle and Ring both declare Area in the same file; First and Last pick them by
            // declaration order, Circle's first.
            var circleArea = derivedEntities.OfType<RoslynMemberBase>().First(m => m.GetIdentifier() == "Area");
            var ringArea = derivedEntities.OfType<RoslynMemberBase>().Last(m => m.GetIdentifier() == "Area");
            var other = model.space.GetDeclaredEntitiesOfFile(new FileEntry(new FilePath(OtherFile))).OfType<RoslynClassType>().Single();

            Assert.True(circle.Inherits(shape));
            Assert.False(other.Inherits(shape));
            Assert.True(circleArea.IsOverriding(area));
            Assert.True(ringArea.IsOverriding(circleArea));
            // Ring.Area overrides Circle.Area, not Shape.Area directly, so IsOverriding checks
            // only the immediate overridden member and does not walk up the chain.
            Assert.False(ringArea.IsOverriding(area));
            Assert.Equal("Area", ((RoslynMemberBase)circleArea.TryGetOverriddenMember()).GetIdentifier());
            Assert.Equal("Draw", circle.FindImplementationsForInterfaceMember(draw).Single().GetIdentifier());
            // Super types come in declaration order, base class then interface, and the implicit
            // object base is not listed.
            Assert.Equal(new[] { "Shape", "IDrawable" }, circle.GetSuperTypes().Select(t => t.GetIdentifier()).ToArray());
        }

        [Fact]
        public void DeclarationsOfAFileCarryTheirCodeMarkers()
        {
            var model = CreateModel(new[] { BaseFile, "sealed class A\n{\n    void M() { }\n}" });
            var solution = new SolutionModel(model, new UIProcess(() => null));
            var file = solution.GetFileModel(new FilePath(BaseFile));

            var declarations = file.AllDeclarations().ToList();
            // The first declaration is the class and the second is method M.
            var type = declarations[0].As<IClassDeclaration>();
            declarations[1].AddCodeMarker("marker", this, declarations[1].IdentifierCodeSpan());

            // The C# sealed modifier is reported as the Final flag.
            Assert.True(type.Modifiers.Modifiers.HasFlag(Modifiers.Final));
            Assert.True(declarations[1].Is<IMemberDeclaration>());
            Assert.Equal(new CodeSpan(2, 9, 2, 10), file.CodeMarkers.Single().CodeSpan);
            Assert.Equal("C#", file.FileLanguageName);
        }

        [Fact]
        public void NamingRulesCheckPrefixSuffixAndCasing()
        {
            var pascal = new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true };
            var camel = new NamingPolicy { RuleIdentifier = "CamelCase" };
            var prefixed = new NamingPolicy { RuleIdentifier = "PascalCase", Prefix = "I" };
            var underscored = new NamingPolicy { RuleIdentifier = "PascalCaseUnderscore" };

            Assert.True(pascal.Verify("OrderItem").Matches);
            // The snake-case "order_item" is rewritten to "OrderItem" under the PascalCase rule.
            Assert.Equal("OrderItem", pascal.Verify("order_item").CorrectName);
            Assert.Equal("orderItem", camel.Verify("OrderItem").CorrectName);
            // The prefix rule adds "I" in front of the Pascal-cased name: "shape" becomes
            // "IShape".
            Assert.Equal("IShape", prefixed.Verify("shape").CorrectName);
            Assert.True(prefixed.Verify("IShape").Matches);
            Assert.True(underscored.Verify("Button_Click").Matches);
            // "_" has no letters to build a name from, so no correct name is offered.
            Assert.Null(pascal.Verify("_").CorrectName);
        }

        [Fact]
        public void XmlTreesGiveTheEnclosingNodes()
        {
            var tree = XmlTree.ParseXml("<Grid>\n  <TextBlock Text=\"a\" />\n</Grid>", "XAML");

            var attribute = tree.GetNodeAt(new CodeSpan(1, 14, 1, 14));
            var element = tree.GetParentNode(attribute);

            Assert.Equal(new CodeSpan(1, 13, 1, 21), tree.GetCodeSpan(attribute));
            Assert.Equal(new CodeSpan(1, 2, 1, 24), tree.GetCodeSpan(element));
            Assert.Equal(new CodeSpan(0, 0, 2, 7), tree.GetCodeSpan(tree.GetParentNode(element)));
            Assert.Equal(Node.None, tree.GetNodeAt(new CodeSpan(5, 0, 5, 0)));
            // The unclosed element does not parse, and ParseXml returns null instead of throwing.
            Assert.Null(XmlTree.ParseXml("<Grid>", "XML"));
        }

        [Fact]
        public void MetadataTypesAreWrittenAsDeclarations()
        {
            // Uses the core library's file and a type name inside it; the result is C# text with
            // the type's namespace, declaration and members.
            var text = MetadataToCSConverter.GetInstance().GetSignatureFileContent(typeof(object).Assembly.Location, "System.IDisposable");

            Assert.Contains("namespace System", text);
            Assert.Contains("public interface IDisposable", text);
            Assert.Contains("void Dispose();", text);
        }

        /// <summary>
        /// Each entry is a two-element array of path then source text; the path serves as both
        /// document name and file path so FilePath lookups find it.
        /// </summary>
        private static Model CreateModel(params string[][] files)
        {
            // A fresh workspace per call, unlike the shared instance used elsewhere, keeps each
            // test's files to itself.
            var workspace = new JustCodeRoslynWorkspace();
            var project = workspace.AddProject(ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Default, "P", "P", LanguageNames.CSharp)
                .WithMetadataReferences(new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }));
            foreach (var file in files)
            {
                workspace.AddDocument(DocumentInfo.Create(DocumentId.CreateNewId(project.Id), file[0], filePath: file[0],
                    loader: TextLoader.From(TextAndVersion.Create(Microsoft.CodeAnalysis.Text.SourceText.From(file[1]), VersionStamp.Default))));
            }

            var service = new RoslynService(workspace);
            // The model gets a delegate for the solution instead of a fixed solution object.
            return new Model(service, () => workspace.CurrentSolution);
        }
    }
}
