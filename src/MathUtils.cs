/*
 * Stateless maths helpers for rounding, bounds checks, weighted sampling and geometry.
 * GetWeightedRandomItemsFromArray builds on GetWeightedRandomIndicesFromArray, and the other
 * methods stand alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Maths helper utility.
/// </summary>
//-------------------------------------------------------------------------
public static class MathUtils {
	public static float Round( float in_value, int in_digits ) {
		// For example, 3.14159 with 2 digits gives a factor of 100, and 314.159 rounds to 314, so
		// the result is 3.14; Mathf.Round sends exact halves to the even neighbour.
		float factor = Mathf.Pow( 10, in_digits );
		return Mathf.Round( in_value * factor ) / factor;
	}

	public static bool IndexWithinRange( this Array in_array, int in_index ) {
		return in_index >= 0 && in_index < in_array.Length;
	}

	public static bool IndexWithinRange( this System.Collections.IList in_list, int in_index ) {
		return in_index >= 0 && in_index < in_list.Count;
	}

	public static T[] GetWeightedRandomItemsFromArray<T>( T[] in_array, int in_amount, Func<T,int,float> in_getWeight ) {
		int[] indices = GetWeightedRandomIndicesFromArray( in_array, in_amount, in_getWeight );
		T[] items = new T[in_amount];

		for ( int i = 0; i < in_amount; ++i ) {
			items[ i ] = in_array[ indices[ i ] ];
		}

		return items;
	}

	public static int[] GetWeightedRandomIndicesFromArray<T>( T[] in_array, int in_amount, Func<T,int,float> in_getWeight ) {
		float totalWeight = 0;
		for ( int i = 0; i < in_array.Length; ++i ) {
			totalWeight += in_getWeight( in_array[ i ], i );
		}
		int[] arrayIndices = new int[ in_amount ];

		for ( int i = 0; i < in_amount; ++i ) {
			float randomValue = UnityEngine.Random.Range( 0.0f, totalWeight );

			for ( int j = 0; j < in_array.Length; ++j ) {
				bool alreadyChosen = false;
				for ( int k = 0; k < i; ++k ) {
					if ( j == arrayIndices[ k ] ) {
						alreadyChosen = true;
						break;
					}
				}
				if ( alreadyChosen ) {
					continue;
				}

				// This walks the remaining weights until the random value is used up; with weights
				// 1 and 3, total 4 and a random 2.5, index 0 leaves 1.5, and index 1 takes it
				// below 0, so index 1 is chosen.
				randomValue -= in_getWeight( in_array[ j ], j );
				if ( randomValue <= 0 ) {
					arrayIndices[ i ] = j;
					// Removing the chosen weight keeps the next draw's range matched to the items
					// still available.
					totalWeight -= in_getWeight( in_array[ j ], j );
					break;
				}
			}
		}
		return arrayIndices;
	}

	public static bool LineLineIntersection( Vector3 in_lineVec1, Vector3 in_linePoint1, Vector3 in_lineVec2, Vector3 in_linePoint2, out Vector3 out_intersection ) {
		float epsilon = 0.1f;
		out_intersection = Vector3.zero;

		Vector3 lineVec3 = in_linePoint2 - in_linePoint1;
		Vector3 crossVec1and2 = Vector3.Cross( in_lineVec1, in_lineVec2 );
		Vector3 crossVec3and2 = Vector3.Cross( lineVec3, in_lineVec2 );

		float planarFactor = Vector3.Dot( lineVec3, crossVec1and2 );

		// A dot product beyond 0.1 either way means the lines are not coplanar, so they cannot
		// meet.
		if ( planarFactor >= epsilon || planarFactor <= -epsilon ) {
			return false;
		}

		float factor = Vector3.Dot( crossVec3and2, crossVec1and2 ) / crossVec1and2.sqrMagnitude;
		// factor is measured along in_lineVec1 only, so the hit must lie between in_linePoint1 and
		// in_linePoint1 + in_lineVec1.
		if ( factor >= 0 && factor <= 1 ) {
			out_intersection = in_linePoint1 + in_lineVec1 * factor;
			return true;
		}

		return false;
	}

	public static Vector3 UnclampedVectorLerp( Vector3 in_from, Vector3 in_to, float in_time ) {
		// Unlike Vector3.Lerp, in_time is not clamped, so values outside 0 to 1 extrapolate.
		return new Vector3( in_from.x + ( in_to.x - in_from.x ) * in_time, in_from.y + ( in_to.y - in_from.y ) * in_time, in_from.z + ( in_to.z - in_from.z ) * in_time );
	}

	public static float Median( float[] in_vals ) {
		List<float> valueList = in_vals.OrderBy( x => x ).ToList();
		// An odd count of 5 gives 2.0 and reads index 2 twice; an even count of 4 gives 1.5 and
		// averages indices 1 and 2.
		float fIndex = ( valueList.Count - 1) / 2.0f;
		return ( valueList[ (int)fIndex ] + valueList[ (int)( fIndex + 0.5f ) ] ) / 2.0f;
	}

	public static bool DoesScreenDistanceExceedThresholdFractionSqrd( float in_distScreenSpaceSqrd, float in_thresholdFractionSqrd ) {
		float screenDiagonalSizeSqrd = Screen.width * Screen.width + Screen.height * Screen.height;

		// Both sides are squared, so a threshold of 0.1 of the diagonal must be passed as 0.01.
		return in_distScreenSpaceSqrd / screenDiagonalSizeSqrd > in_thresholdFractionSqrd;
	}
}
