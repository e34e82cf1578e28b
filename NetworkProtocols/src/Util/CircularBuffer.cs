using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A fixed-capacity buffer read oldest first. When full, Put overwrites the oldest item if overwriting is
/// allowed, and otherwise throws.
/// </summary>
public class CircularBuffer<T> : IEnumerable<T>
{
	readonly T[] mItems;
	readonly bool mAllowOverflow;
	int mStart;

	public CircularBuffer(int capacity, bool allowOverflow)
	{
		mItems = new T[capacity];
		mAllowOverflow = allowOverflow;
	}

	public int Count { get; private set; }

	public void Put(T item)
	{
		if (Count == mItems.Length)
		{
			if (!mAllowOverflow)
				throw new InvalidOperationException("CircularBuffer is full");
			mItems[mStart] = item;
			mStart = (mStart + 1) % mItems.Length;
			return;
		}
		mItems[(mStart + Count) % mItems.Length] = item;
		Count++;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < Count; i++)
			yield return mItems[(mStart + i) % mItems.Length];
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
