/*
 * Chooses which of the user's C# naming options applies to a declaration, and finds the name to
 * check and where to report it. NamingPolicies reads the code style settings and picks an option
 * by syntax kind. Classes also go by their base types, members drop out when they are overrides or
 * explicit implementations, and variables go by const, static, readonly and accessibility. The
 * caller gets a list that always holds a primary policy. GetNameAndLocation gets the identifier
 * from the same syntax kinds, and Verify checks a name against one policy.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Extensions;

namespace Telerik.JustCode.RoslynCSharpWarnings.NamingConventionsInconsitency
{
    /// <summary>Picks the user's naming policies for a C# declaration and gives its name and place.</summary>
    internal static class CSharpNamingConventionsHelper
    {
        /// <summary>
        /// The policies of the naming option that covers the declaration, from the C# code style
        /// settings. A declaration that no option covers, or an option without a primary policy,
        /// gets one primary policy that does not exist.
        /// </summary>
        public static List<NamingPolicy> NamingPolicies(SyntaxNode node, SemanticModel model)
        {
            // The settings are read from the application's service container on every call, so
            // changes to the options apply to the next declaration checked.
            var settings = JustCodeApplication.Instance.ServiceContainer.SettingsService.Get<CSharpCodeStyleSettings>().NamingConventionsSettings;
            var option = settings == null ? null : SelectOption(settings, node, model);
            // ToList copies the option, so adding the default primary policy below leaves the
            // stored settings unchanged.
            var policies = option == null ? new List<NamingPolicy>() : option.ToList();
            // For example, an option whose policies all have IsPrimary false gets one new primary
            // policy appended, and a null option becomes a list with only that policy.
            if (!policies.Any(p => p.IsPrimary))
            {
                policies.Add(new NamingPolicy { IsPrimary = true });
            }

            return policies;
        }

        /// <summary>The declared name and the place to report it.</summary>
        public static KeyValuePair<string, Location> GetNameAndLocation(SyntaxNode node)
        {
            SyntaxToken identifier;
            switch (node.Kind())
            {
                case SyntaxKind.ClassDeclaration:
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.InterfaceDeclaration:
                case SyntaxKind.EnumDeclaration:
                    identifier = ((BaseTypeDeclarationSyntax)node).Identifier;
                    break;
                case SyntaxKind.DelegateDeclaration:
                    identifier = ((DelegateDeclarationSyntax)node).Identifier;
                    break;
                case SyntaxKind.NamespaceDeclaration:
                    // The innermost namespace is the one the name declares.
                    var name = ((NamespaceDeclarationSyntax)node).Name;
                    // For namespace A.B.C the name checked is C, but the location reported spans
                    // all of A.B.C.
                    var last = name.DescendantTokens().Last(t => t.IsKind(SyntaxKind.IdentifierToken));
                    return new KeyValuePair<string, Location>(last.ValueText, name.GetLocation());
                case SyntaxKind.MethodDeclaration:
                    identifier = ((MethodDeclarationSyntax)node).Identifier;
                    break;
                case SyntaxKind.PropertyDeclaration:
                    identifier = ((PropertyDeclarationSyntax)node).Identifier;
                    break;
                case SyntaxKind.EventDeclaration:
                    identifier = ((EventDeclarationSyntax)node).Identifier;
                    break;
                case SyntaxKind.VariableDeclarator:
                    identifier = ((VariableDeclaratorSyntax)node).Identifier;
                    break;
                case SyntaxKind.EnumMemberDeclaration:
                    identifier = ((EnumMemberDeclarationSyntax)node).Identifier;
                    break;
                case SyntaxKind.Parameter:
                    identifier = ((ParameterSyntax)node).Identifier;
                    break;
                default:
                    // Syntax kinds not listed give an empty name and the location of the whole
                    // node.
                    return new KeyValuePair<string, Location>(string.Empty, node.GetLocation());
            }

            // ValueText drops the verbatim prefix, so @class is checked as class.
            return new KeyValuePair<string, Location>(identifier.ValueText, identifier.GetLocation());
        }

        public static NamingRuleAnalysisResult Verify(NamingPolicy policy, string name)
        {
            return policy.Verify(name);
        }

        private static List<NamingPolicy> SelectOption(CSharpNamingConventionsSettings settings, SyntaxNode node, SemanticModel model)
        {
            switch (node.Kind())
            {
                case SyntaxKind.ClassDeclaration:
                    var type = model.GetDeclaredSymbol(node) as INamedTypeSymbol;
                    // The Exception check comes first, so a class deriving from Exception always
                    // gets the exception option; other classes get the attribute option or the
                    // plain type option.
                    if (DerivesFrom(type, "System.Exception"))
                    {
                        return settings.ExceptionTypesNamingOption;
                    }

                    return DerivesFrom(type, "System.Attribute") ? settings.AttributeTypesNamingOption : settings.TypesNamingOption;
                case SyntaxKind.InterfaceDeclaration:
                    return settings.InterfacesNamingOption;
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.EnumDeclaration:
                case SyntaxKind.DelegateDeclaration:
                    return settings.TypesNamingOption;
                case SyntaxKind.NamespaceDeclaration:
                    return settings.NamespacesNamingOption;
                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.PropertyDeclaration:
                case SyntaxKind.EventDeclaration:
                    // An override or an explicit implementation takes its name from elsewhere.
                    var member = model.GetDeclaredSymbol(node);
                    // An explicit implementation's symbol name is qualified, such as
                    // System.IDisposable.Dispose, so the dot singles it out; null here means only
                    // the default primary policy is used.
                    if (member == null || member.IsOverride || member.Name.Contains("."))
                    {
                        return null;
                    }

                    return node.IsKind(SyntaxKind.MethodDeclaration) ? settings.MethodsNamingOption
                        : node.IsKind(SyntaxKind.PropertyDeclaration) ? (List<NamingPolicy>)settings.PropertiesNamingOption : settings.EventsNamingOption;
                case SyntaxKind.EnumMemberDeclaration:
                    return settings.EnumMembersNamingOption;
                case SyntaxKind.Parameter:
                    // A parenthesized parameter sits in a ParameterListSyntax under its method or
                    // lambda, while the parameter of x => ... hangs directly under the lambda, so
                    // both cases reach the real owner.
                    var owner = node.Parent is ParameterListSyntax ? node.Parent.Parent : node.Parent;
                    if (owner is AnonymousFunctionExpressionSyntax)
                    {
                        return settings.AnonymousMethodParametersNamingOption;
                    }

                    var method = owner == null ? null : model.GetDeclaredSymbol(owner) as IMethodSymbol;
                    // Parameters of an override get no option, and so only the default primary
                    // policy; owners that are not methods, such as delegate declarations, use the
                    // method parameter option.
                    return method != null && method.IsOverride ? null : (List<NamingPolicy>)settings.MethodParametersNamingOption;
                case SyntaxKind.VariableDeclarator:
                    return SelectVariableOption(settings, (VariableDeclaratorSyntax)node, model);
            }

            return null;
        }

        private static List<NamingPolicy> SelectVariableOption(CSharpNamingConventionsSettings settings, VariableDeclaratorSyntax node, SemanticModel model)
        {
            // A declarator's parent is the VariableDeclarationSyntax, and that node's parent is
            // the statement or member holding it.
            var owner = node.Parent == null ? null : node.Parent.Parent;
            if (owner is EventFieldDeclarationSyntax)
            {
                return settings.EventsNamingOption;
            }

            var local = owner as LocalDeclarationStatementSyntax;
            if (local != null)
            {
                return local.IsConst ? settings.ConstantVariablesNamingOption : settings.VariablesNamingOption;
            }

            var field = model.GetDeclaredSymbol(node) as IFieldSymbol;
            if (!(owner is FieldDeclarationSyntax))
            {
                // for, using and fixed statements declare variables too.
                return field == null ? (List<NamingPolicy>)settings.VariablesNamingOption : null;
            }

            if (field == null)
            {
                return null;
            }

            bool isPrivate = field.DeclaredAccessibility == Accessibility.Private;
            // Const is tested before static, so a const field never falls into the static field
            // options.
            if (field.IsConst)
            {
                return settings.ConstantFieldsNamingOption;
            }

            if (field.IsStatic)
            {
                // Static fields use one of four options, chosen by readonly and by private or not.
                if (field.IsReadOnly)
                {
                    return isPrivate ? settings.PrivateReadonlyStaticFieldsNamingOption : settings.NonPrivateReadonlyStaticFieldsNamingOption;
                }

                return isPrivate ? settings.PrivateNonReadonlyStaticFieldsNamingOption : settings.NonPrivateNonReadonlyStaticFieldsNamingOption;
            }

            // Instance fields go by accessibility: private, any protected form, and everything
            // else (public and internal) share the last option.
            switch (field.DeclaredAccessibility)
            {
                case Accessibility.Private:
                    return settings.PrivateFieldsNamingOption;
                case Accessibility.Protected:
                case Accessibility.ProtectedOrInternal:
                case Accessibility.ProtectedAndInternal:
                    return settings.ProtectedFieldsNamingOption;
                default:
                    return settings.PublicInternalFieldsNamingOption;
            }
        }

        private static bool DerivesFrom(INamedTypeSymbol type, string baseTypeName)
        {
            // The walk starts at the base type, so the type itself is never compared: for class E
            // : ArgumentException it checks ArgumentException, then SystemException, then
            // System.Exception, and returns true.
            for (var current = type == null ? null : type.BaseType; current != null; current = current.BaseType)
            {
                if (current.ToDisplayString() == baseTypeName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
