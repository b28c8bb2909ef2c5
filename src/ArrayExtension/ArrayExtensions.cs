using System;
using System.Collections.Generic;

namespace ArrayExtension
{
    // Array helpers returning new arrays.
    public static class ArrayExtensions
    {
        public static int GetLength<T>(this T[] array)
        {
            return array == null ? 0 : array.Length;
        }

        public static T[] Copy<T>(this T[] array)
        {
            return array == null ? null : (T[])array.Clone();
        }

        // A copy of the array with the new length (kept items first, default for the rest).
        public static T[] Resize<T>(this T[] array, int length)
        {
            T[] result = new T[Math.Max(0, length)];
            if (array != null)
                Array.Copy(array, result, Math.Min(array.Length, result.Length));
            return result;
        }

        public static T[] Filter<T>(this T[] array, Func<T, bool> predicate)
        {
            List<T> result = new List<T>();
            if (array != null)
            {
                foreach (T item in array)
                {
                    if (predicate(item))
                        result.Add(item);
                }
            }
            return result.ToArray();
        }

        // The items passing the predicate, each converted.
        public static TResult[] Convert<T, TResult>(this T[] array, Func<T, bool> predicate, Func<T, TResult> convert)
        {
            List<TResult> result = new List<TResult>();
            if (array != null)
            {
                foreach (T item in array)
                {
                    if (predicate(item))
                        result.Add(convert(item));
                }
            }
            return result.ToArray();
        }

        // The first item passing the predicate, else default.
        public static T Find<T>(this T[] array, Func<T, bool> predicate)
        {
            if (array != null)
            {
                foreach (T item in array)
                {
                    if (predicate(item))
                        return item;
                }
            }
            return default(T);
        }

        public static bool HasAny<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (items == null)
                return false;
            foreach (T item in items)
            {
                if (predicate(item))
                    return true;
            }
            return false;
        }
    }

    public static class ImmutableExtensions
    {
        public static bool Contains<T>(this T[] array, T value)
        {
            return array != null && Array.IndexOf(array, value) >= 0;
        }
    }
}
