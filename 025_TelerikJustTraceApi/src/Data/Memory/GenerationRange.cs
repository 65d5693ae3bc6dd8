/*
 * A read-only range with a start, a used length, a reserved length and a generation number; the
 * loader tests object ids against Start and Length.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
	internal struct GenerationRange<T>
	{
		public readonly T Start;
		public readonly T Length;
		public readonly T LengthReserved;
		public readonly byte Generation;
		public GenerationRange(T start, T length, T lengthReserved, byte generation)
		{
			this.Start = start;
			this.Length = length;
			this.LengthReserved = lengthReserved;
			this.Generation = generation;
		}
	}
}
