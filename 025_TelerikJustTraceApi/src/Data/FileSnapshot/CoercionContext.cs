/*
 * Builds, per schema version, one delegate that copies values read from a file into the durable
 * members of T. For each schema element it finds the durable member with the same id and compiles
 * an expression that calls ValueStash.GetValue for that id and stores the result, using a helper
 * op for fixed-size buffers. A static method marked with CoercionRuleProviderAttribute may then
 * replace or add actions by member name through Override. The actions are combined into one
 * multicast delegate and cached by version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    public class CoercionContext<T>
    {
        public readonly Int32 Version;

        /// <summary>
        /// Keyed by member name, so Override replaces a member's action or adds a new one; this is
        /// the same dictionary CreateAssignmentAction later combines.
        /// </summary>
        private readonly Dictionary<String, AssignmentAction> fillActions;
        /// <summary>
        /// Ids of the elements present in the schema, checked by HasField.
        /// </summary>
        private readonly HashSet<Int32> availableFields;
        /// <summary>
        /// Static per closed type T, so the cache is in effect keyed by T and schema version
        /// together; access is guarded by the lock in GetAssignmentAction.
        /// </summary>
        private static readonly Dictionary<Int32, AssignmentAction> cachedAssignmentActions = new Dictionary<Int32, AssignmentAction>();

        public delegate void AssignmentAction(AssignmentContext<T> ctx);

        /// <summary>
        /// Converts the enum value to its integer id with the invariant culture, so a coercion rule
        /// can tell whether the file's schema carries that field.
        /// </summary>
        public Boolean HasField<TEnum>(TEnum fieldId) where TEnum : IConvertible
        {
            return availableFields.Contains(fieldId.ToInt32(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The expression body must be a plain member access such as x =&gt; x.field; any other
        /// body makes the cast throw InvalidCastException.
        /// </summary>
        public void Override<TField>(Expression<Func<T, TField>> fieldExpr, AssignmentAction newAssignmentAction)
        {
            var memberName = ((MemberExpression)fieldExpr.Body).Member.Name;
            Override(memberName, newAssignmentAction);
        }

        public void Override(String memberName, AssignmentAction newAssignmentAction)
        {
            fillActions[memberName] = newAssignmentAction;
        }

        /// <summary>
        /// Shares the fill action dictionary instead of copying it, so overrides made through this
        /// context land in the actions combined afterwards.
        /// </summary>
        internal CoercionContext(CompatibilitySchema schema, Dictionary<String, AssignmentAction> fillActions)
        {
            this.Version = schema.Version;
            this.fillActions = fillActions;

            this.availableFields = new HashSet<Int32>();

            foreach (var element in schema.Elements)
            {
                availableFields.Add(element.Id);
            }
        }

        /// <summary>
        /// Builds the action once per schema version under the lock and returns the cached one
        /// afterwards; the result is null when no actions were produced.
        /// </summary>
        internal static AssignmentAction GetAssignmentAction(CompatibilitySchema schema)
        {
            lock (cachedAssignmentActions)
            {
                var cachedAction = default(AssignmentAction);

                if (!cachedAssignmentActions.TryGetValue(schema.Version, out cachedAction))
                {
                    cachedAction = CreateAssignmentAction(schema);
                    cachedAssignmentActions.Add(schema.Version, cachedAction);
                }

                return cachedAction;
            }
        }

        private static AssignmentAction CreateAssignmentAction(CompatibilitySchema schema)
        {
            var fillActions = new Dictionary<String, AssignmentAction>();
            var members = typeof(T).GetDurableMembers();

            foreach (var element in schema.Elements)
            {
                // Scans the durable members for one whose DurableMemberAttribute resolves to this
                // element's id; elements with no matching member are skipped, and the first match
                // wins if several share an id.
                var elementProperty = members.Select(member => new { member = member, config = (DurableMemberAttribute)Attribute.GetCustomAttribute(member, typeof(DurableMemberAttribute)) })
                    .Where(a => a.config != null).Select(a => new { member = a, id = a.config.ResolveId(a.member) })
                    .Where(a => a.id == element.Id).Select(a => new { member = a.member.member, config = a.member.config, id = a.id }).FirstOrDefault();

                if (elementProperty != null)
                {
                    // Builds ctx => ctx.Object.member = ctx.Values.GetValue(id) as an expression
                    // tree, compiled once below.
                    var ctx = Expression.Parameter(typeof(AssignmentContext<T>), "ctx");
                    var valueSetter = default(Expression);

                    var obj = Expression.Field(ctx, typeof(AssignmentContext<T>).GetField("Object"));
                    var targetProperty = obj.PropertyOrField(elementProperty.member);
                    var values = Expression.Field(ctx, typeof(AssignmentContext<T>).GetField("Values"));

                    var fixedSizeCoercionAttribute = (FixedBufferAttribute)Attribute.GetCustomAttribute(targetProperty.Member, typeof(FixedBufferAttribute));

                    // Fixed-size buffer fields cannot be assigned directly, so a helper op
                    // receives the object and the value, and GetValue is instantiated with the
                    // type of the op's second parameter.
                    if (fixedSizeCoercionAttribute != null)
                    {
                        var field = (FieldInfo)targetProperty.Member;
                        var assignmentOp = FixedBufferOps.CreateAssignmentOp(field);
                        var getValueOperation = typeof(ValueStash).GetMethod("GetValue").MakeGenericMethod(assignmentOp.GetParameters()[1].ParameterType);

                        var args = Expression.Call(values, getValueOperation, Expression.Constant(element.Id));
                        valueSetter = Expression.Call(assignmentOp, obj, args);
                    }
                    else
                    {
                        // target = vals.GetValue<type>(elementProperty.Id)
                        var getValueOperation = typeof(ValueStash).GetMethod("GetValue").MakeGenericMethod(elementProperty.member.GetStorageType());
                        var args = Expression.Call(values, getValueOperation, Expression.Constant(element.Id));
                        valueSetter = Expression.Assign(targetProperty, args);
                    }

                    var filler = Expression.Lambda(typeof(AssignmentAction), valueSetter, ctx);
                    // Add throws ArgumentException if two schema elements resolve to the same
                    // member name.
                    fillActions.Add(elementProperty.member.Name, (AssignmentAction)filler.Compile());
                }
            }

            // SingleOrDefault throws if more than one method carries the attribute; finding none
            // means no coercion step runs.
            var coercionProvider = typeof(T).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)
                .Where(method => Attribute.IsDefined(method, typeof(CoercionRuleProviderAttribute))).SingleOrDefault();

            if (coercionProvider != null)
            {
                // Invoke below passes null as the target, so only a static provider can be called.
                if (!coercionProvider.IsStatic)
                {
                    throw new InvalidOperationException("Coercion method must be static.");
                }

                if (coercionProvider.GetParameters().Length != 1 || coercionProvider.GetParameters()[0].ParameterType != typeof(CoercionContext<T>))
                {
                    throw new InvalidOperationException("Coercion method must have a single parameter of type CoercionContext<TCompatibleType>");
                }

                // The provider sees the already compiled actions and can replace or add them by
                // name before they are combined.
                var coercionContext = new CoercionContext<T>(schema, fillActions);
                coercionProvider.Invoke(null, new[] { coercionContext });
            }

            var resultAction = default(AssignmentAction);

            // Combines the actions in dictionary enumeration order into one multicast delegate;
            // with no actions the result stays null.
            foreach (var entry in fillActions)
            {
                resultAction += entry.Value;
            }

            return resultAction;
        }
    }
}
