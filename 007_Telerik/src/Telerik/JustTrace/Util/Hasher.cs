/*
 * Immutable hash accumulator: each Hash call multiplies the running value by 16777619, XORs in the
 * next hash code and returns a new struct.
 */
namespace Telerik.JustTrace.Util {
	public struct Hasher {
		readonly uint value;
		public Hasher(uint initialValue)
		{
			this.value = initialValue;
		}

		public Hasher Hash(int hash) {
			unchecked{
				return new Hasher(16777619u * this.value ^ (uint)hash);
			}
		}

		public Hasher Hash<T>(T obj) {
			// A null reference contributes 0, and a value type always calls GetHashCode.
			return Hash(typeof(T).IsValueType || obj != null ? obj.GetHashCode() : 0);
		}

		public static implicit operator int(Hasher hash) {
			return (int)hash.value;
		}
	}
}
