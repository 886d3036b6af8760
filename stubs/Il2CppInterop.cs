/*
 * Stand-in for Il2CppInterop's managed views of IL2CPP arrays, here over a plain array.
 */
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppArrayBase<T> : IEnumerable<T>
{
    private readonly T[] _items;

    public Il2CppArrayBase(T[] items) { _items = items; }
    public int Length { get { return _items.Length; } }
    /// <summary>
    /// Read-only in this stub; Il2CppInterop's indexer can also set elements.
    /// </summary>
    public T this[int index] { get { return _items[index]; } }
    public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)_items).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
}

public class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
{
    public Il2CppReferenceArray(T[] items) : base(items) { }
}
