/*
 * Fills the TextMeshPro or legacy Text on this object with the localised string for
 * m_localisedTextKey on Start or on Refresh, and keeps that raw string. Each Inject overload
 * rebuilds the shown text from the kept string, with named values substituted by NamedFormatter.
 * Every Inject therefore starts from the unformatted template, not from the previous result.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class UILocalisedTextSetter : MonoBehaviour
{
    [Tooltip("Key from the text spreadsheet that maps to localised display text")]
    public string m_localisedTextKey;

    private Text m_uiTextOld = null;
    private TMPro.TMP_Text m_uiText = null;
    private string m_localisedText = null;

    // Use this for initialization
    void Start ()
    {
        Refresh();
	}
	
    public void Refresh()
    {
        LocalisedTextResource resource = AppSingleton<LocalisationSystem>.GetInstance().GetResource();
        // Components are looked up again on every refresh, and the legacy Text is fetched only
        // when no TMP_Text exists.
        m_uiText = GetComponent<TMPro.TMP_Text>();
        if(m_uiText == null)
        {
            m_uiTextOld = GetComponent<UnityEngine.UI.Text>();
        }
        
        // Stored unformatted so that later Inject calls always start from the template.
        m_localisedText = resource.GetText(m_localisedTextKey);
        if(m_uiText != null)
        {
            m_uiText.text = m_localisedText;
        }
        else if(m_uiTextOld != null)
        {
            m_uiTextOld.text = m_localisedText;
        }
    }

    public void Inject(string in_key, object in_value)
    {
        // Before the first Refresh both text fields are null and nothing happens.
        if (m_uiText != null)
        {
            m_uiText.text = NamedFormatter.Inject(m_localisedText, in_key, in_value);
        }
        else if (m_uiTextOld != null)
        {
            m_uiTextOld.text = NamedFormatter.Inject(m_localisedText, in_key, in_value);
        }
    }

    public void Inject(object in_keyVals)
    {
        if (m_uiText != null)
        {
            m_uiText.text = NamedFormatter.Inject(m_localisedText, in_keyVals);
        }
        else if (m_uiTextOld != null)
        {
            m_uiTextOld.text = NamedFormatter.Inject(m_localisedText, in_keyVals);
        }
    }

    public void Inject(IDictionary in_keyVals)
    {
        if (m_uiText != null)
        {
            m_uiText.text = NamedFormatter.Inject(m_localisedText, in_keyVals);
        }
        else if (m_uiTextOld != null)
        {
            m_uiTextOld.text = NamedFormatter.Inject(m_localisedText, in_keyVals);
        }
    }
}
