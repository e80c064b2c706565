// Stand-in for NGUI's BetterList<T>: a growable list exposing its buffer and its used size.
using System;
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer;
    public int size = 0;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; ++i) yield return buffer[i];
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    void Grow()
    {
        T[] larger = new T[buffer == null ? 8 : buffer.Length * 2];
        if (buffer != null) Array.Copy(buffer, larger, size);
        buffer = larger;
    }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length) Grow();
        buffer[size++] = item;
    }

    public void Insert(int index, T item)
    {
        if (buffer == null || size == buffer.Length) Grow();
        if (index < 0 || index >= size) { buffer[size++] = item; return; }
        Array.Copy(buffer, index, buffer, index + 1, size - index);
        buffer[index] = item;
        ++size;
    }

    public int IndexOf(T item)
    {
        return buffer == null ? -1 : Array.IndexOf(buffer, item, 0, size);
    }

    public bool Contains(T item) { return IndexOf(item) >= 0; }

    public bool Remove(T item)
    {
        int i = IndexOf(item);
        if (i < 0) return false;
        RemoveAt(i);
        return true;
    }

    public void RemoveAt(int index)
    {
        if (index < 0 || index >= size) return;
        --size;
        Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default(T);
    }

    public T Pop()
    {
        if (size == 0) return default(T);
        T item = buffer[--size];
        buffer[size] = default(T);
        return item;
    }

    // Clear keeps the buffer for reuse; Release drops it.
    public void Clear()
    {
        // Unlike NGUI, whose Clear only sets size to zero and leaves the old items in the buffer,
        // this stub also resets the used slots to default.
        if (buffer != null) Array.Clear(buffer, 0, size);
        size = 0;
    }

    public void Release() { size = 0; buffer = null; }

    public T[] ToArray()
    {
        // NGUI's ToArray trims the buffer to size and returns that buffer itself, whereas this
        // stub returns a new copy and leaves buffer as it was.
        T[] items = new T[size];
        if (size > 0) Array.Copy(buffer, items, size);
        return items;
    }

    // Stable: items that compare equal keep their order.
    public void Sort(Comparison<T> comparer)
    {
        for (int i = 1; i < size; ++i)
        {
            T item = buffer[i];
            int j = i - 1;
            for (; j >= 0 && comparer(buffer[j], item) > 0; --j) buffer[j + 1] = buffer[j];
            buffer[j + 1] = item;
        }
    }
}
