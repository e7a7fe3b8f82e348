using System.Collections.Generic;

/// <summary>
/// The display texts of one language, read from a JSON object of key to text. A key with no entry
/// reads back as the key itself, so missing text shows up as its key rather than as nothing.
/// </summary>
public class LocalisedTextResource
{
    private Dictionary<string, string> m_texts;

    public LocalisedTextResource(Dictionary<string, string> in_texts)
    {
        m_texts = (in_texts != null) ? in_texts : new Dictionary<string, string>();
    }

    /// <summary>
    /// Returns None when the file is missing or does not parse, so the caller can try the next tag.
    /// </summary>
    public static Maybe<LocalisedTextResource> Load(string in_filePath)
    {
        Maybe<Dictionary<string, string>> texts = JsonUtils.ParseJsonFileFromAssetBundle<Dictionary<string, string>>(in_filePath);
        if (!texts.HasValue())
        {
            return Maybe<LocalisedTextResource>.None();
        }

        return Maybe<LocalisedTextResource>.Some(new LocalisedTextResource(texts.GetValue()));
    }

    public string GetText(string in_key)
    {
        string text;
        if (in_key != null && m_texts.TryGetValue(in_key, out text))
        {
            return text;
        }

        return in_key;
    }
}
