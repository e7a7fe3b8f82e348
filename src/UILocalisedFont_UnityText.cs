/*
 * Sets the legacy UI Text's TTF font for the chosen type on Start, and returns that font reference
 * to FontLocalisationSystem on destroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class UILocalisedFont_UnityText : MonoBehaviour
{
    [Tooltip("Type of font to display this text using")]
    public FontLocalisationSystem.FontType m_localisedFontType;

    private Text m_text;

    // Use this for initialization
    void Start ()
    {
        m_text = GetComponent<Text>();
        SetFont();
	}
    
    private void OnDestroy()
    {
        ClearFont();
    }

    public void SetFont()
    {
        // Without a Text component nothing is set, and ClearFont returns nothing either.
        if(m_text != null)
        {
            m_text.font = AppSingleton<FontLocalisationSystem>.GetInstance().GetTTF(m_localisedFontType);
        }        
    }

    public void ClearFont()
    {
        // Skips the return when the font system instance is null.
        if ((m_text != null) && (AppSingleton<FontLocalisationSystem>.GetInstance() != null))
        {
            AppSingleton<FontLocalisationSystem>.GetInstance().ReturnTTFFontReference(m_localisedFontType);
        }
    }
}
