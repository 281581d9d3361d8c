/*
 * Adds LINQ-style helpers for ordering, indexing, differentiating, formatting and parsing
 * sequences. ToDelimited and ParseToEnumerable pair up as a ';'-separated, invariant-culture text
 * format for numbers. The array and List overloads of First, Last and their OrDefault forms read
 * by index and are picked over System.Linq's generic versions for those types, being more
 * specific.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ValnoDor.ApplicationLogic.Helpers
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// Yields items in the order of the given ids, keeping source order within an id. Ids
        /// absent from source yield nothing, source items whose id is not listed are dropped, and a
        /// repeated id yields its group again. The lookup is built on first enumeration.
        /// </summary>
        public static IEnumerable<T> OrderBySequence<T, TId>(
            this IEnumerable<T> source,
            IEnumerable<TId> order,
            Func<T, TId> idSelector)
        {
            var lookup = source.ToLookup(idSelector, t => t);
            foreach (var id in order)
            foreach (var t in lookup[id])
                yield return t;
        }

        /// <summary>
        /// Count is read on each pass, so items the action appends are visited too.
        /// </summary>
        public static void ForEach<T>(this List<T> collection, Action<T, int> action)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                action(collection[i], i);
            }
        }

        /// <summary>
        /// Estimates a per-sample derivative by averaging difference quotients over step widths 1
        /// to iterations: forward near the start, central in the middle and backward at the end.
        /// E.g. [0,1,4,9,16,25] with one iteration gives [1,2,4,6,8,9].
        /// </summary>
        public static float[] Differentiate(this float[] input, int iterations = 1)
        {
            int length = input.Length;
            var output = new float[length];

            // Too many iterations to be applied to the array of such a small length
            if (2 * iterations > length)
            {
                // Plain forward difference, e.g. length 3 with iterations 2 turns [a,b,c] into
                // [b-a, c-b, c-b].
                for (int j = 0; j < length - 1; j++)
                    output[j] = input[j + 1] - input[j];

                // This is non-skewing front-ward equation, last sample is not to be skewed by zero-ed array indexing
                // A single sample keeps 0, and an empty input gives an empty output.
                if (length > 1)
                    output[length - 1] = output[length - 2];

                return output;
            }

            // Front
            for (int j = 0; j < iterations; j++)
            {
                float res = 0;
                for (int i = 0; i < iterations; i++)
                {
                    // Forward quotient over i+1 samples; for j below iterations the largest index,
                    // j+iterations, stays below length because 2*iterations <= length here.
                    res += (input[j + i + 1] - input[j]) / (i + 1);
                }

                output[j] = res / iterations;
            }

            // Central
            for (int j = iterations; j < length - iterations; j++)
            {
                float res = 0;
                for (int i = 0; i < iterations; i++)
                {
                    // Symmetric quotient spanning 2*(i+1) samples centred on j.
                    res += (input[j + i + 1] - input[j - i - 1]) / (2 * (i + 1));
                }

                // With iterations 0 only this loop runs, and 0 divided by 0 fills every slot with
                // NaN.
                output[j] = res / iterations;
            }

            // Back
            for (int j = length - iterations; j < length; j++)
            {
                float res = 0;
                for (int i = 0; i < iterations; i++)
                {
                    // Since j >= length-iterations, the lowest index j-iterations is still >= 0
                    // under the same bound.
                    res += (input[j] - input[j - i - 1]) / (i + 1);
                }

                output[j] = res / iterations;
            }

            return output;
        }

        public static SortedDictionary<TKey, TValue> ToSortedDictionary<TKey, TValue>(
            this Dictionary<TKey, TValue> dictionary)
        {
            // Copies the entries, ordered by TKey's default comparer.
            return new SortedDictionary<TKey, TValue>(dictionary);
        }


        /// <summary>
        /// Reads by index instead of enumerating; an empty array gives default(T).
        /// </summary>
        public static T LastOrDefault<T>(this T[] arr)
        {
            return arr.Length == 0 ? default(T) : arr[arr.Length - 1];
        }

        public static T LastOrDefault<T>(this List<T> arr)
        {
            return arr.Count <= 0 ? default(T) : arr[arr.Count - 1];
        }

        public static T FirstOrDefault<T>(this T[] arr)
        {
            return arr.Length == 0 ? default(T) : arr[0];
        }

        public static T FirstOrDefault<T>(this List<T> arr)
        {
            return arr.Count <= 0 ? default(T) : arr[0];
        }

        /// <summary>
        /// An empty array throws IndexOutOfRangeException here, not LINQ's
        /// InvalidOperationException.
        /// </summary>
        public static T Last<T>(this T[] arr)
        {
            return arr[arr.Length - 1];
        }

        /// <summary>
        /// On an empty list the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static T Last<T>(this List<T> arr)
        {
            return arr[arr.Count - 1];
        }

        public static T First<T>(this T[] arr)
        {
            return arr[0];
        }

        public static T First<T>(this List<T> arr)
        {
            return arr[0];
        }

        /// <summary>
        /// Any index outside 0..Count-1, negative included, gives default(T) instead of throwing.
        /// </summary>
        public static T TryGetAt<T>(this List<T> list, int index)
        {
            if (index >= 0 && index < list.Count)
                return list[index];

            return default(T);
        }

        public static string ToDelimited<T>(this IEnumerable<T> array, string delimiter = ";")
        {
            // Invariant culture keeps '.' as the decimal mark, e.g. [1.5f, 2f] gives "1.5;2"
            // whatever the system locale.
            return string.Join(delimiter, array.Select(x => string.Format(CultureInfo.InvariantCulture, "{0}", x)));
        }

        public static IEnumerable<float> ParseToEnumerable(this string input, string delimiter = ";")
        {
            // Each character of delimiter separates on its own and empty pieces are dropped, so
            // "1;;2;" yields 1 and 2. Null input yields an empty sequence, and a non-number throws
            // FormatException only when enumerated.
            return input?.Split(delimiter.ToArray(), StringSplitOptions.RemoveEmptyEntries)
                .Select(x => float.Parse(x, CultureInfo.InvariantCulture)) ?? Enumerable.Empty<float>();
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Keeps the first element for each key in source order; later duplicates are skipped
            // as the sequence streams.
            HashSet<TKey> knownKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
