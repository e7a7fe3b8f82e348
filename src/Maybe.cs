using System;

/// <summary>
/// A value that may be absent: either Some(value) or None. It is a struct, so a field that was
/// never assigned reads as None rather than null.
/// </summary>
public struct Maybe<T>
{
	private readonly T m_value;
	private readonly bool m_hasValue;

	private Maybe(T in_value)
	{
		m_value = in_value;
		m_hasValue = true;
	}

	public static Maybe<T> None()
	{
		return new Maybe<T>();
	}

	public static Maybe<T> Some(T in_value)
	{
		return new Maybe<T>(in_value);
	}

	public bool HasValue()
	{
		return m_hasValue;
	}

	/// <summary>
	/// Throws on None; callers that cannot be sure of a value check HasValue first.
	/// </summary>
	public T GetValue()
	{
		if (!m_hasValue)
		{
			throw new InvalidOperationException("Maybe<" + typeof(T).Name + ">::GetValue called on None");
		}
		return m_value;
	}

	public T GetValueOrDefault()
	{
		return m_hasValue ? m_value : default(T);
	}

	public T GetValueOrDefault(T in_default)
	{
		return m_hasValue ? m_value : in_default;
	}

	public override string ToString()
	{
		return m_hasValue ? "Some(" + m_value + ")" : "None";
	}
}
