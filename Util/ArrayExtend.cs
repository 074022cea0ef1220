/*
 * Extension helpers that compare two sequences element by element, either as a whole (IsEq) or
 * over a window of count elements (Cmp). The window may start at an offset in the first sequence.
 * IsEq reports null or empty input as a mismatch, while Cmp throws for null arguments or for
 * windows that run past either sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Util
{
    public static class ArrayExtend
    {
        // 配列の一致判定
        public static bool IsEq<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            // Two empty sequences give false here, not true, because an empty side fails this
            // check before SequenceEqual is reached.
            if ((first == null) || (0 >= first.Count()) || (second == null) || (0 >= second.Count()))
            {
                return false;
            }

            return first.SequenceEqual<TSource>(second);
        }

        // 配列の一致判定（前から指定バイト数）
        public static bool Cmp<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, int count)
        {
            // Compares from index 0 of both sequences, so count 3 compares first[0..2] with
            // second[0..2].
            return Cmp(first, 0, second, count);
        }

        public static bool Cmp<TSource>(this IEnumerable<TSource> first, int startIndex, IEnumerable<TSource> second, int count)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }

            if (second == null)
            {
                throw new ArgumentNullException("second");
            }

            if ((first.Count() < count) || (second.Count() < count))
            {
                throw new System.ArgumentOutOfRangeException();
            }

            // Example: if first has 5 elements, startIndex 3 and count 3 give 6 > 5, so this
            // throws. The second sequence is always read from index 0.
            if (first.Count() < (startIndex + count))
            {
                throw new System.ArgumentOutOfRangeException();
            }

            // Uses the element type's default equality, the same rule that SequenceEqual applies
            // in IsEq.
            var comparer = EqualityComparer<TSource>.Default;
            var index = 0;
            while (index < count)
            {
                var index1 = startIndex + index;
                if (!comparer.Equals(first.ElementAt(index1), second.ElementAt(index)))
                {
                    return false;
                }
                index++;
            }

            return true;
        }
    }
}
