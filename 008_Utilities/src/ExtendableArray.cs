using System;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Growable list over a backing array that callers may read directly through BaseArray. Count
    /// is the logical length and BaseArray.Length the capacity. Clear only resets Count, so the old
    /// slot contents stay for reuse; ClearAndNull overwrites them. Not locked: lists shared between
    /// threads are locked by their owners.
    /// </summary>
    public class ExtendableArray<T>
    {
        private const int DefaultCapacity = 16;

        private T[] baseArray;
        private int count = 0;

        public ExtendableArray()
            : this(DefaultCapacity)
        {
        }

        public ExtendableArray(int Capacity)
        {
            baseArray = new T[Math.Max(Capacity, 1)];
        }

        public T this[int Index]
        {
            get { return baseArray[Index]; }
            set { baseArray[Index] = value; }
        }

        public int Count
        {
            get { return count; }
        }

        public T[] BaseArray
        {
            get { return baseArray; }
        }

        /// <summary>
        /// Grows the backing array, doubling it at least, so repeated adds stay cheap.
        /// </summary>
        private void EnsureCapacity(int Capacity)
        {
            if (Capacity <= baseArray.Length)
                return;

            T[] NewArray = new T[Math.Max(Capacity, baseArray.Length * 2)];
            Array.Copy(baseArray, NewArray, count);
            baseArray = NewArray;
        }

        public void Add(T Item)
        {
            EnsureCapacity(count + 1);
            baseArray[count] = Item;
            count++;
        }

        public void AddRange(ExtendableArray<T> Items)
        {
            EnsureCapacity(count + Items.count);
            Array.Copy(Items.baseArray, 0, baseArray, count, Items.count);
            count += Items.count;
        }

        public void AddRange(List<T> Items)
        {
            EnsureCapacity(count + Items.Count);
            Items.CopyTo(baseArray, count);
            count += Items.Count;
        }

        /// <summary>
        /// Shifts the items from Index on up by one, keeping their order.
        /// </summary>
        public void Insert(int Index, T Item)
        {
            if (Index < 0 || Index > count)
                throw new ArgumentOutOfRangeException("Index");

            EnsureCapacity(count + 1);
            Array.Copy(baseArray, Index, baseArray, Index + 1, count - Index);
            baseArray[Index] = Item;
            count++;
        }

        public void Clear()
        {
            count = 0;
        }

        /// <summary>
        /// Sets Count to 0 and fills every slot with Fill, so no old reference is held.
        /// </summary>
        public void ClearAndNull(T Fill = default(T))
        {
            for (int i = 0; i < baseArray.Length; i++)
            {
                baseArray[i] = Fill;
            }
            count = 0;
        }

        public int IndexOfObj(T Item)
        {
            return Array.IndexOf(baseArray, Item, 0, count);
        }

        public bool ContainsObj(T Item)
        {
            return IndexOfObj(Item) >= 0;
        }

        /// <summary>
        /// Removes the first equal item; nothing happens when there is none.
        /// </summary>
        public void RemoveObj(T Item)
        {
            int Index = IndexOfObj(Item);
            if (Index >= 0)
                RemoveAt(Index);
        }

        /// <summary>
        /// Shifts the items after Index down by one, keeping their order.
        /// </summary>
        public void RemoveAt(int Index)
        {
            if (Index < 0 || Index >= count)
                throw new ArgumentOutOfRangeException("Index");

            Array.Copy(baseArray, Index + 1, baseArray, Index, count - Index - 1);
            count--;
        }

        public T RemoveFromTail()
        {
            if (count == 0)
                throw new InvalidOperationException("RemoveFromTail on an empty ExtendableArray");

            count--;
            return baseArray[count];
        }

        /// <summary>
        /// Sets the capacity to Size, but never below Count, so no item is lost.
        /// </summary>
        public void SetBaseSize(int Size)
        {
            Size = Math.Max(Math.Max(Size, count), 1);
            if (Size != baseArray.Length)
            {
                T[] NewArray = new T[Size];
                Array.Copy(baseArray, NewArray, count);
                baseArray = NewArray;
            }
        }

        /// <summary>
        /// Makes room for Length items and sets Count to it; the slots keep their contents.
        /// </summary>
        public void SetLength(int Length)
        {
            EnsureCapacity(Length);
            count = Length;
        }

        /// <summary>
        /// Sorts the first Count items by their IComparable order.
        /// </summary>
        public void Sort()
        {
            Array.Sort(baseArray, 0, count);
        }

        public void Sort(Comparison<T> Comparison)
        {
            Array.Sort(baseArray, 0, count, Comparer<T>.Create(Comparison));
        }

        /// <summary>
        /// A new array holding the first Count items.
        /// </summary>
        public T[] ToArray()
        {
            T[] Result = new T[count];
            Array.Copy(baseArray, Result, count);
            return Result;
        }
    }
}
