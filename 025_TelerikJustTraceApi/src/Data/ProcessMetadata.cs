/*
 * Holds what is known about one profiled process, namely app domains, assemblies grouped by app
 * domain, modules, classes, functions and threads, in concurrent dictionaries keyed by id, and
 * turns function ids and call stacks into readable names. Serialization puts only the process id
 * into SerializationInfo. The records of each category go to their own reader or writer, taken
 * from a MetadataStreamingContext carried inside the StreamingContext. Reading walks each
 * category's stream to its end. The lookup helpers return empty text or null for unknown ids,
 * except ResolveCallStack, which needs every function id it meets to be present.
 */
namespace Telerik.JustTrace.Api.Data
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Text;
    using Telerik.JustTrace.Api.Data.FileSnapshot;
    using Telerik.JustTrace.Api.Data.Performance;

    [Serializable]
    public class ProcessMetadata : IProcessMetadata, ISerializable
    {
        private readonly int processId;
        private readonly ConcurrentDictionary<uint, AppDomainInfo> appDomains = new ConcurrentDictionary<uint, AppDomainInfo>();
        /// <summary>
        /// Two levels: the outer key is the app domain id and the inner dictionary maps assembly
        /// ids to their info, so one assembly id can appear under several app domains.
        /// </summary>
        private readonly ConcurrentDictionary<uint, ConcurrentDictionary<ulong, AssemblyInfo>> assemblies = new ConcurrentDictionary<uint, ConcurrentDictionary<ulong, AssemblyInfo>>();
        private readonly ConcurrentDictionary<ulong, ClassInfo> classes = new ConcurrentDictionary<ulong, ClassInfo>();
        private readonly ConcurrentDictionary<ulong, FunctionInfo> functions = new ConcurrentDictionary<ulong, FunctionInfo>();
        private readonly ConcurrentDictionary<uint, ModuleInfo> modules = new ConcurrentDictionary<uint, ModuleInfo>();
        private readonly ConcurrentDictionary<int, ThreadInfo> threads = new ConcurrentDictionary<int, ThreadInfo>();

        public ProcessMetadata(int processId)
        {
            this.processId = processId;
        }

        protected ProcessMetadata(SerializationInfo info, StreamingContext context)
            : this(info.GetInt32("processId"))
        {
            // The context must carry a MutableTuple whose Item is a MetadataStreamingContext;
            // otherwise one of the 'as' casts yields null and the first reader access throws.
            var ctx = context.Context as MutableTuple;
            var serializationContext = ctx.Item as MetadataStreamingContext;

            //app domains
            long endPos = serializationContext.AppDomainReader.BaseStream.Length;
            // Records are read until the position reaches the stream length, so the stream has to
            // hold app domain records only and end on a record boundary; the same holds for each
            // category below.
            while (serializationContext.AppDomainReader.BaseStream.Position < endPos)
            {
                AppDomainInfo info1 = AppDomainInfo.DeserializeHelper(serializationContext.AppDomainReader);
                // TryAdd keeps the first record for an id, so a later duplicate is silently
                // dropped.
                this.appDomains.TryAdd(info1.Id, info1);
            }

            //assemblies
            endPos = serializationContext.AssemblyReader.BaseStream.Length;
            while (serializationContext.AssemblyReader.BaseStream.Position < endPos)
            {
                AssemblyInfo assemblyInfo = AssemblyInfo.DeserializeHelper(serializationContext.AssemblyReader);
                ConcurrentDictionary<ulong, AssemblyInfo> assembliesForAppDomain;
                // The per-app-domain dictionary is created the first time one of its assemblies
                // appears.
                if (!this.assemblies.TryGetValue(assemblyInfo.AppDomainId, out assembliesForAppDomain))
                {
                    assembliesForAppDomain = new ConcurrentDictionary<ulong, AssemblyInfo>();
                    this.assemblies.TryAdd(assemblyInfo.AppDomainId, assembliesForAppDomain);
                }
                assembliesForAppDomain.TryAdd(assemblyInfo.Id, assemblyInfo);
            }

            //modules
            endPos = serializationContext.ModuleReader.BaseStream.Length;
            while (serializationContext.ModuleReader.BaseStream.Position < endPos)
            {
                ModuleInfo moduleInfo = Performance.ModuleInfo.DeserializeHelper(serializationContext.ModuleReader);
                this.modules.TryAdd(moduleInfo.Id, moduleInfo);
            }

            //classes / types
            endPos = serializationContext.TypeReader.BaseStream.Length;
            while (serializationContext.TypeReader.BaseStream.Position < endPos)
            {
                ClassInfo classInfo = ClassInfo.DeserializeHelper(serializationContext.TypeReader);
                this.classes.TryAdd(classInfo.Id, classInfo);
            }

            //functions / methods
            endPos = serializationContext.MethodReader.BaseStream.Length;
            while (serializationContext.MethodReader.BaseStream.Position < endPos)
            {
                FunctionInfo functionInfo = Performance.FunctionInfo.DeserializeHelper(serializationContext.MethodReader);
                this.functions.TryAdd(functionInfo.Id, functionInfo);
            }

            //threads
            endPos = serializationContext.ThreadReader.BaseStream.Length;
            while (serializationContext.ThreadReader.BaseStream.Position < endPos)
            {
                // Unlike the other categories, threads are read from the whole streaming context
                // rather than from a single reader, and they are written the same way.
                ThreadInfo threadInfo = ThreadInfo.DeserializeHelper(serializationContext);
                this.threads.TryAdd(threadInfo.ThreadId, threadInfo);
            }
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the process id goes into SerializationInfo; the deserialization constructor
            // reads it back under the same key before it reads any records.
            info.AddValue("processId", this.processId);

            var ctx = context.Context as MutableTuple;
            var serializationContext = ctx.Item as MetadataStreamingContext;

            //app domains
            foreach (var ad in this.appDomains.Values)
            {
                ad.SerializeHelper(serializationContext.AppDomainWriter);
            }

            //assemblies
            foreach (var ads in this.assemblies.Values)
            {
                // Assemblies are written flat across app domains, and each record's AppDomainId is
                // what lets the constructor rebuild the grouping.
                foreach (var assemblyInfo in ads.Values)
                {
                    assemblyInfo.SerializeHelper(serializationContext.AssemblyWriter);
                }
            }

            //modules
            foreach (var module in this.modules.Values)
            {
                module.SerializeHelper(serializationContext.ModuleWriter);
            }

            //classes / types
            foreach (var clazz in this.classes.Values)
            {
                clazz.SerializeHelper(serializationContext.TypeWriter);
            }

            //functions / methods
            foreach (var function in this.functions.Values)
            {
                function.SerializeHelper(serializationContext.MethodWriter);
            }

            //threads
            foreach (var thread in this.threads.Values)
            {
                ThreadInfo.SerializeHelper(thread, serializationContext);
            }
        }


        public int ProcessId { get { return this.processId; } }

        public ConcurrentDictionary<uint, AppDomainInfo> AppDomains
        {
            get { return this.appDomains; }
        }

        public ConcurrentDictionary<uint, ConcurrentDictionary<ulong, AssemblyInfo>> Assemblies
        {
            get { return this.assemblies; }
        }

        public ConcurrentDictionary<ulong, ClassInfo> Classes
        {
            get { return this.classes; }
        }

        public ConcurrentDictionary<ulong, FunctionInfo> Functions
        {
            get { return this.functions; }
        }

        public ConcurrentDictionary<uint, ModuleInfo> Modules
        {
            get { return this.modules; }
        }

        public ConcurrentDictionary<int, ThreadInfo> Threads { get { return this.threads; } }

        /// <summary>
        /// Builds "Namespace.Class.Name", using '!' instead of the dot after the class for native
        /// functions and putting the explicit interface before the name. With namespace "N", class
        /// "C", interface "I" and name "M" the result is "N.C.I.M", or "N.C!M" for a native
        /// function with no interface. An unknown function id gives an empty string, and an unknown
        /// class leaves only the interface and the name.
        /// </summary>
        public string GenerateFunctionName(ulong funcId)
        {
            var stringBuilder = new StringBuilder();

            FunctionInfo func;
            if (this.functions.TryGetValue(funcId, out func))
            {
                ClassInfo classInfo;
                if (this.classes.TryGetValue(func.ClassId, out classInfo))
                {
                    if (!string.IsNullOrEmpty(classInfo.NameSpace))
                    {
                        stringBuilder.Append(classInfo.NameSpace).Append('.');
                    }
                    if (!string.IsNullOrEmpty(classInfo.ClassName))
                    {
                        stringBuilder.Append(classInfo.ClassName).Append(
                            FunctionInfo.IsNative(func.Kind) ? '!' : '.');
                    }
                }
                if (!string.IsNullOrEmpty(func.ExplicitInterface))
                {
                    stringBuilder.Append(func.ExplicitInterface).Append('.');
                }
                stringBuilder.Append(func.Name);
            }
            return stringBuilder.ToString();
        }

        public string GetModulePdbPath(uint moduleId)
        {
            ModuleInfo module;
            // Null when the module id is unknown; otherwise whatever PdbFilePath holds.
            return !Modules.TryGetValue(moduleId, out module) ? null : module.PdbFilePath;
        }

        public string GetAssemblyManifestModulePath(uint assemblyId)
        {
            // Null comes back when either the assembly or its manifest module is unknown.
            AssemblyInfo assemblyInfo = GetAssemblyById(assemblyId);
            if (assemblyInfo != null)
            {
                uint manifestModuleId = assemblyInfo.ManifestModuleId;
                ModuleInfo module;
                if (Modules.TryGetValue(manifestModuleId, out module))
                {
                    return module.ModuleFilePath;
                }
            }
            return null;
        }

        public AssemblyInfo GetAssemblyById(uint assemblyId)
        {
            // Every app domain is searched and the first match is returned; if one assembly id
            // sits under several app domains, which one wins depends on the enumeration order of
            // ConcurrentDictionary, which is not defined.
            foreach (var mid in Assemblies.Keys)
            {
                AssemblyInfo assemblyInfo;
                if (Assemblies[mid].TryGetValue(assemblyId, out assemblyInfo))
                {
                    return assemblyInfo;
                }
            }
            return null;
        }

        public List<string> ResolveCallStack(CallStack callStack)
        {
            var resolvedItems = new List<string>();
            foreach (var uid in callStack)
            {
                string item;
                // CallStack recognises process and thread entries, which are labelled with the
                // number Fid extracts; every other entry is treated as a function id.
                if (CallStack.IsProcessEntry(uid))
                {
                    item = "Process #" + CallStack.Fid(uid);
                }
                else if (CallStack.IsThreadEntry(uid))
                {
                    item = "Thread #" + CallStack.Fid(uid);
                }
                else
                {
                    // The indexer throws KeyNotFoundException for an unknown function id, unlike
                    // the class lookup below, which leaves declaringType null and so yields an
                    // empty type prefix.
                    var method = Functions[uid];
                    ClassInfo declaringType;
                    Classes.TryGetValue(method.ClassId, out declaringType);
                    // With type name "C", full name "M" and signature "int a" the item is "C.M(int
                    // a)"; FullName is used rather than Name, so unresolved native functions show
                    // their stored name, not the placeholder.
                    item = string.Format("{0}.{1}({2})", declaringType != null ? declaringType.Name : "", method.FullName,
                        method.Signature);
                }
                resolvedItems.Add(item);
            }
            return resolvedItems;
        }
    }
}
