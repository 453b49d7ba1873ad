/*
 * A fixed-capacity list: Add writes at Count and then increments it, and the indexer reaches the
 * whole array whatever Count is.
 */
using System;

/// <summary>
/// A list over one array allocated once; SetCount and Clear only move the count.
/// </summary>
public class PreallocList<T>
{
    readonly T[] items;

    public PreallocList(int capacity)
    {
        items = new T[capacity];
    }

    public PreallocList(T[] array)
    {
        items = array;
        // Wraps the given array itself, with every slot counted.
        Count = array.Length;
    }

    public int Count { get; private set; }

    public T this[int index]
    {
        get => items[index];
        set => items[index] = value;
    }

    public T Last => items[Count - 1];
    public T SecondLast => items[Count - 2];

    public void SetCount(int count) => Count = count;

    public void Add(T item) => items[Count++] = item;

    public void Clear() => Count = 0;

    public void CopyFrom(PreallocList<T> other)
    {
        // Copies only the other list's first Count items, so this list's array must be at least
        // that long.
        Array.Copy(other.items, items, other.Count);
        Count = other.Count;
    }
}
