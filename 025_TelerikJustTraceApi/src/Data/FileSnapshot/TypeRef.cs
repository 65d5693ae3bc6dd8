/*
 * Holds a type as serializable type-name and assembly-name strings and turns them back into a Type
 * by searching assemblies already loaded in the current AppDomain, ignoring version numbers.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// Used to reference types without complex dependency graphs.
    /// </summary>
    [DataContract]
    [System.Diagnostics.DebuggerDisplay("{typeName}, {assemblyName}")]
    internal class TypeRef
    {
        [DataMember]
        private readonly string typeName;

        [DataMember]
        private readonly string assemblyName;

        /// <summary>
        /// Not a data member, so after deserialization it is null until ResolveType fills it.
        /// </summary>
        private Type type;

        public TypeRef(Type type)
        {
            this.type = type;
            typeName = type.FullName;
            assemblyName = type.Assembly.FullName;
        }

        internal TypeRef(string typeName, string assemblyName)
        {
            this.typeName = typeName;
            this.assemblyName = assemblyName;
        }

        public Type ResolveType()
        {
            // A null result is not cached, so a failed lookup is retried on every call.
            if (this.type == null)
                type = ResolveTypeAnyVersion(typeName, assemblyName, processDcsShorthands: false);
            return type;
        }

        /// <summary>
        /// Accepts arbitrary references to assemblies, potentially with different version info, and tries to resolve the type in the CLR.
        /// </summary>
        public static Type ResolveTypeAnyVersion(string typeName, string assemblyName, bool processDcsShorthands)
        {
            var name = new System.Reflection.AssemblyName(assemblyName).Name;
            // With shorthands enabled, an assembly named "0" is looked up as mscorlib.
            if (processDcsShorthands && name == "0")
                name = "mscorlib";
            // Nothing is loaded here; the first loaded assembly with a matching simple name is
            // used, and the result is null if none matches.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(asm => asm.GetName().Name == name);
            typeName = versionRegex.Replace(typeName, m => "");
            return assembly == null ? null : assembly.GetType(typeName);
        }

        /// <summary>
        /// Matches one-, two- or four-part version numbers.
        /// </summary>
        internal readonly static Regex versionRegex = new Regex(@",\s*Version=\d+(\.\d+(\.\d+\.\d+)?)?", RegexOptions.IgnoreCase);
    }
}
