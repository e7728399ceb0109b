/*
 * Checks ExtendableArray, a growable array that exposes its backing BaseArray next to a logical
 * Count. Most cases turn on the gap between the two. Clear, RemoveFromTail and Sort leave slots
 * past Count as they were, while ClearAndNull and SetBaseSize act on the backing store itself.
 */
using System;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Utilities
{
    public class ExtendableArrayTests
    {
        [Fact]
        public void AddGrowsPastCapacityAndKeepsOrder()
        {
            // A starting capacity of 2 makes ten adds grow the backing array more than once.
            ExtendableArray<int> Array = new ExtendableArray<int>(2);
            for (int i = 0; i < 10; i++)
                Array.Add(i * 3);

            Assert.Equal(10, Array.Count);
            // The test only requires that the capacity holds all ten items, because the growth
            // step is not fixed.
            Assert.True(Array.BaseArray.Length >= 10);
            for (int i = 0; i < 10; i++)
                Assert.Equal(i * 3, Array[i]);
        }

        [Fact]
        public void ClearKeepsSlotsForReuseAndClearAndNullReleasesThem()
        {
            string[] Line = { "a" };
            ExtendableArray<string[]> Lines = new ExtendableArray<string[]>(4);
            Lines.Add(Line);

            // GameTextManager reuses the slot past Count after a Clear.
            Lines.Clear();
            Assert.Equal(0, Lines.Count);
            // Clear only resets Count, so slot 0 still holds the same array instance.
            Assert.Same(Line, Lines.BaseArray[0]);
            // Raising the length to 1 brings the kept slot back into view without copying it.
            Lines.SetLength(1);
            Assert.Same(Line, Lines[0]);

            Lines.ClearAndNull(null);
            Assert.Equal(0, Lines.Count);
            // ClearAndNull empties every backing slot, not just those below Count.
            Assert.All(Lines.BaseArray, Slot => Assert.Null(Slot));
        }

        [Fact]
        public void RemovalsAndInsertShiftTheRestInOrder()
        {
            ExtendableArray<string> Array = new ExtendableArray<string>(4);
            Array.Add("a"); Array.Add("b"); Array.Add("c"); Array.Add("b");

            Array.RemoveAt(0);
            // After RemoveAt(0) the items are b, c, b; RemoveObj takes out only the first "b",
            // which leaves c, b.
            Array.RemoveObj("b");
            Assert.Equal(new[] { "c", "b" }, Array.ToArray());

            Array.Insert(0, "x");
            // Inserting at Count appends the item at the end.
            Array.Insert(Array.Count, "y");
            Assert.Equal(new[] { "x", "c", "b", "y" }, Array.ToArray());
            Assert.Equal(2, Array.IndexOfObj("b"));
            Assert.False(Array.ContainsObj("a"));

            Assert.Equal("y", Array.RemoveFromTail());
            Assert.Equal(3, Array.Count);
            // Count is 3 here, so index 3 is one past the last item and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => Array.RemoveAt(3));
        }

        [Fact]
        public void SortOrdersOnlyTheItemsUpToCount()
        {
            ExtendableArray<int> Array = new ExtendableArray<int>(8);
            Array.Add(5); Array.Add(1); Array.Add(3); Array.Add(-9);
            // Count drops to 3, but -9 stays in backing slot 3.
            Array.RemoveFromTail();

            Array.Sort();
            Assert.Equal(new[] { 1, 3, 5 }, Array.ToArray());
            Array.Sort((A, B) => B.CompareTo(A));
            Assert.Equal(new[] { 5, 3, 1 }, Array.ToArray());
            // Sort left slot 3 alone, so -9 was never ordered in among the live items.
            Assert.Equal(-9, Array.BaseArray[3]);
        }

        [Fact]
        public void SetBaseSizeSetsCapacityButKeepsItems()
        {
            ExtendableArray<int> Array = new ExtendableArray<int>();
            Array.SetBaseSize(40);
            Assert.Equal(40, Array.BaseArray.Length);

            Array.Add(7); Array.Add(8);
            // The capacity does not shrink below Count: with 2 items, asking for 1 gives 2.
            Array.SetBaseSize(1);
            Assert.Equal(2, Array.BaseArray.Length);
            Assert.Equal(new[] { 7, 8 }, Array.ToArray());
        }
    }
}
