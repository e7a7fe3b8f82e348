using System.Collections.Generic;

public static class DictionaryUtils
{
	/// <summary>
	/// Adds the key, or replaces its value when it is already present.
	/// </summary>
	public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> in_dictionary, TKey in_key, TValue in_value)
	{
		in_dictionary[in_key] = in_value;
	}

	/// <summary>
	/// As an extension this is found before .NET's CollectionExtensions.GetValueOrDefault, so calls
	/// on a Dictionary bind here without ambiguity; both give the same result.
	/// </summary>
	public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> in_dictionary, TKey in_key, TValue in_default)
	{
		TValue value;
		return in_dictionary.TryGetValue(in_key, out value) ? value : in_default;
	}

	/// <summary>
	/// The value for the key, or None when the key is absent (or holds null, as ToMaybe gives).
	/// </summary>
	public static Maybe<TValue> TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> in_dictionary, TKey in_key)
	{
		TValue value;
		return in_dictionary.TryGetValue(in_key, out value) ? value.ToMaybe() : Maybe<TValue>.None();
	}
}
