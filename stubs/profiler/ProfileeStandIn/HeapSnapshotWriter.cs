// STAND-IN (see Program.cs): the memory profiler's snapshot output. Walks the objects reachable
// from its roots (reference fields and array elements, by reflection), lays them out at made-up
// heap addresses, and appends one snapshot to the three files the memory profiler writes in the
// process's working folder: data.dat (messages), typestat.dat (per-type counts), offset.dat (where
// each snapshot starts in the other two). livedata.dat holds the objects alive at the last snapshot
// (count, then id, address, type id and size of each); the session reads nothing in it, saving a
// snapshot copies it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using Telerik.JustTrace.Api.Data.Memory;

namespace ProfileeStandIn
{
    public class HeapSnapshotWriter
    {
        private const ulong HeapBase = 0x7F0000001000UL;
        private const ulong TypeBase = 0x7E0000000000UL;
        private const int PointerSize = 8;

        private readonly string folder;
        private readonly object[] roots;
        /// <summary>
        /// ObjectIDGenerator holds a strong reference to each object it has numbered, so every
        /// object that appeared in a snapshot stays alive as long as this writer does, which a
        /// profiler watching the real heap does not cause.
        /// </summary>
        private readonly ObjectIDGenerator uniqueIds = new ObjectIDGenerator();
        private readonly Dictionary<long, ushort> ages = new Dictionary<long, ushort>();
        private readonly Dictionary<Type, ulong> typeIds = new Dictionary<Type, ulong>();
        private readonly Dictionary<Assembly, ulong> assemblyIds = new Dictionary<Assembly, ulong>();

        public HeapSnapshotWriter(string processWorkingDir, params object[] roots)
        {
            this.folder = processWorkingDir;
            this.roots = roots;
            Directory.CreateDirectory(processWorkingDir);
            foreach (var name in new[] { FileProcessor.DataFileName, FileProcessor.TypeStatsFileName, FileProcessor.OffsetsFileName })
            {
                File.WriteAllBytes(Path.Combine(processWorkingDir, name), new byte[0]);
            }
        }

        private class HeapObject
        {
            public object Value;
            public ulong Address;
            public ulong Size;
            public List<HeapObject> References = new List<HeapObject>();
        }

        private class ByReference : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        /// <summary>
        /// Appends one snapshot; returns the number of objects in it.
        /// </summary>
        public int WriteSnapshot()
        {
            lock (this)
            {
                var objects = this.Walk();
                var rootObjects = objects.Where(o => this.roots.Any(r => ReferenceEquals(r, o.Value))).ToList();
                var types = objects.GroupBy(o => o.Value.GetType()).ToList();

                long dataStart = new FileInfo(Path.Combine(this.folder, FileProcessor.DataFileName)).Length;
                long typeStatStart = new FileInfo(Path.Combine(this.folder, FileProcessor.TypeStatsFileName)).Length;

                using (var data = new BinaryWriter(new FileStream(Path.Combine(this.folder, FileProcessor.DataFileName), FileMode.Append), Encoding.Unicode))
                {
                    if (dataStart == 0)
                    {
                        data.Write((byte)PointerSize);
                        data.Write((byte)0); // no call stacks
                    }

                    data.Write((byte)MemoryProfilerMessageType.MT_GCStarted);

                    // All objects are written as one bounds record, from HeapBase to the end of
                    // the last object, whereas the CLR heap is split into several generations.
                    ulong heapEnd = objects.Count > 0 ? objects.Last().Address + objects.Last().Size : HeapBase;
                    data.Write((byte)MemoryProfilerMessageType.MT_GenerationBounds);
                    data.Write(1);
                    data.Write(HeapBase);
                    data.Write(heapEnd);
                    data.Write(heapEnd - HeapBase);
                    data.Write((byte)0);

                    foreach (var assembly in types.Select(t => t.Key.Assembly).Distinct())
                    {
                        data.Write((byte)MemoryProfilerMessageType.MT_AssemblyInfo);
                        data.Write(this.AssemblyId(assembly));
                        WriteString(data, assembly.GetName().Name);
                        WriteString(data, assembly.Location);
                    }

                    foreach (var type in types)
                    {
                        data.Write((byte)MemoryProfilerMessageType.MT_ClassInfo);
                        data.Write(this.TypeId(type.Key));
                        data.Write(this.AssemblyId(type.Key.Assembly));
                        WriteString(data, NativeName(type.Key));
                        data.Write((byte)0);
                        data.Write((uint)type.Key.MetadataToken);
                    }

                    foreach (var o in objects)
                    {
                        data.Write((byte)MemoryProfilerMessageType.MT_ObjectRefs);
                        data.Write(o.Address);
                        data.Write(this.TypeId(o.Value.GetType()));
                        data.Write(o.References.Count);
                        foreach (var r in o.References)
                        {
                            data.Write(r.Address);
                        }

                        data.Write((byte)TypeLayoutKind.NoLayout);
                        bool firstTime;
                        long uniqueId = this.uniqueIds.GetId(o.Value, out firstTime);
                        ushort age;
                        this.ages.TryGetValue(uniqueId, out age);
                        // The age here counts the snapshots an object has been seen in, starting
                        // at 0 and stopping at 0x7FFF, and it goes into the top 16 bits above a
                        // 48-bit id; it is not read from the garbage collector.
                        this.ages[uniqueId] = firstTime ? (ushort)0 : (ushort)Math.Min(age + 1, 0x7FFF);
                        data.Write(((ulong)this.ages[uniqueId] << 48) | ((ulong)uniqueId & 0xFFFFFFFFFFFFUL));
                    }

                    // Only the objects passed to the constructor are reported as roots, each with
                    // kind Other and no flags; stacks, static fields and handles, which the CLR
                    // treats as roots, are not scanned.
                    data.Write((byte)MemoryProfilerMessageType.MT_RootRefs);
                    data.Write(rootObjects.Count);
                    rootObjects.ForEach(r => data.Write(r.Address));
                    rootObjects.ForEach(r => data.Write((byte)GcRootKind.Other));
                    rootObjects.ForEach(r => data.Write((byte)GcRootFlag.None));

                    data.Write((byte)MemoryProfilerMessageType.MT_ObjectSize);
                    data.Write((uint)objects.Count);
                    foreach (var o in objects)
                    {
                        data.Write(o.Address);
                        data.Write(o.Size);
                    }

                    data.Write((byte)MemoryProfilerMessageType.MT_GCFinished);
                    data.Write(DateTime.UtcNow.ToFileTimeUtc());
                }

                using (var typeStats = new BinaryWriter(new FileStream(Path.Combine(this.folder, FileProcessor.TypeStatsFileName), FileMode.Append)))
                {
                    typeStats.Write((uint)objects.Count);
                    typeStats.Write((uint)objects.Sum(o => o.References.Count));
                    typeStats.Write(types.Count);
                    foreach (var type in types)
                    {
                        typeStats.Write(this.TypeId(type.Key));
                        typeStats.Write(type.Aggregate(0UL, (sum, o) => sum + o.Size));
                        typeStats.Write((uint)type.Count());
                        typeStats.Write((uint)type.Sum(o => o.References.Count));
                        typeStats.Write((byte)0);
                    }
                }

                using (var offsets = new BinaryWriter(new FileStream(Path.Combine(this.folder, FileProcessor.OffsetsFileName), FileMode.Append)))
                {
                    offsets.Write(dataStart);
                    offsets.Write(typeStatStart);
                }

                using (var live = new BinaryWriter(File.Create(Path.Combine(this.folder, "livedata.dat"))))
                {
                    live.Write(objects.Count);
                    foreach (var o in objects)
                    {
                        bool firstTime;
                        live.Write(this.uniqueIds.GetId(o.Value, out firstTime));
                        live.Write(o.Address);
                        live.Write(this.TypeId(o.Value.GetType()));
                        live.Write(o.Size);
                    }
                }

                return objects.Count;
            }
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write((value ?? string.Empty).ToCharArray());
            writer.Write('\0');
        }

        /// <summary>
        /// A type's name as the profiler writes it: names between bars, "::" before a nested type,
        /// type arguments between "&lt;" and "&gt;", "[]" for arrays. E.g. "|A.B|&lt;|C|&gt;[]".
        /// </summary>
        private static string NativeName(Type type)
        {
            if (type.IsArray)
            {
                return NativeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            var name = type.IsNested ? NativeName(type.DeclaringType) + "::|" + type.Name + "|" : "|" + type.Namespace + "." + type.Name + "|";
            if (type.IsGenericType)
            {
                name = name.Substring(0, name.IndexOf('`')) + "|<" + string.Join(",", type.GetGenericArguments().Select(NativeName)) + ">";
            }

            return name;
        }

        private ulong TypeId(Type type)
        {
            ulong id;
            if (!this.typeIds.TryGetValue(type, out id))
            {
                id = TypeBase + (ulong)(this.typeIds.Count + 1) * 0x100;
                this.typeIds.Add(type, id);
            }

            return id;
        }

        private ulong AssemblyId(Assembly assembly)
        {
            ulong id;
            if (!this.assemblyIds.TryGetValue(assembly, out id))
            {
                id = (ulong)(this.assemblyIds.Count + 1) * 0x1000;
                this.assemblyIds.Add(assembly, id);
            }

            return id;
        }

        /// <summary>
        /// Every object reachable from the roots, in breadth-first order, at consecutive addresses.
        /// </summary>
        private List<HeapObject> Walk()
        {
            var found = new Dictionary<object, HeapObject>(new ByReference());
            var order = new List<HeapObject>();
            var queue = new Queue<HeapObject>();
            Func<object, HeapObject> visit = value =>
            {
                HeapObject o;
                if (!found.TryGetValue(value, out o))
                {
                    o = new HeapObject { Value = value, Size = SizeOf(value) };
                    found.Add(value, o);
                    order.Add(o);
                    queue.Enqueue(o);
                }

                return o;
            };
            foreach (var root in this.roots.Where(r => r != null))
            {
                visit(root);
            }

            while (queue.Count > 0)
            {
                var o = queue.Dequeue();
                foreach (var child in References(o.Value))
                {
                    o.References.Add(visit(child));
                }
            }

            ulong address = HeapBase;
            foreach (var o in order)
            {
                o.Address = address;
                address += o.Size;
            }

            return order;
        }

        private static IEnumerable<object> References(object value)
        {
            var array = value as Array;
            if (array != null)
            {
                return array.GetType().GetElementType().IsValueType ? Enumerable.Empty<object>() : array.Cast<object>().Where(e => e != null);
            }

            if (value is string)
            {
                return Enumerable.Empty<object>();
            }

            // References held inside struct-typed fields are not followed, because value-type
            // fields are skipped whole; the garbage collector does trace them.
            return InstanceFields(value.GetType()).Where(f => !f.FieldType.IsValueType && !f.FieldType.IsPointer)
                .Select(f => f.GetValue(value)).Where(v => v != null);
        }

        private static IEnumerable<FieldInfo> InstanceFields(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return field;
                }
            }
        }

        /// <summary>
        /// The object's size as a 64-bit CLR lays it out: two header words, then the fields (or the
        /// length and elements), rounded up to eight bytes.
        /// </summary>
        private static ulong SizeOf(object value)
        {
            ulong size = 2 * PointerSize;
            var text = value as string;
            var array = value as Array;
            if (text != null)
            {
                size += 4 + 2 * (ulong)(text.Length + 1);
            }
            else if (array != null)
            {
                size += PointerSize + (ulong)array.Length * FieldSize(array.GetType().GetElementType());
            }
            else
            {
                size += (ulong)InstanceFields(value.GetType()).Sum(f => (long)FieldSize(f.FieldType));
            }

            return Math.Max(3 * PointerSize, (size + 7) & ~7UL);
        }

        private static ulong FieldSize(Type type)
        {
            if (!type.IsValueType)
            {
                return PointerSize;
            }

            if (type.IsEnum)
            {
                type = Enum.GetUnderlyingType(type);
            }

            try
            {
                // A value type counts its marshaled size: bool counts 4 bytes and char 1, where
                // the CLR stores them in 1 and 2, and a type that cannot be marshaled counts 8.
                return (ulong)System.Runtime.InteropServices.Marshal.SizeOf(type);
            }
            catch (ArgumentException)
            {
                return PointerSize;
            }
        }
    }
}
