/*
 * Fills a table of suffix LCS lengths, then walks both ranges from their start. At each step it
 * takes an equal run, a deletion or an addition. Pending deletions and additions are flushed,
 * Delete before Add, before each kept Equal run and at the end. The Equal and Delete lengths add
 * up to aLength, and the Equal and Add lengths add up to bLength.
 */
using System.Collections.Generic;

namespace FENRAVO.Common
{
    /// <summary>
    /// Longest-common-subsequence diff of two sequences, as runs of Equal, Delete (only in a) and
    /// Add (only in b) elements.
    /// </summary>
    public static class LCSDiff
    {
        public enum DiffSectionType
        {
            Equal,
            Add,
            Delete,
        }

        /// <summary>
        /// Holds only a kind and a count; callers find positions by summing lengths in order.
        /// </summary>
        public class DiffSection
        {
            public DiffSection(DiffSectionType type, int length)
            {
                Type = type;
                Length = length;
            }

            public DiffSectionType Type { get; }
            public int Length { get; }
        }

        /// <summary>
        /// Compares a[aStart..aStart+aLength) with b[bStart..bStart+bLength). Common runs shorter
        /// than minEqualLength are reported as a Delete and an Add; within a change the Delete
        /// comes first.
        /// </summary>
        public static IEnumerable<DiffSection> Diff<T>(IList<T> a, int aStart, int aLength, IList<T> b, int bStart,
            int bLength, IEqualityComparer<T> comparer, int minEqualLength)
        {
            // lcs[i, j] = length of the longest common subsequence of a[i..] and b[j..].
            var lcs = new int[aLength + 1, bLength + 1];
            // Filling from the end means lcs[i + 1, j + 1], lcs[i + 1, j] and lcs[i, j + 1] are
            // already known. Row aLength and column bLength stay 0 for empty suffixes. Time and
            // memory grow as (aLength + 1) * (bLength + 1).
            for (var i = aLength - 1; i >= 0; i--)
            {
                for (var j = bLength - 1; j >= 0; j--)
                {
                    lcs[i, j] = comparer.Equals(a[aStart + i], b[bStart + j])
                        ? lcs[i + 1, j + 1] + 1
                        : System.Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
                }
            }

            var sections = new List<DiffSection>();
            int x = 0, y = 0, deleted = 0, added = 0;
            while (x < aLength || y < bLength)
            {
                // Equal elements at the current positions are always matched greedily, before the
                // table is consulted.
                if (x < aLength && y < bLength && comparer.Equals(a[aStart + x], b[bStart + y]))
                {
                    var equal = 0;
                    while (x < aLength && y < bLength && comparer.Equals(a[aStart + x], b[bStart + y]))
                    {
                        x++;
                        y++;
                        equal++;
                    }

                    // Example: with minEqualLength 2, a = axb and b = ayb give Delete 3, Add 3,
                    // since each common run has length 1. With minEqualLength 1 they give Equal 1,
                    // Delete 1, Add 1, Equal 1. A minEqualLength of 1 or less keeps every run.
                    if (equal < minEqualLength)
                    {
                        deleted += equal;
                        added += equal;
                        // Skipping the flush merges the short run into the change around it.
                        continue;
                    }

                    Flush(sections, ref deleted, ref added);
                    sections.Add(new DiffSection(DiffSectionType.Equal, equal));
                }
                else if (y == bLength || (x < aLength && lcs[x + 1, y] >= lcs[x, y + 1]))
                {
                    x++;
                    deleted++;
                }
                else
                {
                    y++;
                    added++;
                }
            }

            // Flushes a change that runs to the end of either range.
            Flush(sections, ref deleted, ref added);
            return sections;
        }

        /// <summary>
        /// Emits the pending counts, skipping zeros, then resets both through ref so the caller's
        /// counters restart.
        /// </summary>
        private static void Flush(List<DiffSection> sections, ref int deleted, ref int added)
        {
            if (deleted > 0)
                sections.Add(new DiffSection(DiffSectionType.Delete, deleted));
            if (added > 0)
                sections.Add(new DiffSection(DiffSectionType.Add, added));
            deleted = 0;
            added = 0;
        }
    }
}
