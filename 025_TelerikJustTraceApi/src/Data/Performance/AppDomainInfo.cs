/*
 * Holds one application domain's identity, name, creation time and runtime-assigned id as a
 * read-only record that snapshot files store and read back. SerializeHelper writes the fields with
 * a BinaryWriter, and DeserializeHelper hands reading to CompatibleReader. GetCoercionRules lets a
 * stored timestamp kept as a long be turned back into a DateTime.
 */
using System;
using System.IO;
using System.Reflection;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Extensions;

namespace Telerik.JustTrace.Api.Data.Performance
{
    /// <summary>
    /// Represent an AppDomain
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public class AppDomainInfo
    {
        #region Constructor

        /// <summary>
        /// Create AppDomainInfo instance
        /// </summary>
        /// <param name="appDomainId">AppDomainId</param>
        /// <param name="appDomainName">AppDomain name</param>
        /// <param name="creationTimestamp">Creation time</param>
        /// <param name="managedAppDomainId">Managed AppDpmain Id</param>
        public AppDomainInfo(uint appDomainId, string appDomainName, DateTime creationTimestamp, int managedAppDomainId)
        {
            // The setters are private, so apart from reading and coercion this constructor is the
            // only place these values are set.
            this.ManagedAppDomainId = managedAppDomainId;
            this.CreationTimestamp = creationTimestamp;
            this.Id = appDomainId;
            this.Name = appDomainName;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Id of the AppDomain
        /// </summary>
        [DurableMember()]
        public uint Id { get; private set; }

        /// <summary>
        /// Name of the AppDomain
        /// </summary>
        [DurableStringMember(Kind = DurableStringKind.NullTerminated)]
        public string Name { get; private set; }

        /// <summary>
        /// Creation time of the AppDomain
        /// </summary>
        [DurableMember()]
        public DateTime CreationTimestamp { get; private set; }

        /// <summary>
        /// AppDomain ID assigned by CLR
        /// Will be -1 if not applicable
        /// </summary>
        [DurableMember()]
        public int ManagedAppDomainId { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Writes Id, Name, ManagedAppDomainId and CreationTimestamp in that order, so a reader of
        /// this stream must consume them in the same sequence.
        /// </summary>
        internal void SerializeHelper(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.WriteNullTerminatedString(Name);
            writer.Write(ManagedAppDomainId);
            // The timestamp goes out as a long of 100-nanosecond ticks since the file-time epoch
            // in UTC, and ToFileTimeUtc throws for values earlier than that epoch.
            writer.Write(CreationTimestamp.ToFileTimeUtc());
        }

        #endregion

        #region Static Methods

        internal static AppDomainInfo DeserializeHelper(VersionedBinaryReader reader)
        {
            return CompatibleReader<AppDomainInfo>.Read(reader);
        }

        [CoercionRuleProvider]
        private static void GetCoercionRules(CoercionContext<AppDomainInfo> coercion)
        {
            // This rule applies only when the stored data carries the CreationTimestamp_Long
            // field. The long is looked up by that key's integer value and converted with
            // FromFileTimeUtc, so a stored 10,000,000 comes back as one second after the epoch.
            if (coercion.HasField(FieldKeys.CreationTimestamp_Long))
            {
                coercion.Override(me => me.CreationTimestamp, ctx => ctx.Object.CreationTimestamp = DateTime.FromFileTimeUtc(ctx.Values.GetValue<long>((int)FieldKeys.CreationTimestamp_Long)));
            }
        }

        #endregion

        [FieldKeys()]
        private enum FieldKeys
        {
            Id,
            Name,
            CreationTimestamp_Long,
            ManagedAppDomainId,
            CreationTimestamp
        }
    }
}
