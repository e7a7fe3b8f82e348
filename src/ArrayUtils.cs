/*
 * Static helpers for arrays. Each helper except Shuffle returns a new array, with one exception:
 * Resize hands back the input array itself when the length is already right. Shuffle reorders the
 * caller's array in place. Resize is the entry point for length changes and picks between
 * CreateExpanded and Shrink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ArrayUtils
{
	/// <summary>
	/// Elements are combined pairwise up to the shorter length, and the rest of the longer array is
	/// copied over. The merge function gets (shorter[i], longer[i]), so argument order follows
	/// length; at equal lengths it gets (in_a[i], in_b[i]). Example with a summing function,
	/// a=[1,2], b=[10,20,30]: result [11,22,30].
	/// </summary>
	public static T[] Merge<T>(T[] in_a, T[] in_b, Func<T, T, T> in_mergeFunc)
	{
		T[] result;
		if (in_a == null && in_b == null)
		{
			result = new T[0];
		}
		else if (in_a == null)
		{
			result = new T[in_b.Length];
			Array.Copy(in_b, result, in_b.Length);
		}
		else if (in_b == null)
		{
			result = new T[in_a.Length];
			Array.Copy(in_a, result, in_a.Length);
		}
		else
		{
			T[] larger;
			T[] smaller;
			if (in_a.Length > in_b.Length)
			{
				larger = in_a;
				smaller = in_b;
			}
			else
			{
				larger = in_b;
				smaller = in_a;
			}
			result = new T[larger.Length];
			int i = 0;
			for (i = 0; i < smaller.Length; i++)
			{
				result[i] = in_mergeFunc(smaller[i], larger[i]);
			}
			for (; i < larger.Length; i++)
			{
				result[i] = larger[i];
			}
		}
		return result;
	}

	public static T[] CreateExpanded<T>(T[] in_array, int in_expandBy, T in_default) where T : struct
	{
		T[] newArray = new T[in_array.Length + in_expandBy];
		Array.Copy(in_array, newArray, in_array.Length);

		for (int i = in_array.Length; i < newArray.Length; ++i)
		{
			newArray[i] = in_default;
		}

		return newArray;
	}

	public static T[] Shrink<T>(T[] in_array, int in_shrinkBy) where T : struct
	{
		// Shrinking by more than the length gives an empty array instead of a negative size.
		int newLength = Mathf.Clamp(in_array.Length - in_shrinkBy, 0, int.MaxValue); 
		T[] newArray = new T[newLength];
		Array.Copy(in_array, newArray, newLength);

		return newArray;
	}

	/// <summary>
	/// When in_newLength equals the current length, the same instance comes back, so writes to the
	/// result also change the input.
	/// </summary>
	public static T[] Resize<T>(T[] in_array, int in_newLength, T in_default) where T : struct
	{
		if (in_newLength > in_array.Length)
		{
			return ArrayUtils.CreateExpanded(in_array, in_newLength - in_array.Length, in_default);
		}

		if (in_newLength < in_array.Length)
		{
			return ArrayUtils.Shrink(in_array, in_array.Length - in_newLength);
		}

		// No resizing required
		return in_array;
	}

	public static void Shuffle<T>(T[] in_array)
	{
		System.Random rng = new System.Random();

		int numElements = in_array.Length;

		for (int sourceIndex = 0; sourceIndex < numElements; ++sourceIndex)
		{
			// NextDouble is below 1, so the pick stays in [sourceIndex, numElements-1]; each slot
			// draws from the not-yet-placed tail.
			int randomSourceIndex = sourceIndex + (int)(rng.NextDouble() * (numElements - sourceIndex));

			T selectedElement = in_array[randomSourceIndex];
			in_array[randomSourceIndex] = in_array[sourceIndex];
			in_array[sourceIndex] = selectedElement;
		}
	}

	/// <summary>
	/// Index i is kept in both outputs only when in_primary[i] passes, so pairs stay aligned;
	/// in_secondary must be at least as long as in_primary.
	/// </summary>
	public static KeyValuePair<TA[], TB[]> FilterPaired<TA, TB>(this TA[] in_primary, TB[] in_secondary, Func<TA, bool> in_filterFunc)
	{
		List<TA> filteredArrayA = new List<TA>();
		List<TB> filteredArrayB = new List<TB>();

		for (int i = 0; i < in_primary.Length; ++i) 
		{
			if (in_filterFunc(in_primary[i]))
			{
				filteredArrayA.Add(in_primary[i]);
				filteredArrayB.Add(in_secondary[i]);
			}
		}

		return new KeyValuePair<TA[], TB[]>(filteredArrayA.ToArray(), filteredArrayB.ToArray());
	}
}
