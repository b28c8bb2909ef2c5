using System;
using System.Collections;
using System.Collections.Generic;

// Null-safe delegate calls and small collection helpers.
// Call: invokes when not null. SafeCall: the same, and an exception in the handler is logged instead of thrown.
public static class GeneralExtensions
{
    private static readonly Random m_random = new Random();

    public static void Call(this Action action)
    {
        if (action != null)
            action();
    }

    public static void Call<T>(this Action<T> action, T arg)
    {
        if (action != null)
            action(arg);
    }

    public static void Call<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        if (action != null)
            action(arg1, arg2);
    }

    public static void Call<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
    {
        if (action != null)
            action(arg1, arg2, arg3);
    }

    public static void SafeCall(this Action action)
    {
        if (action == null)
            return;
        try
        {
            action();
        }
        catch (Exception e)
        {
            LogFailure(e);
        }
    }

    public static void SafeCall<T>(this Action<T> action, T arg)
    {
        if (action == null)
            return;
        try
        {
            action(arg);
        }
        catch (Exception e)
        {
            LogFailure(e);
        }
    }

    // Lets a literal (SafeCall(0)) be passed to an Action<ulong>, which the generic form cannot infer.
    public static void SafeCall(this Action<ulong> action, ulong arg)
    {
        SafeCall<ulong>(action, arg);
    }

    public static void SafeCall<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        if (action == null)
            return;
        try
        {
            action(arg1, arg2);
        }
        catch (Exception e)
        {
            LogFailure(e);
        }
    }

    public static void SafeCall<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
    {
        if (action == null)
            return;
        try
        {
            action(arg1, arg2, arg3);
        }
        catch (Exception e)
        {
            LogFailure(e);
        }
    }

    // The last element, or default when the list is empty or null.
    public static T Last<T>(this List<T> list)
    {
        return list == null || list.Count == 0 ? default(T) : list[list.Count - 1];
    }

    // Folds the items into an accumulator: f(item, accumulator) -> accumulator.
    public static TAcc Reduce<T, TAcc>(this IEnumerable<T> items, TAcc seed, Func<T, TAcc, TAcc> f)
    {
        TAcc acc = seed;
        if (items != null)
        {
            foreach (T item in items)
                acc = f(item, acc);
        }
        return acc;
    }

    public static List<TResult> Map<T, TResult>(this IEnumerable<T> items, Func<T, TResult> f)
    {
        List<TResult> result = new List<TResult>();
        if (items != null)
        {
            foreach (T item in items)
                result.Add(f(item));
        }
        return result;
    }

    // The items that are not null and pass the predicate (all non-null ones without a predicate).
    public static T[] FilterNotNull<T>(this T[] items, Func<T, bool> predicate = null)
    {
        List<T> result = new List<T>();
        if (items != null)
        {
            foreach (T item in items)
            {
                if (item != null && (predicate == null || predicate(item)))
                    result.Add(item);
            }
        }
        return result.ToArray();
    }

    public static bool IsEmpty(this IEnumerable items)
    {
        if (items == null)
            return true;
        ICollection collection = items as ICollection;
        if (collection != null)
            return collection.Count == 0;
        IEnumerator e = items.GetEnumerator();
        return !e.MoveNext();
    }

    // Shuffles the list in place.
    public static void Shuffle<T>(this IList<T> list)
    {
        if (list == null)
            return;
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = m_random.Next(i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    private static void LogFailure(Exception e)
    {
        GameLog.Print(AlertLevel.Error, "System", "handler failed: " + e);
    }
}
