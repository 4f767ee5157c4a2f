/*
 * Orders RequestParam items by Name with an ordinal comparison: ascending for Direction.Forward,
 * descending for any other direction.
 */
using System;
using System.Collections.Generic;

namespace Zalvorio.Common
{
    public class Reverser<T> : IComparer<T> where T : RequestParam
    {
        private readonly Direction _direction;
        public Reverser(Direction direction)
        {
            _direction = direction;
        }
        int IComparer<T>.Compare(T t1, T t2)
        {
            // Swapping the operands flips the sign, so "a" against "b" becomes positive when not
            // Forward.
            if (_direction != Direction.Forward)
                Swap(ref t1, ref t2);
            return string.Compare(t1.Name, t2.Name, StringComparison.Ordinal);
        }
        private void Swap(ref T x, ref T y)
        {
            T t = x;
            x = y;
            y = t;
        }
    }
}
