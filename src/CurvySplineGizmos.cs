/*
 * Bit flags for spline gizmos that combine with bitwise OR. Curve is 2, so bit 0 has no name, and
 * All is 0xFFFF.
 */
using System;

[Flags]
public enum CurvySplineGizmos 
{
	None = 0,
	Curve = 1 << 1,
	Approximation = 1 << 2,
	Tangents = 1 << 3,
	Orientation = 1 << 4,
	Labels = 1 << 5,
	UserValues = 1 << 6,
	Network = 1 << 7,
	All = 0xFFFF
}
