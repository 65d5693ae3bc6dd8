/*
 * Generates static methods, in one dynamic assembly, that copy a fixed-size buffer field of a
 * struct element by element. CreateAssignmentOp builds a method that fills the buffer from a
 * managed array, and CreateWritingOp builds one that passes each element to a BinaryWriter. Both
 * hand a parameter type and a per-element IL callback to CreateFixedBufferOp. That method pins a
 * pointer to the buffer's first element, emits one unrolled block per element and caches the
 * result per field. The module builder, created on first use, and the two caches are shared static
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// Creates methods that read/write to fixed size arrays.
    /// </summary>
    internal static class FixedBufferOps
    {
        /// <summary>
        /// Called once per buffer element with its index and the element size in bytes, and emits
        /// IL that relies on local 0 holding the pinned pointer to element 0.
        /// </summary>
        private delegate void PerElementAction(ILGenerator il, int index, int stride);

        /// <summary>
        /// Created on the first CreateFixedBufferOp call and reused for every generated type
        /// afterwards.
        /// </summary>
        private static AssemblyBuilder assemblyBuilder;
        private static ModuleBuilder moduleBuilder;

        /// <summary>
        /// Maps a primitive element type to the indirect store of matching width, so bool, byte and
        /// sbyte share the 1-byte store; an element type missing here makes the indexer throw
        /// KeyNotFoundException while the IL is emitted.
        /// </summary>
        private static readonly Dictionary<Type, OpCode> pointerStoreOps = new Dictionary<Type, OpCode> {
            { typeof(bool), OpCodes.Stind_I1 },
            { typeof(byte), OpCodes.Stind_I1 },
            { typeof(sbyte), OpCodes.Stind_I1 },
            { typeof(short), OpCodes.Stind_I2 },
            { typeof(ushort), OpCodes.Stind_I2 },
            { typeof(char), OpCodes.Stind_I2 },
            { typeof(int), OpCodes.Stind_I4 },
            { typeof(uint), OpCodes.Stind_I4 },
            { typeof(long), OpCodes.Stind_I8 },
            { typeof(ulong), OpCodes.Stind_I8 },
            { typeof(float), OpCodes.Stind_R4 },
            { typeof(double), OpCodes.Stind_R8 }
        };

        private static readonly Dictionary<Type, OpCode> pointerLoadOps = new Dictionary<Type, OpCode> {
            { typeof(bool), OpCodes.Ldind_I1 },
            { typeof(byte), OpCodes.Ldind_I1 },
            { typeof(sbyte), OpCodes.Ldind_I1 },
            { typeof(short), OpCodes.Ldind_I2 },
            { typeof(ushort), OpCodes.Ldind_I2 },
            { typeof(char), OpCodes.Ldind_I2 },
            { typeof(int), OpCodes.Ldind_I4 },
            { typeof(uint), OpCodes.Ldind_I4 },
            { typeof(long), OpCodes.Ldind_I8 },
            { typeof(ulong), OpCodes.Ldind_I8 },
            { typeof(float), OpCodes.Ldind_R4 },
            { typeof(double), OpCodes.Ldind_R8 }
        };

        /// <summary>
        /// Keyed by field, so each field gets at most one generated method per operation, and later
        /// requests return the cached MethodInfo.
        /// </summary>
        private static readonly Dictionary<FieldInfo, MethodInfo> assignmentOpCache = new Dictionary<FieldInfo, MethodInfo>();
        private static readonly Dictionary<FieldInfo, MethodInfo> writingOpCache = new Dictionary<FieldInfo, MethodInfo>();

        private static MethodInfo CreateFixedBufferOp(FieldInfo fixedBufferField, string opName, string methodName, Dictionary<FieldInfo, MethodInfo> cache, Type secondParameterType, PerElementAction perElementAction)
        {
            MethodInfo ret;
            if (cache.TryGetValue(fixedBufferField, out ret))
                return ret;

            if (assemblyBuilder == null)
            {
                assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Telerik.JustTrace.DynamicFixedBufferOps"),
                                                                                AssemblyBuilderAccess.RunAndSave);
                moduleBuilder = assemblyBuilder.DefineDynamicModule("Telerik.JustTrace.DynamicFixedBufferOps",
                                                                    "Telerik.JustTrace.DynamicFixedBufferOps.dll");
            }

            var fixedBufferAttr = (FixedBufferAttribute)Attribute.GetCustomAttribute(fixedBufferField, typeof(FixedBufferAttribute));
            var declaringType = fixedBufferField.DeclaringType;
            var elementType = fixedBufferAttr.ElementType;
            int elementSize = SchemaElementFactory.primitiveTypeSizes[elementType];
            // The type name joins operation, declaring type and field, e.g.
            // "Assignment`Sample-Data" for a field Data in a struct Sample.
            var typeBuilder = moduleBuilder.DefineType(opName + "`" + fixedBufferField.DeclaringType.Name + "-" + fixedBufferField.Name,
                                                       TypeAttributes.Public | TypeAttributes.Abstract |
                                                       TypeAttributes.Sealed);
            // The struct is taken by reference so the method reads or fills the caller's buffer in
            // place, not a copy.
            var method = typeBuilder.DefineMethod(methodName, MethodAttributes.Static | MethodAttributes.Public,
                                                  typeof(void), new[] { declaringType.MakeByRefType(), secondParameterType });
            var il = method.GetILGenerator();
            // Note: The fixed modifier in C# can accept arrays besides strings. With normal arrays, just the address of the first element is returned. With fixed strings, a pointer to the interned string is returned.
            var ptr = il.DeclareLocal(elementType.MakeByRefType(), pinned: true);
            il.Emit(OpCodes.Ldarg_0); // struct pointer to the start of heap object
            il.Emit(OpCodes.Ldflda, fixedBufferField); // address of the field start within the struct
            // The buffer's nested type exposes its first element as FixedElementField, so this
            // yields a typed reference to element 0.
            il.Emit(OpCodes.Ldflda, fixedBufferField.FieldType.GetField("FixedElementField")); // typed as its first element
            il.Emit(OpCodes.Stloc, ptr); // store the field start
            var fixedBufferSize = fixedBufferAttr.Length;
            // The loop runs at generation time, so the emitted method has no loop; for an int
            // buffer of length 4 the blocks use byte offsets 0, 4, 8 and 12.
            for (int i = 0; i < fixedBufferSize; i++)
                perElementAction(il, i, elementSize);
            il.Emit(OpCodes.Ret);
            // The method is fetched from the baked type because the MethodBuilder itself cannot be
            // invoked.
            var type = typeBuilder.CreateType();
            var dm = type.GetMethod(methodName);
            cache.Add(fixedBufferField, dm);
            return dm;
        }

        private static Type GetFixedBufferElementType(FieldInfo field)
        {
            var fixedBufferAttr = (FixedBufferAttribute)Attribute.GetCustomAttribute(field, typeof(FixedBufferAttribute));
            return fixedBufferAttr.ElementType;
        }

        public static MethodInfo CreateAssignmentOp(FieldInfo fixedBufferField)
        {
            var elementType = GetFixedBufferElementType(fixedBufferField);
            return CreateFixedBufferOp(fixedBufferField, "Assignment", "Assign", assignmentOpCache, elementType.MakeArrayType(), (il, i, stride) =>
            {
                il.Emit(OpCodes.Ldloc_0); // Store the field pointer into the stack
                il.Emit(OpCodes.Conv_I); // verifier is not able to determine the pointer is to an int type, specify the type
                if (i != 0)
                {
                    // Byte offset of element i, e.g. element 3 of a short buffer lies 6 bytes past
                    // the start; element 0 needs no add.
                    il.Emit(OpCodes.Ldc_I4, i * stride);
                    il.Emit(OpCodes.Add);
                }
                // Stack order is address then value, as the indirect store requires; an array
                // shorter than the buffer makes Ldelem throw IndexOutOfRangeException at run time.
                il.Emit(OpCodes.Ldarg_1); // Load the data array
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldelem, elementType);
                il.Emit(pointerStoreOps[elementType]);
            });
        }

        public static MethodInfo CreateWritingOp(FieldInfo fixedBufferField)
        {
            var elementType = GetFixedBufferElementType(fixedBufferField);
            // Picks the single-parameter Write overload whose parameter type exactly matches the
            // element type, e.g. Write(byte) for a byte buffer.
            var writeMethod = typeof(BinaryWriter).GetMethods().FirstOrDefault(m => m.Name == "Write" && m.GetParameters().Length == 1 &&
                                                                                    m.GetParameters()[0].ParameterType == elementType);
            return CreateFixedBufferOp(fixedBufferField, "Writer", "Write", writingOpCache, typeof(BinaryWriter), (il, i, stride) =>
            {
                // Pushed first so it becomes the target of the Callvirt after the element value is
                // loaded.
                il.Emit(OpCodes.Ldarg_1); // BinaryWriter instance

                il.Emit(OpCodes.Ldloc_0); // Load the fixed buffer pointer into the evaluation stack
                il.Emit(OpCodes.Conv_I); // verifier is not able to determine the pointer is to an int type, specify the type
                if (i != 0)
                {
                    il.Emit(OpCodes.Ldc_I4, i * stride);
                    il.Emit(OpCodes.Add);
                }
                // Reads one element of the width given by the element type, which becomes the
                // argument to Write.
                il.Emit(pointerLoadOps[elementType]); // Load the element from the pointer address
                il.Emit(OpCodes.Callvirt, writeMethod); // Perform the write
            });
        }
    }
}
