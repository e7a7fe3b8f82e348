/// <summary>
/// A value that may be absent. None is null, so an unassigned Maybe field reads as None and
/// "?? fallback" gives the fallback; HasValue, GetValue and GetValueOrDefault are the null-safe
/// extensions in MaybeUtils. Converts implicitly to T (default(T) for None) and from T (via ToMaybe).
/// </summary>
public sealed class Maybe<T>
{
	private readonly T m_value;

	private Maybe(T in_value)
	{
		m_value = in_value;
	}

	public static Maybe<T> None()
	{
		return null;
	}

	public static Maybe<T> Some(T in_value)
	{
		return new Maybe<T>(in_value);
	}

	/// <summary>
	/// The held value; MaybeUtils.GetValue reaches it once it has checked for None.
	/// </summary>
	internal T Value
	{
		get { return m_value; }
	}

	public static implicit operator T(Maybe<T> in_maybe)
	{
		return in_maybe.GetValueOrDefault();
	}

	public static implicit operator Maybe<T>(T in_value)
	{
		return in_value.ToMaybe();
	}

	public override string ToString()
	{
		return m_value == null ? string.Empty : m_value.ToString();
	}
}
