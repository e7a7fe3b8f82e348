using System;

public static class MaybeUtils
{
	/// <summary>
	/// Null, and a destroyed engine object that compares equal to null, become None; anything else
	/// (values, arrays, objects) becomes Some.
	/// </summary>
	public static Maybe<T> ToMaybe<T>(this T in_value)
	{
		if (in_value == null)
		{
			return Maybe<T>.None();
		}

		UnityEngine.Object engineObject = in_value as UnityEngine.Object;
		if (!ReferenceEquals(engineObject, null) && engineObject == null)
		{
			return Maybe<T>.None();
		}

		return Maybe<T>.Some(in_value);
	}

	public static bool HasValue<T>(this Maybe<T> in_maybe)
	{
		return !(in_maybe is null);
	}

	/// <summary>
	/// Throws on None; callers that cannot be sure of a value check HasValue first.
	/// </summary>
	public static T GetValue<T>(this Maybe<T> in_maybe)
	{
		if (in_maybe is null)
		{
			throw new InvalidOperationException("Maybe<" + typeof(T).Name + ">::GetValue called on None");
		}
		return in_maybe.Value;
	}

	public static T GetValueOrDefault<T>(this Maybe<T> in_maybe)
	{
		return in_maybe is null ? default(T) : in_maybe.Value;
	}

	public static T GetValueOrDefault<T>(this Maybe<T> in_maybe, T in_default)
	{
		return in_maybe is null ? in_default : in_maybe.Value;
	}

	/// <summary>
	/// Runs the action on the value when there is one; None does nothing.
	/// </summary>
	public static void Select<T>(this Maybe<T> in_maybe, Action<T> in_action)
	{
		if (!(in_maybe is null))
		{
			in_action(in_maybe.Value);
		}
	}

	/// <summary>
	/// Maps the value; a null result becomes None, and None stays None.
	/// </summary>
	public static Maybe<U> Then<T, U>(this Maybe<T> in_maybe, Func<T, U> in_func)
	{
		return in_maybe is null ? Maybe<U>.None() : in_func(in_maybe.Value).ToMaybe();
	}

	/// <summary>
	/// Chains a lookup that itself returns a Maybe; None stays None.
	/// </summary>
	public static Maybe<U> Then<T, U>(this Maybe<T> in_maybe, Func<T, Maybe<U>> in_func)
	{
		return in_maybe is null ? Maybe<U>.None() : in_func(in_maybe.Value);
	}
}
