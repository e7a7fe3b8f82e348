using UnityEngine;

/// <summary>
/// Looks up display text by key in the text file of the device language. The file is loaded on
/// first use and again by LoadLocalisedText, which runs after new assets have been downloaded.
/// </summary>
public class LocalisationSystem : AppSingleton<LocalisationSystem>
{
    private const string k_textFilePath = "Localisation/LocalisedText";
    private const string k_defaultLanguageTag = ".English";
    private const string k_levelNumberKey = "LEVEL_TEXT";
    private const string k_levelNumberInjectionKey = "number";
    private const string k_timeInjectionKey = "time";

    private SystemLanguage m_language = SystemLanguage.English;
    private LocalisedTextResource m_resource = null;

    /// <summary>
    /// Sets the load tags from the device language, then loads the text through the tagged loader,
    /// which falls back to English when the language has no file.
    /// </summary>
    public void LoadLocalisedText()
    {
        m_language = Application.systemLanguage;

        TaggedResourceLoadSystem loader = AppSingleton<TaggedResourceLoadSystem>.GetInstance();
        if (loader != null)
        {
            loader.DetermineTags(m_language.ToString());
            m_resource = loader.LoadLocalisedText(k_textFilePath);
        }
        else
        {
            // Without the tagged loader only the English file is tried.
            m_resource = LocalisedTextResource.Load(k_textFilePath + k_defaultLanguageTag).GetValueOrDefault(null);
        }

        if (m_resource == null)
        {
            LogUtils.WarningLog("LocalisationSystem::LoadLocalisedText - no text file found at " + k_textFilePath);
            m_resource = new LocalisedTextResource(null);
        }
    }

    public SystemLanguage GetLanguage()
    {
        return m_language;
    }

    public LocalisedTextResource GetResource()
    {
        if (m_resource == null)
        {
            LoadLocalisedText();
        }

        return m_resource;
    }

    public string GetLocalisedText(string in_key)
    {
        return GetResource().GetText(in_key);
    }

    /// <summary>
    /// For example, 12 gives "Level 12".
    /// </summary>
    public string GetLevelNumText(int in_levelNumber)
    {
        return NamedFormatter.Inject(GetLocalisedText(k_levelNumberKey), k_levelNumberInjectionKey, in_levelNumber);
    }

    /// <summary>
    /// Fills the key's {time} placeholder with a short form of the given number of seconds.
    /// </summary>
    public string GetTimeText(string in_key, long in_seconds)
    {
        int seconds = (int)System.Math.Min(System.Math.Max(in_seconds, 0L), (long)int.MaxValue);
        return NamedFormatter.Inject(GetLocalisedText(in_key), k_timeInjectionKey, StringUtils.GetShortFormattedTimeStringWithFidelity(seconds));
    }
}
