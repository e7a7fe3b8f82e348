/// <summary>
/// Spline interpolation methods
/// </summary>
public enum CurvyInterpolation
{
	/// <summary>linear</summary>
    Linear,
	/// <summary>catmul-rom (smoothing w/o control over curvature) </summary>
	CatmulRom, 
	/// <summary>Tension-continuity-bias spline </summary>
	TCB, 
	/// <summary>Bezier curve </summary>
	Bezier 
}

/// <summary>
/// Orientation methods. The actual orientation is based on the <see cref="CurvyInterpolation "/> in use  
/// </summary>
public enum CurvyOrientation
{
	/// <summary>inherited from the control point</summary>
	None, 
	/// <summary>based on the tangent vector</summary>
    Tangent, 
	/// <summary>If the upvector is provided by the control points </summary>
	ControlPoints 
}

/// <summary>
/// This sets how twist is spread along the curve: none at all, per segment, or over the whole
/// spline.
/// </summary>
public enum CurvyOrientationSwirl
{
	/// <summary>No swirling  </summary>
	None,
	/// <summary>swirling per segment </summary>
	Segment,
	/// <summary>swirling per spline </summary>
	Spline
}

/// <summary>
/// Initial upvector definition. Must not be changed during runtime
/// </summary>
public enum CurvyInitialUpDefinition
{
	/// <summary>
	/// Uses the rotation of the first path control point
	/// </summary>
	ControlPoint, 
	/// <summary>
	/// Uses the axis represented by the smallest element of e.g. the Control Point's forward vector
	/// </summary>
	MinAxis
};

/// <summary>
/// How to handle a position that is out of range
/// </summary>
public enum CurvyClamping
{
	/// <summary>clamped </summary>
	Clamp,
	/// <summary>looped </summary>
	Loop,
	/// <summary>ping-pong (back and forth) </summary>
	PingPong 
}
