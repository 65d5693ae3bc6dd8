/*
 * Defines an immutable two-value struct with value equality, plus a static factory that lets the
 * type arguments be inferred from the arguments.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    internal static class Pair
    {
        // convenient method for inference
        public static Pair<TLeft, TRight> Create<TLeft, TRight>(TLeft left, TRight right)
        {
            return new Pair<TLeft, TRight>(left, right);
        }
    }


	internal struct Pair<TLeft, TRight>
	{
		private readonly TLeft _left;
		private readonly TRight _right;

		public Pair(TLeft left, TRight right)
		{
			_left = left;
			_right = right;
		}

		public TLeft Left
		{
			get { return _left; }
		}

		public TRight Right
		{
			get { return _right; }
		}

        /// <summary>
        /// XOR of the component hashes, with null counted as 0, so (a, b) and (b, a) collide and a
        /// pair of equal components hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            var left = _left != null ? _left.GetHashCode() : 0;
            var right = _right != null ? _right.GetHashCode() : 0;
            return left ^ right;
        }

        public override bool Equals(object obj)
        {
            // A pair with different type arguments, or any other object, is never equal.
            if (!(obj is Pair<TLeft, TRight>))
                return false;
            var right = (Pair<TLeft, TRight>)obj;
            return object.Equals(_left, right._left) && object.Equals(_right, right._right);
        }
	}
}
