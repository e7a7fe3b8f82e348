/*
 * Lazy sequence helpers: Zip pairs items until either sequence ends, and Filter keeps the items
 * the predicate accepts. Both dispose their enumerators when iteration finishes or is stopped
 * early.
 */
using System;
using System.Collections.Generic;

public static class LinqUtils {	
	public static IEnumerable<TResult> Zip<TA, TB, TResult>(this IEnumerable<TA> in_a, IEnumerable<TB> in_b, Func<TA, TB, TResult> in_op)
	{
		using (IEnumerator<TA> iteratorA = in_a.GetEnumerator())
		using (IEnumerator<TB> iteratorB = in_b.GetEnumerator())
			while (iteratorA.MoveNext() && iteratorB.MoveNext())
				yield return in_op(iteratorA.Current, iteratorB.Current);
	}

	public static IEnumerable<T> Filter<T>(this IEnumerable<T> in_container, Func<T, bool> in_filterFunc)
	{
		using ( IEnumerator<T> iterator = in_container.GetEnumerator() )
		while ( iterator.MoveNext() )
			if ( in_filterFunc( iterator.Current ) )
				yield return iterator.Current;
	}
}
