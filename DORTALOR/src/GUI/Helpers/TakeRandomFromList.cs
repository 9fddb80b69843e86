/*
 * Reorders a sequence so that up to count shuffled picks, one per unique key among items passing
 * the filter, come first, followed by the other input items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORTALOR.GUI.Helpers
{
    public static class TakeRandomFromList<T>
    {
        private static Random random = new Random();

        public static IEnumerable<T> TakeTopUniqueWithRemaining(
     IEnumerable<T> collection,
     int count,
     Func<T, string> uniqueKeySelector,
     Func<T, bool> purchaseFilter)
        {
            if (collection == null)
                return Enumerable.Empty<T>();

            var purchasedFiltered = collection.Where(purchaseFilter).ToList();

            var filteredCollection = collection.ToList();

            // Sorting by a reflected Id property, highest first, makes GroupBy meet the groups
            // with the highest Ids first, and each group yields a random choice among its top
            // three; e.g. groups B{7} and A{5,4,3} with count 1 pick B's 7.
            var randomUnique = purchasedFiltered
                .OrderByDescending(p => p.GetType().GetProperty("Id")?.GetValue(p, null))
                .ToList()
                .GroupBy(uniqueKeySelector)
                .Select(group => group
                    .Take(3)
                    .OrderBy(_ => random.Next())
                    .First())
                .Take(count)
                .OrderBy(_ => random.Next())
                .ToList();

            // Except removes the picked items from the rest and also collapses duplicate items
            // into one.
            var remaining = filteredCollection.Except(randomUnique).ToList();
            return randomUnique.Concat(remaining);
        }
    }
}
