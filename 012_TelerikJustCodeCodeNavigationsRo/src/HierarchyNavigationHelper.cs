/*
 * Answers hierarchy questions over the solution model: which classes inherit a class, which
 * members override or implement a member, and which member a member overrides or implements. Each
 * search first asks the model's index for files whose entries under a given key contain the
 * target's identifier, and drops duplicate files. It then loads each file's declared entities and
 * keeps only those that pass a semantic check such as Inherits or IsOverriding. The index narrows
 * down which files are read, and the entity checks decide the result. Declared entities are loaded
 * only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.LanguageFrontend.Roslyn;

namespace Telerik.JustCode.CodeNavigations.Roslyn
{
    internal static class HierarchyNavigationHelper
    {
        public static IEnumerable<RoslynClassType> FindInheritors(Model model, RoslynClassType classType)
        {
            // Candidate files pass two index filters: they contain the identifier as a base type
            // and are classified as inheritors. Inherits below still decides each type.
            var inheritorFiles = model.Index.GetFilesContaining(classType.GetIdentifier(), "baseType");
            var inheritorFilesDistinct = model.Index.FilterFilesByClassification(inheritorFiles, "inheritor").Distinct(FileEntry.SameFileComparer);
            foreach (var inheritorFile in inheritorFilesDistinct)
            {
                var declaredTypes = model.space.GetDeclaredEntitiesOfFile(inheritorFile).Where(e => e.IsRoslynType());
                foreach (var type in declaredTypes)
                {
                    // The cast relies on every entity that passes IsRoslynType being a
                    // RoslynClassType.
                    var m = (RoslynClassType)type;

                    if (m.Inherits(classType))
                    {
                        yield return m;
                    }
                }
            }
        }

        /// <summary>
        /// Overridable is tested first, so a member that is both overridable and implementable
        /// yields only its overrides. A null member, or one that is neither, yields an empty
        /// sequence.
        /// </summary>
        public static IEnumerable<RoslynMemberBase> FindOverridingMembers(Model model, RoslynMemberBase member)
        {
            if (member != null)
            {
                if (member.Symbol.IsOverridable())
                {
                    return FindOverrides(model, member);
                }

                if (member.Symbol.IsImplementable())
                {
                    return FindImplementations(model, member);
                }
            }

            return Enumerable.Empty<RoslynMemberBase>();
        }

        /// <summary>
        /// Yields at most two members, the overridden one first and then the implemented one.
        /// Either is skipped when it is absent or not a RoslynMemberBase.
        /// </summary>
        public static IEnumerable<RoslynMemberBase> FindOverridenMembers(Model model, RoslynMemberBase member)
        {
            var overriden = member.TryGetOverriddenMember() as RoslynMemberBase;
            if (overriden != null)
            {
                yield return overriden;
            }

            var implemented = member.TryGetImplementedMember() as RoslynMemberBase;
            if (implemented != null)
            {
                yield return implemented;
            }
        }

        private static IEnumerable<RoslynMemberBase> FindImplementations(Model model, RoslynMemberBase member)
        {
            var implementingMemberFiles = model.Index.GetFilesContaining(member.GetIdentifier(), "implementingMember").Distinct(FileEntry.SameFileComparer);

            // Every class type declared in a candidate file is asked for its implementations of
            // the interface member, and the results for all classes are flattened into one
            // sequence.
            return implementingMemberFiles.SelectMany(file => model.space.GetDeclaredEntitiesOfFile(file).OfType<RoslynClassType>()).SelectMany(classType => classType.FindImplementationsForInterfaceMember(member));
        }

        private static IEnumerable<RoslynMemberBase> FindOverrides(Model model, RoslynMemberBase member)
        {
            var identifier = member.GetIdentifier();

            var memberFiles = model.Index.GetFilesContaining(identifier, "overrideMember").Distinct(FileEntry.SameFileComparer);

            foreach (var file in memberFiles)
            {
                // Matching the identifier first means the IsOverriding check only runs on members
                // that share the base member's identifier.
                var declaredMembers = model.space.GetDeclaredEntitiesOfFile(file).Where(e => e.IsRoslynMember() && e.GetIdentifier().Equals(identifier));
                foreach (var e in declaredMembers)
                {
                    var m = (RoslynMemberBase)e;

                    if (m.IsOverriding(member))
                    {
                        yield return m;
                    }
                }
            }
        }
    }
}
