/*
 * Combines predicates into one that short-circuits: Or stops at the first true and And at the
 * first false, and null entries are skipped.
 */
using System;

namespace Tools.Utilities.Util_V2
{
    public static class PredicateUtil
    {
        public static Predicate<T> Or<T>(params Predicate<T>[] predicates)
        {
            return item =>
            {
                foreach (var predicate in predicates)
                {
                    // A null predicate counts as false, so an empty or all-null list yields false.
                    if (predicate?.Invoke(item) ?? false)
                    {
                        return true;
                    }
                }
                return false;
            };
        }

        public static Predicate<T> And<T>(params Predicate<T>[] predicates)
        {
            return item =>
            {
                foreach (var predicate in predicates)
                {
                    // A null predicate yields null, not false, so it is passed over; an empty or
                    // all-null list yields true.
                    if (predicate?.Invoke(item) == false)
                    {
                        return false;
                    }
                }
                return true;
            };
        }
    }
}
