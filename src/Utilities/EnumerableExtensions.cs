/*
 * Small LINQ-style helpers for lists, dictionaries and string collections: an average, a two-way
 * split, element and value swaps, a conditional in-place transform, and an English-style list
 * join. The dictionary helpers share one rule: null arguments throw, while the Try variants
 * quietly do nothing when a key is missing.
 */
namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Copies the input once so it is enumerated only a single time. An empty input returns NaN
        /// rather than dividing by zero. For example, {1, 2, 6} gives 9 / 3 = 3.
        /// </summary>
        public static double Mean(this IEnumerable<double> numbers)
        {
            var numberList = numbers.ToList();
            return !numberList.Any() ? double.NaN : numberList.Sum() / numberList.Count;
        }

        /// <summary>
        /// The valid range is 0 through Count inclusive. With four items and index 1, the first
        /// part holds one item and the second holds three; index Count leaves the second part
        /// empty. Both parts are deferred Take/Skip queries over the same list, so they reflect any
        /// changes made before they are enumerated.
        /// </summary>
        public static Tuple<IEnumerable<T>, IEnumerable<T>> SplitList<T>(this IList<T> listToSplit, int indexToBeginSecondListAt)
        {
            if (indexToBeginSecondListAt < 0 || indexToBeginSecondListAt > listToSplit.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(indexToBeginSecondListAt), indexToBeginSecondListAt,
                    $"Index to split at must be within size of list.");
            }

            return new Tuple<IEnumerable<T>, IEnumerable<T>>(listToSplit.Take(indexToBeginSecondListAt), listToSplit.Skip(indexToBeginSecondListAt));
        }

        /// <summary>
        /// The indexes are not checked here; an out-of-range index throws from the list indexer.
        /// </summary>
        public static void Swap<T>(this IList<T> list, int firstIndex, int secondIndex)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            var temp = list[firstIndex];
            list[firstIndex] = list[secondIndex];
            list[secondIndex] = temp;
        }

        /// <summary>
        /// Both keys must exist, because the dictionary indexer read throws for a missing key
        /// before anything has been changed.
        /// </summary>
        public static void Swap<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey firstKey, TKey secondKey)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            var temp = dictionary[firstKey];
            dictionary[firstKey] = dictionary[secondKey];
            dictionary[secondKey] = temp;
        }

        /// <summary>
        /// Does nothing unless both keys are present, so the Swap call it delegates to cannot hit a
        /// missing key.
        /// </summary>
        public static void TrySwap<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey firstKey, TKey secondKey)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (!dictionary.ContainsKey(firstKey) || !dictionary.ContainsKey(secondKey))
            {
                return;
            }

            Swap(dictionary, firstKey, secondKey);
        }

        /// <summary>
        /// Replaces the value in place only when the key exists. For example, {a: 2} with x =&gt; x
        /// * 10 becomes {a: 20}.
        /// </summary>
        public static void TryTransform<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue, TValue> transformation)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (transformation == null)
            {
                throw new ArgumentNullException(nameof(transformation));
            }

            if (!dictionary.ContainsKey(key))
            {
                return;
            }

            dictionary[key] = transformation(dictionary[key]);
        }

        /// <summary>
        /// Three items ["a", "b", "c"] give "a, b and c", and two give "a and b". A single item is
        /// returned as it is, and an empty collection gives an empty string.
        /// </summary>
        public static string NaturalLanguageJoin(this ICollection<string> list)
        {
            return list.Count <= 1
                ? list.SingleOrDefault() ?? string.Empty
                : string.Join(@", ", list.Take(list.Count - 1)) + @" and " + list.Last();
        }
    }
}
