/*
 * Durable record holding a single offset, with one field key so the compatible reader can load it
 * from versioned data.
 */
namespace Telerik.JustTrace.Api.Data.Performance
{
    using System.Reflection;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Api.Data.FileSnapshot;

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public class OffsetData
    {
        [DurableMember]
        public uint Offset { get; private set; }

        [FieldKeys]
        private enum FieldKeys
        {
            Offset
        }
    }
}
